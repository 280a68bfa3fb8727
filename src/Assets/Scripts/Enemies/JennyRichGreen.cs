/*
 * Drives a wandering enemy that attacks only after the player touches it. OnBodyCollision raises
 * IsAttacking, which makes CanMove false, so Move's walking loop breaks. Move's outer loop then
 * runs Attack, which damages the player at once and waits out the attack animation before clearing
 * the flag. Freezing pauses the Move coroutine; thawing resumes it and restores the animator
 * offset saved in Initialize, which requires CreateVisuals to have run first.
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

public class JennyRichGreen : Enemy
{
    #region Properties and Intializers

    /// <summary>
    /// IsAttacking, raised from OnBodyCollision, turns this false, and that is what moves Move from
    /// walking into its attack branch.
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
        get { return ObjectType.JennyRichGreen; }
    }

    #endregion
    
    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        Animator = new JennyAnimator();
        Animator.Create("JennyRichGreen", transform);

        Set(Constants.JennyRichGreen, Animator.GameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
        
        // Rest position for OnFreezeShake and OnThaw. Animator must already exist, so
        // CreateVisuals runs first.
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

        // The handle is kept so freeze, thaw, stop and despawn can reach this coroutine.
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        
        IsAttacking = false;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();

        moveCoroutine.Stop();
        moveCoroutine = null;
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
    }
    
    private Coroutines.ICoroutineID moveCoroutine;
    private Core.Direction moveDirection;

    /// <summary>
    /// Each pass picks a direction and a walk time, then steps one frame at a time, leaving early
    /// when blocked or when CanMove turns false. Attack starts only from the outer loop. If the
    /// enemy is knocked back while the flag is set, the flag stays set, the next walk breaks at
    /// once, and the attack runs on the pass after that.
    /// </summary>
    private IEnumerator Move()
    {
        Animator.Play();
        Character.IsVisible = true;
        
        float moveTime = 0;
        bool wasBlocked = false;
        
        while(true)
        {
            // Pick a direction, get the animation going, and move to the point
            Animator.State = JennyAnimation.Walk;
            moveDirection = FindNewWalkDirection(wasBlocked);
            Animator.LookDirection = moveDirection;
            moveTime = GetNewMoveTime();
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
                    // Only the Player bit is cleared. The saved mask is restored on both paths, so
                    // the change lasts for a single Move call.
                    Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
                }
                
                if(!Character.Move(moveDirection))
                {
                    // Makes the next direction pick skip the one that just failed.
                    wasBlocked = true;
                    Character.Collider.CollidesWithTags = oldTags;
                    break;
                }
                Character.Collider.CollidesWithTags = oldTags;
                
                yield return null;
            }
            // If the player has knocked the enemy, they are forcibly stunned
            if(Character.IsKnocked)
            {
                while(Character.IsKnocked)
                    yield return null;
            }
            else
            {
                // Reached after a walk ends for any reason; only the flag decides whether an
                // attack runs.
                if(IsAttacking)
                    yield return Attack();

                yield return null;
            }
        }
    }

    private IEnumerator Attack()
    {
        // Pick the attack direction
        moveDirection = Position.GeneralDirectionFromVector(Services.Player.Character.Center - Character.Center);
        Animator.LookDirection = moveDirection; 
        // Start the animation
        Animator.State = JennyAnimation.Attack;

        // Knock back the player
        Vector2 knockBackForce = Position.GetVectorFromDirection(moveDirection) * Constants.JennyRichGreen.KnockBackForce;

        // play attack sound
        Services.AudioManager.PlayOneShot(_attackSounds, transform.position);

        // Damage the player
        Services.Player.Character.TakeDamage(Constants.JennyRichGreen.Damage, knockBackForce, DamageType.Misc);
        // Damage and knockback land before any waiting. The knockback is the vector for
        // moveDirection scaled by the force, so it follows the snapped direction rather than the
        // exact offset to the player.
        float attackLength = Animator.GetCurrentAnimationSettings().Length;
        // Wait for the animation to complete on the AI update layer
        yield return Core.Utility.Coroutines.WaitForTime(attackLength, UpdateLayer.AI);

        // Cleared only after the wait, so touching the enemy during the animation does not queue a
        // second attack.
        IsAttacking = false;
    }

    private float GetNewMoveTime()
    {
        return Random.Range(Constants.JennyRichGreen.MinWalkTime, Constants.JennyRichGreen.MaxWalkTime);
    }

    /// <summary>
    /// Tries each direction from a random start, wrapping with the modulo, and returns the first
    /// whose one-frame step fits the collider. After a block the current direction is skipped, but
    /// the random fallback can still return it.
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
            var loc = Position.GetVectorFromDirection((Direction)direction) * (Constants.JennyRichGreen.MoveSpeed * Core.Constants.Elapsed);
            // Only a single frame's step at MoveSpeed is tested.
            var testAreaLoc = Position2D.Position + loc;
            // Check to see if this is a good location
            if(CollisionManager.CanColliderBeHere(Character.Collider, testAreaLoc))
                return (Direction)direction;
        }
        // Couldn't find a good spot, so give up
        return (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
    }

    /// <summary>
    /// The dominant axis of the offset wins, and ties go vertical; for example, (-3, 3) gives Up.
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

        if(!IsFrozen && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            // An invincible player cannot trigger an attack, and contact by itself deals no damage
            // here.
            if(!IsAttacking && !Character.IsKnocked && !Services.Player.Character.IsInvincible)
                IsAttacking = true;
        }
    }

    #region Freeze Defrost

    [SerializeField]
    private AudioSource[] _attackSounds;

    private Vector2 originalAnimatorLocalPosition;

    protected override void OnFreeze()
    {
        base.OnFreeze();

        Animator.State = JennyAnimation.Frozen;
        // No flag is raised, so nothing in this class ends an attack early when the enemy is
        // frozen.
        moveCoroutine.Pause();
    }

    protected override void OnThaw()
    {
        base.OnThaw();

        Animator.State = JennyAnimation.Walk;
        // Undoes the last OnFreezeShake offset.
        Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition;

        if(moveCoroutine != null)
            moveCoroutine.Resume();
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);

        // Always offsets from the saved rest position, so repeated shakes do not drift.
        Animator.GameObject.transform.localPosition = originalAnimatorLocalPosition + vector;
    }

    #endregion
    
    
    protected override void OnDeath()
    {
        base.OnDeath();

        // Raises both the active profile's count and the global count once per death.
        Services.ProfileManager.ActiveProfile.JennysKilled += 1;
        GlobalProfile.Instance.JennysKilled += 1;
    }

    protected override IEnumerator FlyDieEffect()
    {
        // Pause animation
        Animator.Pause();
        
        // Not an iterator, so the pause happens as soon as this method is called, before the base
        // effect runs.
        return base.FlyDieEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        Animator.State = JennyAnimation.Die;
        yield return base.NormalDieEffect();

        // Waits for the Die animation to finish after the base effect, then hides the sprite by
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
