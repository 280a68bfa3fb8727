/*
 * Drives a cactus enemy that sleeps until the player comes close or it is hit, then repeats a
 * cycle of hopping toward the player for a random time and firing a ring of thorns. The Move
 * coroutine, started on spawn, runs that behaviour. Update watches the walk animation and starts a
 * short Jump coroutine on each step. The shared jumpVelocity that Jump produces both gates
 * horizontal movement in Move and lifts the sprite and shrinks the shadow in FixedUpdate. Freezing
 * pauses both coroutines and strips the Enemy collision tag, and thawing restores them and forces
 * the cactus awake.
 */
using Core;
using Core.Collision;
using Coroutines;
using World;
using World.Interfaces;



using UnityEngine;

using Core.Utility;

using System.Collections;
using ConstantTypes = Core.ConstantTypes;

public class Cactus : Enemy
{
    #region Variables

    [SerializeField]
    private ConstantTypes.Enemies.Cactus _constants;
    [SerializeField]
    private Thorn _thornPrefab;

    [SerializeField]
    private AudioSource[] _shootingSounds;
    [SerializeField]
    private AudioSource[] _movementSounds;
    [SerializeField]
    private AudioSource _wakeupSound;

    /// <summary>
    /// Value returned by the Type override, set per instance in the inspector.
    /// </summary>
    [SerializeField]
    private ObjectType _realType = ObjectType.BossEnemy3_MiniBoss;
    [SerializeField]
    private string _spriteAnim = "Cactus";

    private ICoroutineID moveCoroutine;
    private ICoroutineID jumpCoroutine;

    private SpriteAnimation sprite;

    /// <summary>
    /// Set by proximity in Move, by body contact, by taking damage and by thawing; Move reads it
    /// only during the sleep phase, so later sets change nothing.
    /// </summary>
    private bool wakeUp;

    /// <summary>
    /// Hop height factor, 0 on the ground and up to 1 at the top of a hop; written by Update and
    /// Jump, read by Move to allow movement and by FixedUpdate to place the sprite and shadow.
    /// </summary>
    private float jumpVelocity;
    private float spriteStartY;
    private float spritePeakY;

    private Vector3 shadowStartScale;
    private Vector3 shadowFloorScale;

    /// <summary>
    /// Walk frame seen on the previous Update, so a hop starts once on entering frame 2 rather than
    /// on every update that frame stays shown.
    /// </summary>
    private int prevFrame = -1;

    /// <summary>
    /// Cleared by Stop and OnDespawn so Update and FixedUpdate stop touching the sprite.
    /// </summary>
    private bool isActive;
    /// <summary>
    /// Last animation started through PlayAnimation; OnThaw replays it, and Frozen is played
    /// directly so it is never stored here.
    /// </summary>
    private string currentAnimation;

    private Timer jumpTimer;
    /// <summary>
    /// Position the freeze shake offsets from; FixedUpdate refreshes it only while not frozen.
    /// </summary>
    private Vector2 originalSpriteLocalPosition;

    #endregion

    #region PROPERTIES
    public override int UpdateOrder => Constants.UpdateOrder.Cactus;
    public override int StartOrder => Constants.StartupOrder.Cactus;

    public override ObjectType Type => _realType;
    public bool CanBlock { get { return true; } }
    #endregion

    #region Methods

    #region Init - Startup - Destroy - Spawn

    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        sprite = Services.AnimationManager.CreateAnimation(_spriteAnim, transform);
        Set(_constants, sprite.GameObject);
        spriteStartY = sprite.Transform.localPosition.y;
        // A hop lifts the sprite at most 0.4 local units above its resting height.
        spritePeakY = spriteStartY + 0.4f;
        shadowStartScale = Character.ShadowSprite.Transform.localScale;
        // At the top of a hop the shadow is drawn at half its resting scale.
        shadowFloorScale = shadowStartScale * 0.5f;
    }

    private void OnDestroy()
    {
        // The timer is created by the first hop, so it may still be null here.
        if (jumpTimer != null)
        {
            jumpTimer.Destroy();
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        wakeUp = false;
        isActive = true;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();
        // The coroutine id is kept so a freeze can pause it and Stop or despawn can end it.
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        moveCoroutine.Stop();
        moveCoroutine = null;

        isActive = false;
        jumpCoroutine.Stop();
        jumpCoroutine = null;
    }

    #endregion

    public override void Stop()
    {
        base.Stop();
        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;

        jumpCoroutine.Stop();
        jumpCoroutine = null;

        isActive = false;
    }

    public override void Tick() { base.Tick(); }
    private void PlayAnimation(string anim)
    {
        currentAnimation = anim;
        sprite.Play(anim);
    }

    private IEnumerator Move()
    {
        float moveTime = 0;
        // Compared against squared distance to avoid a square root each frame; a WakeUpDistance of
        // 3 gives 9.
        float wakeUpDist2 = _constants.WakeUpDistance * _constants.WakeUpDistance;

        PlayAnimation("Sleep");

        // Wait for Link to move near us, then wake up
        while (!wakeUp)
        {
            Vector2 toPlayer = Services.Player.Character.FeetPosition - Character.FeetPosition;
            if (toPlayer.sqrMagnitude < wakeUpDist2) { wakeUp = true; }
            yield return null;
        }

        PlayAnimation("Wakeup");
        Services.AudioManager.PlayOneShot(_wakeupSound, transform.position);

        // Wait until we've woken up completely
        while (!sprite.IsDone) { yield return null; }

        Vector2 moveDir = Vector2.zero;
        while (true)
        {
            // First, get a (pseudo) random time to walk for this iteration
            float moveTimeMax = moveTime = Random.Range(_constants.MinWalkTime, _constants.MaxWalkTime);

            // Get the initial direction to move
            moveDir = (Services.Player.Character.FeetPosition - Character.FeetPosition).normalized;

            // Play the walking animation and loop it during this iteration
            PlayAnimation("Walk");
            // Looping is switched off again after the walk so IsDone can become true and the fire
            // phase can start.
            sprite.GetAnimation("Walk").Loop = true;

            // Start walking
            while (moveTime > 0)
            {
                // Knockback suspends the walk timer as well as movement.
                while (Character.IsKnocked) { yield return null; }

                moveTime -= Constants.Elapsed;
                float moveFraction = moveTime / moveTimeMax;

                // Arc our way towards Link over time
                Vector2 wantDir = (Services.Player.Character.FeetPosition - Character.FeetPosition).normalized;

                // Since our direction and target direction are both normalized, the cross product (difAngle) will give a good representation of angle deviation
                float curAngle = Mathf.Atan2(moveDir.y, moveDir.x);
                // atan2 of the cross and dot products gives the signed angle from moveDir to
                // wantDir in -pi to pi; moveDir (1,0) and wantDir (0,1) give +pi/2, a
                // counter-clockwise turn. The turn applied next is TurnSpeed per second in that
                // direction scaled by (1 - moveFraction), so it is zero when the walk starts and
                // reaches full TurnSpeed as the walk time runs out.
                float difAngle = Mathf.Atan2(moveDir.x * wantDir.y - moveDir.y * wantDir.x, moveDir.x * wantDir.x + moveDir.y * wantDir.y);

                // We want to turn quicker when we just launched
                curAngle += (difAngle > 0 ? _constants.TurnSpeed : -_constants.TurnSpeed) * Constants.Elapsed * (1 - moveFraction);

                // Get the current dir and move us along it
                moveDir = new Vector2(Mathf.Cos(curAngle), Mathf.Sin(curAngle));
                // The cactus advances only while a hop is in the air, so it moves in bursts timed
                // to the walk animation.
                if (jumpVelocity > 0)
                {
                    CollisionTags oldTags = Character.Collider.CollidesWithTags;
                    // While the player is invincible, the Player bit is dropped from the tags this
                    // collider hits so the cactus can move through the player; the saved tags are
                    // restored right after the move.
                    if (Services.Player.Character.IsInvincible)
                    {
                        Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
                    }
                    // Speed comes from Misc.SmoothStep between MoveSpeed and (MoveSpeed + 2.25) *
                    // 2.2, driven by moveFraction; with MoveSpeed 1 the second bound is 7.15.
                    Character.Move(moveDir, Misc.SmoothStep(_constants.MoveSpeed, (_constants.MoveSpeed + 2.25f) * 2.2f, moveFraction));
                    Character.Collider.CollidesWithTags = oldTags;

                }

                yield return null;
            }
            sprite.GetAnimation("Walk").Loop = false;
            // Wait for the walking animation to complete before firing
            while (!sprite.IsDone) { yield return null; }

            // Play the firing animation
            PlayAnimation("Fire");
            // One frame passes with the Fire animation showing before the thorns spawn.
            yield return null;

            Fire();
            while (!sprite.IsDone) { yield return null; }

            yield return null;
        }

    }

    private void Update()
    {
        if (!isActive)
        {
            return;
        }

        int frame = sprite.GetAnimation("Walk").CurrentFrame;

        // Frame 2 of the walk is the step; a hop starts only on the update where the frame changes
        // to 2.
        if (frame == 2 && prevFrame != frame)
        {
            // Set nonzero at once so the cactus counts as airborne from this frame, before Jump
            // writes its first value.
            jumpVelocity = 0.01f;

            // Each step starts a new Jump coroutine and overwrites jumpCoroutine; all of them
            // share the one jumpTimer, which Restart resets.
            jumpCoroutine = Services.CoroutineManager.StartCoroutine(Jump());

            //CactusMove Sound
            //AudioSource randlize
            Services.AudioManager.PlayOneShot(_movementSounds, transform.position);
        }

        prevFrame = frame;
    }

    private IEnumerator Jump()
    {
        float jumpTime = 0.15f;

        // One Timer is reused across hops and destroyed in OnDestroy.
        if (jumpTimer == null)
        {
            jumpTimer = new Timer(jumpTime);
        }
        else
        {
            jumpTimer.Restart(jumpTime);
        }

        while (!jumpTimer.Done)
        {
            float mu = jumpTimer.Percent;
            // p(1 - p) peaks at 0.25 when p is 0.5, so times 4 the height runs 0 to 1 and back; p
            // of 0.25 gives 0.1875 * 4 = 0.75.
            mu *= 1 - mu;
            jumpVelocity = mu * 4.0f;
            yield return null;
        }
        // Set back to exactly zero so FixedUpdate snaps the sprite and shadow to their rest values
        // and Move stops advancing.
        jumpVelocity = 0;
    }

    private void FixedUpdate()
    {
        if (!isActive)
        {
            return;
        }

        // Only update the original position if we're not frozen (otherwise we won't shake properly in HandleFreezeShake())
        if (!IsFrozen)
        {
            originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
        }

        // Move our sprite and shadow up and down as we jump
        Vector3 spriteLocalPos = sprite.Transform.localPosition;
        Vector3 shadowScale = Character.ShadowSprite.Transform.localScale;

        // On the ground the rest values are used directly rather than blended.
        if (jumpVelocity == 0)
        {
            spriteLocalPos.y = spriteStartY;
            shadowScale = shadowStartScale;
        }
        else
        {
            // jumpVelocity blends the sprite height from spriteStartY toward spritePeakY, while
            // the shadow blends from shadowFloorScale toward shadowStartScale by 1 - jumpVelocity,
            // so the shadow is smallest at the top of the hop.
            spriteLocalPos.y = Misc.LinearStep(spriteStartY, spritePeakY, jumpVelocity);
            shadowScale = Misc.LinearStep(shadowFloorScale, shadowStartScale, 1 - jumpVelocity);
        }

        sprite.Transform.localPosition = spriteLocalPos;
        Character.ShadowSprite.Transform.localScale = shadowScale;
    }

    private void Fire()
    {
        Services.AudioManager.PlayOneShot(_shootingSounds, transform.position);

        // Eight thorns 2*pi/8 apart, which is 45 degrees, starting along +x; i = 2 gives pi/2,
        // along +y.
        int num = 8;
        for (int i = 0; i < num; i++)
        {
            Thorn thorn = Object.Instantiate(_thornPrefab);
            float rad = 2 * Mathf.PI * i / num;
            Vector2 dir = new Vector2((float)System.Math.Cos(rad), (float)System.Math.Sin(rad));
            // Every thorn starts at the collider center.
            thorn.Fire(dir, Character.Collider.Center);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
    }

    public override void Launch()
    {
        base.Launch();
    }

    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        base.OnBodyCollision(self, other);
        // If we should knock Link back, do so and make sure we're woken up
        if ((self.CollisionTags & CollisionTags.Enemy) != 0 && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            // Knockback points from the cactus center to the player's and is scaled to
            // KnockBackForce. Because of the Enemy tag check, a frozen cactus deals no contact
            // damage.
            Vector2 knockBack = (other.Center - self.Center).normalized * _constants.KnockBackForce;
            Services.Player.Character.TakeDamage(_constants.Damage, knockBack, DamageType.Bump);
            wakeUp = true;
        }
    }

    protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
    {
        base.OnTakeDamage(damage, knockForce, damageType);

        // Wake up if we're knocked back in any way
        wakeUp = true;
    }

    protected override void OnFreeze()
    {
        base.OnFreeze();

        // Saved before the freeze so the shake is applied around where the sprite stood.
        originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;

        if (moveCoroutine != null)
        {
            moveCoroutine.Pause();
        }
        if (jumpCoroutine != null)
        {
            jumpCoroutine.Pause();
        }

        // Played directly rather than through PlayAnimation so currentAnimation still names the
        // animation to restore on thaw.
        sprite.Play("Frozen");

        // Without the Enemy bit, OnBodyCollision skips contact damage until OnThaw adds the bit
        // back.
        Character.Collider.CollisionTags &= ~CollisionTags.Enemy;
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);

        // Each offset is taken from the saved position, so successive shakes do not add up.
        sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
    }

    protected override void OnThaw()
    {
        base.OnThaw();

        if (moveCoroutine != null)
        {
            moveCoroutine.Resume();
        }
        if (jumpCoroutine != null)
        {
            jumpCoroutine.Resume();
        }

        // Falls back to Sleep if nothing has been played through PlayAnimation yet.
        sprite.Play(currentAnimation != null ? currentAnimation : "Sleep");

        Character.Collider.CollisionTags |= CollisionTags.Enemy;

        // A thawed cactus is always awake, even if it was frozen while asleep.
        wakeUp = true;
    }

    protected override IEnumerator FlyDieEffect()
    {
        sprite.PackedSprite.PauseAnim();
        // The base enumerator is returned as is after pausing, so the sprite stays on its current
        // frame during the effect.
        return base.FlyDieEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        sprite.Play("Explode");
        yield return base.NormalDieEffect();
    }

    protected override IEnumerator MeltDieEffect()
    {
        // The sprite is hidden before the base melt effect runs, and PostDeathEffect is called
        // only after that effect's enumerator finishes.
        sprite.Visible = false;
        yield return base.MeltDieEffect();
        PostDeathEffect();
    }

    /// <summary>
    /// Melts the cactus and returns true only when it is frozen; otherwise it returns false and
    /// does nothing.
    /// </summary>
    private bool OnBurned()
    {
        if (IsFrozen)
        {
            Melt();
            return true;
        }
        return false;
    }

    #endregion
}
