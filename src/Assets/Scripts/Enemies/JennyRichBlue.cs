/*
 * Drives a wandering enemy that sometimes stops to fire rounds of lasers and then stays dazed for
 * a while. OnSpawn starts the Move coroutine. Move walks in random directions and counts
 * attackCooldown down while walking. When the cooldown drops below zero, Move runs Attack and then
 * Confused before walking again. Freezing pauses that coroutine and raises wasFrozen, which
 * Attack's wait loops check so they can end early. CreateVisuals must run before Initialize,
 * because Initialize reads the animator's rest position, which the freeze shake offsets from and
 * thawing restores.
 */
using System;
using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using Input;
using UnityEngine;
using World;
using World.Interfaces;
using Random = UnityEngine.Random;

public class JennyRichBlue : Enemy
{
    #region Properties and Intializers

    /// <summary>
    /// Walking stops while the enemy is knocked back or attacking. Move breaks out of its inner
    /// walking loop as soon as this turns false.
    /// </summary>
    private bool CanMove
    {
        get { return !Character.IsKnocked && !IsAttacking; }
    }

    public JennyAnimator Animator { get; private set; }

    public bool IsAttacking { get; private set; }

    public override int UpdateOrder
    {
        get { return Constants.UpdateOrder.Jenny; }
    }

    public override int StartOrder
    {
        get { return Constants.StartupOrder.Jenny; }
    }

    public override ObjectType Type
    {
        get { return ObjectType.JennyRichBlue; }
    }

    #endregion
    
    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        Animator = new JennyAnimator();
        Animator.Create("JennyRichBlue", transform);

        Set(Constants.JennyRichBlue, Animator.GameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
        
        // Saved so OnFreezeShake can offset from it and OnThaw can put it back. Animator must
        // already exist here, so CreateVisuals has to run first.
        originalAnimatorLocalPosition = Animator.GameObject.transform.localPosition;
    }

    public override void Cleanup()
    {
        base.Cleanup();

        Animator.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();

        // The handle is kept so freeze, thaw, stop and despawn can pause, resume or end this same
        // coroutine.
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        
        IsAttacking = false;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();

        moveCoroutine.Stop();
        moveCoroutine = null;

        // The charge or dizzy loop can still be playing if the enemy leaves during an attack or a
        // daze.
        if(loopSound != null)
            Destroy(loopSound.gameObject);
    }

    public override void Stop()
    {
        base.Stop();
        Animator.IsVisible = false;

        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    public override void Tick()
    {
        base.Tick();
        
        Services.CutsceneManager.Trigger(Cutscene.JennyInnerMonologue, Character.Collider.Center);
    }

    /// <summary>
    /// Each pass picks a direction and a walk time, then steps one frame at a time until the time
    /// runs out, the path is blocked, or CanMove turns false. attackCooldown is set to the full
    /// cooldown once at the start. It then counts down only on frames where a step succeeded, so
    /// time spent blocked or knocked back does not bring the attack closer.
    /// </summary>
    private IEnumerator Move()
    {
        Animator.Play();
        Character.IsVisible = true;
        
        float moveTime = 0;
        bool wasBlocked = false;
        
        attackCooldown = Constants.JennyRichBlue.AttackCooldown;
        
        while(true)
        {
            // Pick a direction, get the animation going, and move to the point
            Animator.State = JennyAnimation.Walk;
            moveDirection = FindNewWalkDirection(wasBlocked);
            Animator.LookDirection = moveDirection;
            moveTime = GetNewMoveTime();
            // Cleared after use, so only the pick that comes right after a blocked step avoids the
            // old direction.
            wasBlocked = false;

            while(moveTime > 0)
            {
                moveTime -= Core.Constants.Elapsed;
                
                // Validate we can still move
                if(!CanMove)
                    break;
                // If we can't move, pick a new direction
                CollisionTags oldTags = Character.Collider.CollidesWithTags;
                
                // If the player is invincible (because of the shroom cap), don't let the enemy block off the direction
                if(Services.Player.Character.IsInvincible) {
                    // Only the Player bit is cleared. The saved mask is restored on both the
                    // blocked path and the clear path, so the change lasts for this one Move call
                    // only.
                    Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
                }
                
                if(!Character.Move(moveDirection))
                {
                    // Makes the next FindNewWalkDirection skip the direction that just failed.
                    wasBlocked = true;
                    Character.Collider.CollidesWithTags = oldTags;
                    break;
                }
                Character.Collider.CollidesWithTags = oldTags;

                if (attackCooldown < 0)
                {
                    // moveTime is lowered only at the top of this loop, so frames spent in Attack
                    // and Confused do not count against the current walk.
                    yield return Attack();
                    // A freeze cuts the attack short before its end: it is over all the same
                    attackCooldown = Core.Constants.JennyRichBlue.AttackCooldown;
                    // Reset here too because Attack leaves through yield break on a freeze without
                    // clearing IsAttacking or destroying the charge loop.
                    IsAttacking = false;
                    if(loopSound != null)
                        Destroy(loopSound.gameObject);
                    yield return Confused();
                }
                else
                {
                    attackCooldown -= Core.Constants.Elapsed;
                }

                yield return null;
            }
            // If the player has knocked the enemy, they are forcibly stunned
            if(Character.IsKnocked)
            {
                // Waits out the knockback before a new direction is picked. Without a knockback, a
                // single frame passes before the next pick.
                while(Character.IsKnocked)
                    yield return null;
            }
            else
                yield return null;
        }
    }

    private Coroutines.ICoroutineID moveCoroutine;
    private Core.Direction moveDirection;

    /// <summary>
    /// Faces the player and plays the attack animation once as a wind-up. It then fires one to four
    /// rounds; each round waits one animation length, fires four lasers, and waits another length.
    /// Every wait checks wasFrozen and ends the routine at once, clearing the flag so a later
    /// attack is not cut short.
    /// </summary>
    private IEnumerator Attack()
    {
        IsAttacking = true;
        // Kept in loopSound so Move, OnFreeze, OnDespawn and NormalDieEffect can destroy it.
        loopSound = Services.AudioManager.Play(_chargeSounds, transform.position);
        Services.AudioManager.PlayOneShot(_startsChargingSounds, this.transform.position);
        
        // Pick the attack direction
        wasFrozen = false;
        // wasFrozen is cleared just above so that a freeze during earlier walking does not end
        // this attack. The facing is fixed toward the player's position at this moment.
        moveDirection = Position.GeneralDirectionFromVector(Services.Player.Character.Center - Character.Center);
        Animator.LookDirection = moveDirection;
        Animator.State = JennyAnimation.Attack;        
        var animationLength = Animator.GetCurrentAnimationSettings().Length;
        var counter = 0f;
        // Random.Range with ints excludes the upper bound, so the remainder is 0 to 3 and times is
        // 1 to 4 rounds.
        var times = (Random.Range(0, int.MaxValue) % 4) + 1;
        
        // The time is added before each comparison. For example, with a length of 0.5 and 0.125
        // per frame, the loop yields three times and exits on the fourth check.
        while ((counter += Core.Constants.Elapsed) < animationLength)
        {
            if (wasFrozen)
            {
                wasFrozen = false;
                yield break;
            }            
            
            yield return null;
        }

        for(int i = 0; i < times; i++)
        {
            // This field persists across attacks, so rounds alternate between the axis-aligned set
            // and the diagonal set, carrying on from wherever the previous attack stopped.
            shootMode = !shootMode;
            
            counter = 0;

            // Shoot 4 lasers 90 degrees from each other
            while((counter += Core.Constants.Elapsed) < animationLength)
            {
                if (wasFrozen)
                {
                    wasFrozen = false;
                    yield break;
                }
                
                yield return null;
            }

            for(int dir = 0; dir < 4; dir++)
            {
                Laser laser = Instantiate(_laserPrefab);
                // dir 0 to 3 gives 0, π/2, π and 3π/2, which sends the lasers along +x, +y, -x and
                // -y. Adding π/4 turns them to the diagonals; for example, dir 1 becomes 3π/4,
                // giving the direction (-0.707, 0.707).
                float angle = 2.0f * (float)Math.PI * dir / 4.0f;

                if(shootMode)
                    angle += (float)Math.PI * 0.25f;

                Vector2 laserDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                // Each laser starts at the collider center, and one shoot sound plays per laser.
                laser.Fire(laserDirection, Character.Collider.Center);
                Services.AudioManager.PlayOneShot(_shootsSounds, this.transform.position);
            }
            counter = 0;
            while((counter += Core.Constants.Elapsed) < animationLength)
            {
                if (wasFrozen)
                {
                    wasFrozen = false;
                    yield break;
                }

                yield return null;
            }            
            
            yield return null;
        }
        
        // Reached only when no freeze cut the attack short.
        attackCooldown = Core.Constants.JennyRichBlue.AttackCooldown;
        
        IsAttacking = false;
        Animator.State = JennyAnimation.Walk;
    }

    /// <summary>
    /// Plays the dizzy loop and the Special animation for between 1 and 2 units of elapsed time.
    /// The loop fades out over the final 0.3, then it is destroyed and the walk animation returns.
    /// </summary>
    private IEnumerator Confused()
    {
        loopSound = Services.AudioManager.Play(_dizzySounds, transform.position);
        Animator.State = JennyAnimation.Special;
        var counter = 1f + Random.Range(0f, 1f) * 1f;

        float startVolume = loopSound.volume;
        
        while (counter > 0)
        {
            counter -= Core.Constants.Elapsed;
            // counter/0.3 falls from 1 toward 0 over the last 0.3; for example, 0.15 remaining
            // gives 0.5, which is passed to LinearStep along with the starting volume.
            if(counter < 0.3f && loopSound != null)
                loopSound.volume = Misc.LinearStep(0, startVolume, counter/0.3f);
            yield return null;
        }

        Animator.State = JennyAnimation.Walk;

        if(loopSound != null)
            Destroy(loopSound.gameObject);
    }

    private float GetNewMoveTime()
    {
        return Random.Range(Constants.JennyRichBlue.MinWalkTime, Constants.JennyRichBlue.MaxWalkTime);
    }

    /// <summary>
    /// Starts at a random direction index and tries each one in turn, wrapping with the modulo. It
    /// returns the first direction whose one-frame step fits the collider; with four types and a
    /// start of 2, the order is 2, 3, 0, 1. After a block the current moveDirection is skipped, but
    /// the random fallback used when nothing fits can still return it.
    /// </summary>
    private Direction FindNewWalkDirection(bool wasBlocked)
    {
        var startVal = Random.Range(0, Constants.Direction.DirectionTypes); // Direction.Right
        // Try out each direction
        for(var i = 0; i < Constants.Direction.DirectionTypes; i++)
        {
            // Connect the direction back up into 0-3
            var direction = (startVal + i) % Constants.Direction.DirectionTypes;

            // If the enemy was blocked then it needs to switch directions
            if(wasBlocked && direction == (int)moveDirection)
                continue;
            // Calculate the position
            var loc = Position.GetVectorFromDirection((Direction)direction) * (Constants.JennyRichBlue.MoveSpeed * Core.Constants.Elapsed);
            // Only a single frame's step at MoveSpeed is tested, not the whole walk.
            var testAreaLoc = Position2D.Position + loc;
            // Check to see if this is a good location
            if(CollisionManager.CanColliderBeHere(Character.Collider, testAreaLoc))
                return (Direction)direction;
        }
        // Couldn't find a good spot, so give up
        return (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
    }

    /// <summary>
    /// Picks the dominant axis of the offset to the player. Ties go to the vertical axis, so (2,
    /// -2) gives Down.
    /// </summary>
    private Direction GetPlayerDirection()
    {
        var playerVector = Services.Player.Character.Center - Character.Center;
        if(Math.Abs(playerVector.x) > Math.Abs(playerVector.y))
        {
            if(playerVector.x > 0)
                return Direction.Right;
            return Direction.Left;
        }
        if(playerVector.y > 0)
            return Direction.Up;
        return Direction.Down;
    }

    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        base.OnBodyCollision(self, other);

        // Contact deals bump damage only while the enemy is unfrozen and the other collider has
        // the Player tag. Contact during an attack or a knockback does nothing here.
        if(!IsFrozen && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            if(!IsAttacking && !Character.IsKnocked)
            {
                // First get the direction of the hit
                var otherEnd = other.Center;
                var thisEnd = self.Center;
                // Points from the enemy's center to the player's; for example, an offset of (3, 4)
                // becomes (0.6, 0.8). Vector2.normalized returns zero when the two centers
                // coincide.
                var trajVec = (otherEnd - thisEnd).normalized;
                // Apply the vector to the knockback and use the Titan's knockback force
                var knockVec = trajVec * Constants.Titan.KnockBackForce;
                // Inflict some damage
                Services.Player.Character.TakeDamage(Constants.JennyRichBlue.Damage, knockVec, DamageType.Bump);
            }
        }
    }

    #region Freeze Defrost

    [SerializeField]
    private Laser _laserPrefab;

    [SerializeField]
    private AudioSource[] _chargeSounds;

    [SerializeField]
    private AudioSource[] _dizzySounds;

    [SerializeField]
    private AudioSource[] _shootsSounds;

    [SerializeField]
    private AudioSource[] _startsChargingSounds;
    
    /// <summary>
    /// Holds whichever loop is current, charge or dizzy.
    /// </summary>
    private AudioSource loopSound;

    private Vector2 originalAnimatorLocalPosition;

    /// <summary>
    /// Counts down only on successful walking steps. A value below zero starts the next attack.
    /// </summary>
    private float attackCooldown;
    
    /// <summary>
    /// Set by OnFreeze and read by Attack once the coroutine resumes, so a thawed enemy abandons
    /// its attack.
    /// </summary>
    private bool wasFrozen;

    private bool shootMode;

    protected override void OnFreeze()
    {
        base.OnFreeze();

        Animator.State = JennyAnimation.Frozen;
        // Pausing keeps the coroutine's place, and OnThaw resumes it.
        moveCoroutine.Pause();
        wasFrozen = true;

        if(loopSound != null)
            Destroy(loopSound.gameObject);
    }

    protected override void OnThaw()
    {
        base.OnThaw();

        Animator.State = JennyAnimation.Walk;
        Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition;

        if(moveCoroutine != null)
            moveCoroutine.Resume();
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);

        // Always offsets from the saved rest position rather than the current one, so repeated
        // shakes do not drift.
        Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition + vector;
    }

    #endregion
    
    
    protected override void OnDeath()
    {
        base.OnDeath();

        Services.ProfileManager.ActiveProfile.JennysKilled += 1;
        GlobalProfile.Instance.JennysKilled += 1;
    }

    protected override IEnumerator FlyDieEffect()
    {
        // Pause animation
        Animator.Pause();
        
        // Not an iterator itself, so the pause happens as soon as this method is called, before
        // the base effect starts.
        return base.FlyDieEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        // Stops a charge or dizzy loop from outlasting the enemy.
        if(loopSound != null)
            Destroy(loopSound.gameObject);
        
        Animator.State = JennyAnimation.Die;
        yield return base.NormalDieEffect();

        // After the base effect, waits for the Die animation to finish, then hides the sprite by
        // making it fully transparent.
        while(!Animator.IsDone)
            yield return null;
            
        Animator.Color = Color.clear;
    }

    protected override IEnumerator MeltDieEffect()
    {
        // Hides the animator as soon as this method is called, because it returns the base routine
        // directly.
        Animator.IsVisible = false;
        return base.MeltDieEffect();
    }
}
