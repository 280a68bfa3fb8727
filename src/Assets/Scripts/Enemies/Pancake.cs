/*
 * Drives a pancake enemy that moves tile by tile as a coroutine, stopping on each tile to look for
 * an adjacent bomb to eat before picking a new direction. OnSpawn registers the reserving
 * collider, starts Move and hooks the burn callback; OnDespawn, Stop and OnDeath stop the
 * coroutine. Freezing pauses Move and sets hasBeenFrozen, which Move reads after resuming to cut
 * an eat animation short. OnTeleport sets teleported so Move restarts its step count from the new
 * position. Body collisions hurt the pancake when a bomb's weapon collider touches it, and hurt
 * the player on contact unless the pancake is frozen.
 */
using Coroutines;
using Core;
using Core.Collision;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pancake : Enemy
{
    #region Editor Variables
    /// <summary>
    /// Registered on spawn and tagged with the Character; Move places it on the destination tile
    /// while stepping towards it.
    /// </summary>
    [SerializeField]
    private RectCollider _reserver;
    [SerializeField]
    private AudioSource[] _eatBombSounds;
    [SerializeField]
    private AudioSource[] _moveSounds;
    #endregion

    #region Public Properties
    public override World.ObjectType Type
    {
        get { return World.ObjectType.Pancake; }
    }
    public override int UpdateOrder
    {
        get { return Constants.UpdateOrder.Turnip; }
    }

    public override int StartOrder
    {
        get { return Constants.StartupOrder.Turnip; }
    }
    public Vector2 Position
    {
        get { return Position2D.Position; }
        set { Position2D.Position = value; }
    }

    public override SpriteAnimation Sprite
    {
        get { return sprite; }
    }
    #endregion

    #region Private Properties
    /// <summary>
    /// Handle to the running Move coroutine; set to null by OnDespawn and Stop, which is why OnThaw
    /// checks it.
    /// </summary>
    private ICoroutineID moveCoroutine;

    private Direction direction;

    /// <summary>
    /// Set by OnTeleport and cleared by Move, which then resyncs its target to the current
    /// position.
    /// </summary>
    private bool teleported;
    /// <summary>
    /// Cached in Initialize so OnFreezeShake offsets from a fixed base and shakes do not build up.
    /// </summary>
    private Vector2 originalSpriteLocalPosition;

    private SpriteAnimation sprite;

    /// <summary>
    /// Reused buffer that CanColliderBeHere fills with blocking colliders; Move clears it after
    /// each scan.
    /// </summary>
    private List<RectCollider> bombs = new List<RectCollider>(1);

    /// <summary>
    /// Raised by OnFreeze; Move clears it, using it to abort an eat animation that was interrupted
    /// by a freeze.
    /// </summary>
    private bool hasBeenFrozen;
    #endregion

    #region Public Methods

    public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        sprite = Services.AnimationManager.CreateAnimation("Pancake", transform);
        Set(Constants.Pancake, sprite.GameObject, true);
        sprite.Play("Move");
    }

    public override void Initialize()
    {
        base.Initialize();
        originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();
        _reserver.Register();
        _reserver.Tag = Character;
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        Character.BurnedCallback += OnBurned;
        sprite.Play("Move");
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        _reserver.Tag = null;
        _reserver.Unregister();
        moveCoroutine.Stop();
        moveCoroutine = null;
        Character.BurnedCallback -= OnBurned;
    }

    public override void Stop()
    {
        base.Stop();
        sprite.Visible = false;
        moveCoroutine.Stop();
        moveCoroutine = null;
    }
    #endregion

    #region Unity Methods
    
    /// <summary>
    /// Each loop pass is one frame: with numSteps at 0 the pancake snaps to its target tile, looks
    /// for bombs and picks a new direction, otherwise it takes one step.
    /// </summary>
    private IEnumerator Move()
    {
        direction = default(Direction);
        Direction newDirection = (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
        Vector2 newPosition = Position;

        Vector2 step = Vector2.zero;

        int numSteps = 0;
        teleported = false;
        while (true)
        {
            if (teleported)
            {
                newPosition = Position;
                numSteps = 0;
                teleported = false;
            }

            // Snapping to newPosition here removes any rounding drift left by the fixed-size
            // steps.
            if (numSteps == 0) // Stop and look around for bombs to eat
            {
                Position = newPosition;
                _reserver.Position = newPosition;
                // The mask is narrowed to Bomb only, so the probes below report bombs and nothing
                // else; the old mask is put back both on finding a bomb and after the loop.
                CollisionTags oldTags = Character.Collider.CollidesWithTags;
                Character.Collider.CollidesWithTags = CollisionTags.Bomb;
                for (int i = 0; i < Constants.Direction.DirectionTypes; i++)
                {
                    if (!CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection((Direction)i), false, bombs))
                    {
                        // At most one bomb may sit on a neighbouring tile; two or more stops the
                        // coroutine with an exception.
                        if (bombs.Count != 1)
                        {
                            throw new System.Exception("Found more than one bomb on a tile?");
                        }
                        Character.Collider.CollidesWithTags = oldTags;
                        Bomb bomb = bombs[0].Tag as Bomb;
                        // A bomb already claimed by another eater ends the search without eating,
                        // and the pancake goes on to move.
                        if (bomb.IsTaggedAsEaten)
                        {
                            // Someone else is eating it.
                            break;
                        }
                        bomb.IsTaggedAsEaten = true;
                        Services.AudioManager.PlayOneShot(_eatBombSounds, transform.position, AudioManager.AudioLayer.World);
                        string animationName = "Eat" + ((Direction)i).ToString();
                        sprite.Play(animationName);
                        bool bombEaten = false;
                        while (!sprite.IsDone)
                        {
                            if (hasBeenFrozen)
                            {
                                hasBeenFrozen = false;
                                break;
                            }
                            // The bomb is destroyed once, when the eat animation reaches frame 2;
                            // bombEaten keeps later frames from calling Eaten again.
                            if (!bombEaten && sprite.GetAnimation(animationName).CurrentFrame == 2)
                            {
                                Bomb eatenBomb = bombs[0].Tag as Bomb;
                                if (eatenBomb != null)
                                {
                                    eatenBomb.Eaten();
                                }
                                bombEaten = true;
                            }
                            yield return null;
                        }
                        break;
                    }
                }
                // Cleared so the next scan starts with an empty buffer.
                bombs.Clear();
                Character.Collider.CollidesWithTags = oldTags;

                newDirection = (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
                // The player is dropped from the mask so it never blocks the choice of direction;
                // it is added back right after.
                Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
                int loopCounter = 0;
                bool foundDirection = true;
                while (!CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection(newDirection)))
                {
                    // On a blocked direction the next lower one is tried, wrapping from 0 to the
                    // last; after DirectionTypes tries the pancake stays put this pass.
                    newDirection = (Direction)(--newDirection);
                    if (newDirection < 0)
                    {
                        newDirection = (Direction)(Constants.Direction.DirectionTypes - 1);
                    }

                    // Check to not infinite loop
                    if (++loopCounter == Constants.Direction.DirectionTypes)
                    {
                        foundDirection = false;
                        break;
                    }
                }
                Character.Collider.CollidesWithTags |= CollisionTags.Player;

                if (foundDirection)
                {
                    direction = newDirection;
                    newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
                    _reserver.Position = newPosition;
                    step = (newPosition - Position).normalized * ((Core.ConstantTypes.Character)Data).MoveSpeed * Constants.Elapsed;
                    // One step moves MoveSpeed times Elapsed; if that is 0.25 and the direction
                    // vector has length 1, numSteps is 4, so four frames reach the next tile.
                    numSteps = Mathf.RoundToInt(1 / step.magnitude);
                    sprite.Play("Move");
                    Services.AudioManager.PlayOneShot(_moveSounds, transform.position, AudioManager.AudioLayer.World);
                }
            }
            else
            {
                // During the walk the reserver stays on the destination, and a freeze flag left
                // over while walking is dropped so it cannot cut the next eat short.
                numSteps--;
                Position += step;
                _reserver.Position = newPosition;
                if (hasBeenFrozen)
                {
                    hasBeenFrozen = false;
                }
            }

            // Once a one-shot animation such as an eat or Launched ends, the walk loop is played
            // again.
            if (sprite.IsDone)
            {
                sprite.Play("Move");
            }
            yield return null;
        }
    }

    public override void LateTick()
    {
        base.LateTick();
    }

    protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
    {
        base.OnTakeDamage(damage, knockForce, damageType);
    }

    public override void Launch()
    {
        base.Launch();
        sprite.Play("Launched");
    }

    public override void OnTeleport()
    {
        base.OnTeleport();
        teleported = true;
    }

    protected override void OnFreeze()
    {
        base.OnFreeze();
        moveCoroutine.Pause();
        sprite.Play("Frozen");
        // Dropping its own Enemy tag turns off the contact damage check in OnBodyCollision while
        // frozen.
        Character.Collider.CollisionTags &= ~CollisionTags.Enemy;
        hasBeenFrozen = true;
    }

    protected override void OnThaw()
    {
        base.OnThaw();
        if (moveCoroutine != null)
        {
            moveCoroutine.Resume();
        }
        sprite.Play("Move");
        Character.Collider.CollisionTags |= CollisionTags.Enemy;
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);
        sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
    }

    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        base.OnBodyCollision(self, other);
        // Explosion damage only applies when the weapon collider's parent has a Bomb component;
        // the knockback points away from the bomb along the nearest general direction.
        if ((other.CollisionTags & CollisionTags.PlayerWeapon) != 0 && other.transform.parent.GetComponent<Bomb>() != null)
        {
            Direction dir = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
            Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(dir) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
        }
        // Contact damage needs the pancake's Enemy tag, which OnFreeze removes and OnThaw
        // restores.
        if ((self.CollisionTags & CollisionTags.Enemy) != 0 && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            Vector2 force = (other.Center - self.Center).normalized * Constants.Pancake.KnockBackForce;
            Services.Player.Character.TakeDamage(Constants.Pancake.Damage, force, DamageType.Bump);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        moveCoroutine.Stop();
    }
    protected override IEnumerator NormalDieEffect()
    {
        Character.ShadowSprite.Visible = false;
        sprite.Play("Explode");
        // Pushes the sprite one unit further along z during the explosion.
        sprite.GameObject.transform.localPosition += new Vector3(0, 0, 1);
        // Waits for the base effect and then for the Explode animation before hiding the sprite
        // and running the post-death step.
        yield return base.NormalDieEffect();
        while (!sprite.IsDone)
        {
            yield return null;
        }
        sprite.Color = Color.clear;
        base.PostDeathEffect();
    }

    protected override IEnumerator FlyDieEffect()
    {
        sprite.Paused = true;

        GlobalProfile.Instance.UnlockAchivement(Achivement.StratosphericPicnic);

        yield return base.FlyDieEffect();
        base.PostDeathEffect();
    }

    protected override IEnumerator MeltDieEffect()
    {
        sprite.Visible = false;
        yield return base.MeltDieEffect();
        base.PostDeathEffect();
    }

    /// <summary>
    /// Burn callback: a frozen pancake melts and the method returns true; otherwise it returns
    /// false and does nothing.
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

    public override void EnterTransitionEnd()
    {
        base.EnterTransitionEnd();
        Position2D.AutoDepth = true;
    }
    #endregion
}
