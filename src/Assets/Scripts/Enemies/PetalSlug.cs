/*
 * Runs a slug enemy that wanders for a random time, stops, plays a charge and then fires eight
 * thorns in a ring, repeating for as long as its Move coroutine runs. Tick watches the looping
 * Idle animation and plays a movement sound each time it wraps back to frame 0.
 * FindNewWalkDirection chooses a free direction starting from a random one, avoiding the one just
 * blocked. As an IBlockableEnemy it reports that it can block, and Block shows spark particles
 * with a deflect sound chosen by the player's current weapon.
 */
using Core;
using Core.Collision;
using Coroutines;
using System;
using System.Collections;
using UnityEngine;

public class PetalSlug : Enemy, IBlockableEnemy
{
    #region Editor Variables
    [SerializeField]
    private Thorn _thornPrefab;
    [SerializeField]
    private AudioSource[] _stickDeflectSounds;
    [SerializeField]
    private AudioSource[] _swordDeflectSounds;
    [SerializeField]
    private AudioSource[] _chargingSounds;
    [SerializeField]
    private AudioSource[] _shootingSounds;
    [SerializeField]
    private AudioSource[] _movementSounds;
    #endregion

    #region Public Properties
    public override int UpdateOrder
    {
        get { return Constants.UpdateOrder.PetalSlug; }
    }

    public override int StartOrder
    {
        get { return Constants.StartupOrder.PetalSlug; }
    }

    public override World.ObjectType Type
    {
        get { return World.ObjectType.PetalSlug; }
    }

    public bool CanBlock
    {
        get { return true; }
    }

    public override SpriteAnimation Sprite
    {
        get { return sprite; }
    }

    public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        sprite = Services.AnimationManager.CreateAnimation("PetalSlug", transform);
        Set(Constants.PetalSlug, sprite.GameObject, false);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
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
        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    public override void Tick()
    {
        base.Tick();
        // currentFrame starts at -1, so the first tick on frame 0 also plays the sound; after that
        // it plays only when the frame goes from non-zero to 0.
        if (currentFrame != 0 && sprite.GetAnimation("Idle").CurrentFrame == 0)
        {
            Services.AudioManager.PlayOneShot(_movementSounds, transform.position, AudioManager.AudioLayer.World);
        }
        currentFrame = sprite.GetAnimation("Idle").CurrentFrame;
    }
    #endregion

    #region Private Properties
    private ICoroutineID moveCoroutine;
    private Direction moveDirection;

    private SpriteAnimation sprite;

    private Transform blockTransform;
    private UnityEngine.ParticleSystem blockParticles;

    private int currentFrame = -1;
    #endregion

    #region Private Methods
    /// <summary>
    /// Every yield is one frame; moveTime drops by Elapsed each frame until the walk ends.
    /// </summary>
    private IEnumerator Move()
    {
        float moveTime = 0f;
        bool wasBlocked = false;
        moveDirection = FindNewWalkDirection(wasBlocked);
        moveTime = UnityEngine.Random.Range(Constants.PetalSlug.MinWalkTime, Constants.PetalSlug.MaxWalkTime);
        sprite.Play("Idle");
        while (true)
        {
            while (moveTime > 0f)
            {
                moveTime -= Constants.Elapsed;

                // If the player is invincible, walk through it
                CollisionTags oldTags = Character.Collider.CollidesWithTags;
                if (Services.Player.Character.IsInvincible)
                {
                    Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
                }
                // A failed move picks a new direction that excludes the one just blocked.
                if (!Character.Move(moveDirection))
                {
                    moveDirection = FindNewWalkDirection(true);
                }
                Character.Collider.CollidesWithTags = oldTags;
                yield return null;
            }

            // Turning off looping lets the current Idle cycle finish before the charge starts.
            sprite.GetAnimation("Idle").Loop = false;
            while (!sprite.IsDone)
            {
                yield return null;
            }

            // Charge animation
            Services.AudioManager.PlayOneShot(_chargingSounds, transform.position, AudioManager.AudioLayer.World);
            // Idle, now non-looping, is played once more as the charge-up before Fire.
            sprite.Play("Idle");
            while (!sprite.IsDone)
            {
                yield return null;
            }
            sprite.Play("Fire");
            // One frame passes after starting the Fire animation before the thorns are spawned.
            yield return null;

            // Fire animation
            Fire();
            while (!sprite.IsDone)
            {
                yield return null;
            }

            // Find new walk direction
            moveDirection = FindNewWalkDirection(false);
            moveTime = UnityEngine.Random.Range(Constants.PetalSlug.MinWalkTime, Constants.PetalSlug.MaxWalkTime);
            sprite.Play("Idle");
            // Looping is turned back on so Idle repeats during the next walk.
            sprite.GetAnimation("Idle").Loop = true;
            yield return null;
        }
    }

    private void Fire()
    {
        Services.AudioManager.PlayOneShot(_shootingSounds, transform.position, AudioManager.AudioLayer.World);
        // Spawns eight thorns from the collider centre at 45-degree steps: i=0 fires along (1,0),
        // i=2 along (0,1), i=4 along (-1,0).
        for (int i = 0; i < 8; i++)
        {
            Thorn thorn = Instantiate(_thornPrefab);
            float angle = 2 * Mathf.PI * i / 8;
            Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            thorn.Fire(dir, Character.Collider.Center);
        }
    }

    /// <summary>
    /// Tries every direction once, in cyclic order from a random start; with randomStart 2 the
    /// order is 2, 3, and so on, wrapping to 0.
    /// </summary>
    private Direction FindNewWalkDirection(bool wasBlocked)
    {
        int randomStart = UnityEngine.Random.Range(0, Constants.Direction.DirectionTypes);
        for (int i = 0; i < Constants.Direction.DirectionTypes; i++)
        {
            int dir = (randomStart + i) % Constants.Direction.DirectionTypes;
            if (wasBlocked && dir == (int)moveDirection)
            {
                // Don't allow randomly trying to go in the same direction that was blocked
                continue;
            }
            // Each candidate is tested one frame's movement ahead, not a whole tile.
            Vector2 moveVec = Core.Utility.Position.GetVectorFromDirection((Direction)dir) * (Constants.PetalSlug.MoveSpeed * Constants.Elapsed);
            Vector2 targetPosition = Position2D.Position + moveVec;
            if (CollisionManager.CanColliderBeHere(Character.Collider, targetPosition, false))
            {
                return (Direction)dir;
            }
        }
        // If no direction is free, a random one is returned, which may be the blocked direction.
        return (Direction)UnityEngine.Random.Range(0, Constants.Direction.DirectionTypes);
    }
    #endregion

    #region Unity Methods
    public void Block()
    {
        // A new spark is created only when there is none yet or the last one has stopped playing,
        // so repeated blocks do not stack effects or sounds.
        if (blockTransform == null || (blockParticles != null && !blockParticles.isPlaying))
        {
            blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
            blockParticles = blockTransform.GetComponentInChildren<UnityEngine.ParticleSystem>();
            Services.AudioManager.PlayOneShot(Services.Player.CurrentWeapon == Services.Player.Stick ? _stickDeflectSounds : _swordDeflectSounds,
                                              transform.position, AudioManager.AudioLayer.World);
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
        if ((self.CollisionTags & CollisionTags.Enemy) != 0 && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            Vector2 force = (other.Center - self.Center).normalized * Constants.PetalSlug.KnockBackForce;
            Services.Player.Character.TakeDamage(Constants.PetalSlug.Damage, force, DamageType.Bump);
        }
    }

    protected override IEnumerator FlyDieEffect()
    {
        sprite.PackedSprite.PauseAnim();
        yield return base.FlyDieEffect();
        base.PostDeathEffect();
    }

    protected override IEnumerator NormalDieEffect()
    {
        sprite.Play("Die");
        yield return base.NormalDieEffect();
        // After the base death effect the sprite is moved to the dead-enemy depth.
        global::Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
        base.PostDeathEffect();
    }
    #endregion
}
