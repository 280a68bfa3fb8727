/*
 * Drives a wandering enemy that bobs its sprite, attacks the player on contact and blocks hits
 * while it faces the player. OnSpawn starts the Move and Bobbing coroutines. Move repeatedly picks
 * a free direction and walks for a random time. When OnBodyCollision has raised IsAttacking, Move
 * runs Attack and waits for it to finish. Block pauses Move, stops any running Attack and starts
 * Blocking, which resumes Move and then clears blockCoroutine. moveDirection is shared state: Move
 * sets it, Attack overwrites it to face the player, and Blocking and CanBlock read it.
 */
using System;
using System.Collections;
using UnityEngine;
using Core;
using Core.Collision;
using Coroutines;
using World;
using World.Interfaces;

public class Picerate : Enemy, IBlockableEnemy
{
    #region Private Properties
    /// <summary>
    /// Move's inner walk loop checks this every frame, so a knockback or a new attack request ends
    /// the current walk early.
    /// </summary>
    private bool CanMove => !this.Character.IsKnocked && !IsAttacking;
    #endregion

    #region Public Properties
    /// <summary>
    /// Set to true only in OnBodyCollision; cleared when Attack ends, in Block and in OnSpawn, and
    /// polled by Move between walks.
    /// </summary>
    public bool IsAttacking { get; private set; }
    #endregion

    #region Private Data
    [SerializeField] private AudioSource[] _attackSound;
    [SerializeField] private AudioSource[] _moveSound;

    // Blocking sound.
    [SerializeField] private AudioSource[] _blockStickSounds;
    [SerializeField] private AudioSource[] _blockSwordSounds;
    /// <summary>
    /// Created by Move, parented to the enemy at its origin, paused around attacks and destroyed in
    /// OnDespawn.
    /// </summary>
    private AudioSource loopSound;

    private ICoroutineID moveCoroutine;
    private ICoroutineID blockCoroutine;
    private ICoroutineID bobbingCoroutine;
    private ICoroutineID attackCoroutine;

    /// <summary>
    /// Holds the enum's default value until Move picks a first direction.
    /// </summary>
    private Direction moveDirection;

    // Animation.
    private SpriteAnimation sprite;
    #endregion

    #region Overrides of Enemy
    public override int UpdateOrder => Constants.UpdateOrder.Picerate;
    public override int StartOrder => Core.Constants.StartupOrder.Picerate;

    public override ObjectType Type => ObjectType.Enemy_Picerate;

    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);

        // Create the default sprite.
        this.sprite = Services.AnimationManager.CreateAnimation("Picerate", this.transform);
        // Stays hidden until OnSpawn.
        this.sprite.Visible = false;

        // Set it to the correct color.
        Set(Constants.Picerate, this.gameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
    }
    
    public override void Cleanup()
    {
        // Kill.
        base.Cleanup();
        this.sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();
        this.sprite.Visible = true;

        // Start to move around.
        this.moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        this.bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());

        this.IsAttacking = false;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        if (loopSound != null)
            Destroy(loopSound.gameObject);

        // The move and bobbing handles are used without a null check, so OnDespawn expects a
        // preceding OnSpawn.
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;

        this.bobbingCoroutine.Stop();
        this.bobbingCoroutine = null;

        // Attack and block may never have run, so their handles are checked first.
        if (this.attackCoroutine != null)
        {
            this.attackCoroutine.Stop();
            this.attackCoroutine = null;
        }

        if (this.blockCoroutine != null)
        {
            this.blockCoroutine.Stop();
            this.blockCoroutine = null;
        }
    }

    public override void Stop()
    {
        base.Stop();

        this.sprite.Visible = false;
        
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;

        // Stop blocking.
        if (this.blockCoroutine != null)
        {
            this.blockCoroutine.Stop();
            this.blockCoroutine = null;
        }

        if (this.attackCoroutine != null)
        {
            this.attackCoroutine.Stop();
            this.attackCoroutine = null;
        }
    }

    public override void Tick()
    {
        base.Tick();

        // No need to tick this thing. It's a coroutine.
    }

    private void LateUpdate()
    {
        if (loopSound != null)
        {
            // Runs after the frame's movement, so the position passed to
            // AudioManager.ToAudioPosition includes where the parent moved this frame.
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
        }
    }
    #endregion

    private IEnumerator Bobbing()
    {
        var counter = 0f;
        // The base height is captured once, so the offset is always measured from the spawn height
        // and never drifts.
        var startY = this.sprite.Transform.localPosition.y;

        while (true)
        {
            // The phase advances 3 × Constants.Elapsed per frame, and the offset swings ±0.08; for
            // example, a phase of π/2 gives +0.08.
            counter += Constants.Elapsed * 3;
            // Wrapping at 2π keeps the phase small without changing the sine.
            if (counter > Mathf.PI * 2)
                counter -= Mathf.PI * 2;

            var newPosition = this.sprite.Transform.localPosition;

            var sin = Mathf.Sin(counter) * 0.08f;

            newPosition.y = startY + sin;
            this.sprite.Transform.localPosition = newPosition;

            yield return null;
        }
    }

    private IEnumerator Move()
    {
        this.loopSound = Services.AudioManager.Play(_moveSound, this.transform.position, AudioManager.AudioLayer.World);
        this.loopSound.transform.parent = transform;
        this.loopSound.transform.localPosition = Vector3.zero;

        // Initial.
        this.Character.IsVisible = true;

        var moveTime = 0f;
        var wasBlocked = false;

        // The first play uses moveDirection before any direction has been picked.
        this.sprite.Play("Walk" + moveDirection);

        while (true)
        {
            // Find a new direction.
            var newDirection = FindNewWalkDirection(wasBlocked);
            moveDirection = newDirection;

            // Only replay the animation if it isn't playing already.
            var walkAnim = "Walk" + newDirection;
            // Comparing animation indices keeps the walk cycle from restarting when the new
            // direction matches the old one.
            if (this.sprite.PackedSprite.GetAnim(walkAnim).index != this.sprite.PackedSprite.CurAnimIndex)
            {
                this.sprite.Play("Walk" + moveDirection);
            }

            // Move for a random amount of time in seconds.
            moveTime = GetNewMoveTime();

            wasBlocked = false;

            // Move until the time runs out.
            while (moveTime > 0)
            {
                // The time is spent before the CanMove check, so an interrupted walk still
                // consumes one frame.
                moveTime -= Constants.Elapsed;
                if (!CanMove)
                    break;

                // Cache the collision.
                var oldValue = this.Character.Collider.CollidesWithTags;
                // While the player is invincible, the player tag is removed from the mask for this
                // single Move call, so the enemy can walk through them; the saved mask is restored
                // on both exits.
                if (Services.Player.Character.IsInvincible)
                    this.Character.Collider.CollidesWithTags &= ~CollisionTags.Player;

                if (!this.Character.Move(moveDirection))
                {
                    wasBlocked = true;
                    this.Character.Collider.CollidesWithTags = oldValue;
                    break;
                }
                this.Character.Collider.CollidesWithTags = oldValue;

                yield return null;
            }

            // After a knockback, wait until it ends and pick a new direction, skipping the sound
            // pause and the attack check.
            if (this.Character.IsKnocked)
            {
                while (this.Character.IsKnocked)
                {
                    yield return null;
                }

                continue;
            }

            // The loop sound stays silent for an attack; without an attack it is resumed in the
            // same frame.
            this.loopSound.Pause();

            if (this.IsAttacking)
            {
                // Attack runs as its own coroutine so Block can stop it while this loop, which
                // Block pauses, waits on Active.
                this.attackCoroutine = Services.CoroutineManager.StartCoroutine(Attack());

                // Wait until it finishes.
                while (this.attackCoroutine.Active)
                {
                    yield return null;
                }
            }

            this.loopSound.Play();

            yield return null;
        }
    }

    private IEnumerator Attack()
    {
        // Face the player.
        this.moveDirection = Core.Utility.Position.GeneralDirectionFromVector(Services.Player.Character.Center - this.Character.Center);
        // Knockback points along the same general direction the enemy now faces.
        var knockBackForce = Core.Utility.Position.GetVectorFromDirection(this.moveDirection) * Constants.JennyRichGreen.KnockBackForce;

        Services.AudioManager.PlayOneShot(_attackSound, transform.position, AudioManager.AudioLayer.World);

        var animationName = "Attack" + this.moveDirection;
        var attackLength = sprite.GetAnimation(animationName).Length;
        this.sprite.Play(animationName);

        // Normal attack.
        yield return Core.Utility.Coroutines.WaitForTime(attackLength * 0.4f);
        Services.Player.Character.TakeDamage(Constants.JennyRichGreen.Damage, knockBackForce, DamageType.Sword);
        yield return Core.Utility.Coroutines.WaitForTime(attackLength * 0.6f);

        // Finish.
        this.IsAttacking = false;
    }

    private float GetNewMoveTime()
    {
        return UnityEngine.Random.Range(Constants.JennyRichGreen.MinWalkTime, Constants.JennyRichGreen.MaxWalkTime);
    }

    private Direction FindNewWalkDirection(bool wasBlocked)
    {
        // The integer Range excludes its upper bound, so the start is 0 to DirectionTypes − 1.
        var startDirection = UnityEngine.Random.Range(0, Constants.Direction.DirectionTypes);
        for (var i = 0; i < Constants.Direction.DirectionTypes; i++)
        {
            // Cycle through the directions (if not blocked).
            var newDirection = (startDirection + i) % Constants.Direction.DirectionTypes;
            if (wasBlocked)
            {
                if (newDirection == (int)moveDirection)
                    continue;
            }

            // Each candidate is probed one frame's step ahead of the current position.
            var moveSpeed = Constants.Picerate.MoveSpeed * Constants.Elapsed;
            var moveVector = Core.Utility.Position.GetVectorFromDirection((Direction)newDirection) * moveSpeed;

            // See if we can move, if so, we have a new direction.
            var newPosition = this.Position2D.Position + moveVector;

            if (Core.Collision.CollisionManager.CanColliderBeHere(
                this.Character.Collider, newPosition))
            {
                return (Direction)newDirection;
            }
        }

        // If no probe is free, a random direction is returned, which may be the blocked one.
        return (Direction)UnityEngine.Random.Range(0, Constants.Direction.DirectionTypes);
    }

    private Direction GetPlayerDirection()
    {
        var vector = Services.Player.Character.Center - this.Character.Center;
        // Ties go to the vertical axis, and a zero vector yields Down.
        if (Math.Abs(vector.x) > Math.Abs(vector.y))
            return vector.x > 0 ? Direction.Right : Direction.Left;
        return vector.y > 0 ? Direction.Up : Direction.Down;
    }
    
    #region IBlockable

    /// <summary>
    /// Blocking is possible only when the dominant-axis direction to the player equals the current
    /// facing.
    /// </summary>
    public bool CanBlock => CheckIfFacingIttle();

    public bool CheckIfFacingIttle()
    {
        return GetPlayerDirection() == this.moveDirection;
    }

    public void Block()
    {
        // Calls are ignored while a block is already running or while this character is
        // invincible.
        if (blockCoroutine == null)
        {
            if (!this.Character.IsInvincible)
            {
                // First stop moving.
                if (moveCoroutine != null)
                    moveCoroutine.Pause();

                if (attackCoroutine != null && attackCoroutine.Active)
                    attackCoroutine.Stop();

                IsAttacking = false;

                // Start blocking.
                blockCoroutine = Services.CoroutineManager.StartCoroutine(Blocking());

                // Play the block sound.
                if (Services.Player.CurrentWeapon as Stick)
                    Services.AudioManager.PlayOneShot(_blockStickSounds, this.transform.position, AudioManager.AudioLayer.World);
                else
                    Services.AudioManager.PlayOneShot(_blockSwordSounds, this.transform.position, AudioManager.AudioLayer.World);


            }
        }
    }

    #endregion
    private IEnumerator Blocking()
    {
        // Particles.
        Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", this.transform);

        // The block lasts exactly the length of the facing's Block animation.
        var animationName = "Block" + this.moveDirection;
        var attackLength = sprite.GetAnimation(animationName).Length;
        this.sprite.Play(animationName);

        // Just wait for the animation length.
        yield return Core.Utility.Coroutines.WaitForTime(attackLength);

        // Resume movement.
        sprite.Play("Walk" + this.moveDirection);
        // Move resumes before blockCoroutine is cleared; clearing it is what lets Block accept the
        // next hit.
        if (moveCoroutine != null)
            this.moveCoroutine.Resume();

        this.blockCoroutine = null;
    }

    protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
    {
        base.OnTakeDamage(damage, knockForce, damageType);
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
        // A frozen enemy never starts an attack.
        if (IsFrozen)
            return;

        // Check if the player collided with us.
        if ((other.CollisionTags & CollisionTags.Player) != 0)
        {
            var player = Services.Player.Character;

            // Start attacking.
            if (!this.IsAttacking && !this.Character.IsKnocked && !player.IsInvincible)
            {
                // Only the flag is set; Move starts the attack once its walk loop breaks on
                // CanMove.
                this.IsAttacking = true;
            }
        }
    }

    protected override IEnumerator FlyDieEffect()
    {
        // Freezes the current animation frame before the base fly-away effect runs.
        this.sprite.PackedSprite.PauseAnim();
        return base.FlyDieEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        // The sprite is swapped for melt particles before the base effect runs, and its depth is
        // moved to the dead-enemy layer afterwards.
        this.sprite.Visible = false;
        Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", this.transform);
        yield return base.NormalDieEffect();

        // Fix depth.
        Position2D.SetDepth(this.sprite.GameObject.transform, Core.Constants.DepthOrder.DeadEnemies);
    }
}
