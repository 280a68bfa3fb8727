/*
 * Drives an enemy that slides in a straight line, switching among Left, Right, Up and Down at
 * random or toward the player, and that can be frozen, melted, bombed, and hurt the player on
 * contact. CreateVisuals builds the sprite and Initialize records its resting offset. OnSpawn
 * wires up the attack collider, the burn callback and the Move coroutine, and OnDespawn undoes
 * those same steps, so the two must stay paired. Move owns the direction field and the looping
 * spin sound, which the freeze, thaw, death and animation handlers read, pause or stop. The
 * collision callbacks send hookshot hits to Freeze and bomb hits to explosion damage.
 */
using Coroutines;
using Input;
using System.Collections;
using UnityEngine;
using World;
using World.Interfaces;
using Core;
using Core.ConstantTypes.Enemies;
using Core.Collision;
using Core.Utility;
public class FlopFlop : Enemy
{
    #region Fields

    #region Serialize Fields
    /// <summary>
    /// Per-enemy tuning: Move reads MoveSpeed and MoveTowardsPlayerChance from it, and the
    /// collision handlers read CanFreeze.
    /// </summary>
    [SerializeField]
    private Core.ConstantTypes.Enemies.FlopFlop _constants;
    /// <summary>
    /// Collider that deals contact damage. OnSpawn and OnDespawn register and unregister it, and
    /// its EnemyWeapon tag is cleared while frozen and restored on thaw.
    /// </summary>
    [SerializeField]
    private RectCollider _attackCollider;
    /// <summary>
    /// Candidates for the looping spin sound, which Move starts once and parents to this object.
    /// </summary>
    [SerializeField]
    private UnityEngine.AudioSource[] _spinningSound;
    /// <summary>
    /// Voice clips played at random intervals. When this is null or empty, Move sets its timer to
    /// infinity, so no voice ever plays.
    /// </summary>
    [SerializeField]
    private UnityEngine.AudioSource[] _voiceSounds;
    /// <summary>
    /// Lower bound of the random delay between voice clips, used with _maxVoiceTime in
    /// Random.Range.
    /// </summary>
    [SerializeField]
    private float _minVoiceTime; 
    /// <summary>
    /// When set, Tick asks the cutscene manager to trigger _cutsceneId on every tick.
    /// </summary>
    [SerializeField]
    private bool _triggerCutscene;
    #endregion

    /// <summary>
    /// Animation name passed to the animation manager in CreateVisuals.
    /// </summary>
    [SerializeField]
    private string _spriteAnim = "FlopFlop";
    [SerializeField]
    private ObjectType _objectType = ObjectType.FlopFlop;
    [SerializeField]
    private float _maxVoiceTime = 1f;
    [SerializeField]
    private int _cutsceneId = 33;

    private const CollisionTags _pushes = (CollisionTags)0x010C0060;

    /// <summary>
    /// Handle of the running Move coroutine. It is set in OnSpawn and nulled by OnDespawn and Stop,
    /// which is why OnThaw checks it for null.
    /// </summary>
    private ICoroutineID moveCoroutine;
    /// <summary>
    /// Current travel direction. Besides steering Move, its name selects the walking animation and,
    /// with a "Frozen" prefix, the frozen one.
    /// </summary>
    private Direction direction;
    /// <summary>
    /// Sprite offset captured in Initialize and used as the base for freeze-shake offsets.
    /// </summary>
    private Vector2 originalSpriteLocalPosition;
    private SpriteAnimation sprite;
    /// <summary>
    /// Spin sound returned by the audio manager in Move; it is paused on freeze, resumed on thaw
    /// and stopped on death.
    /// </summary>
    private AudioSource loopSound;
    #endregion

    #region Getters
    public override World.ObjectType Type
    {
        get
        {
            return this._objectType;
        }
    }

    public override int UpdateOrder
    {
        get
        {
            return Constants.UpdateOrder.FlopFlop;
        }
    }

    public override int StartOrder
    {
        get
        {
            return Constants.StartupOrder.FlopFlop;
        }
    }

    public Vector2 Position
    {
        get
        {
            return this.Position2D.Position;
        }
        set
        {
            this.Position2D.Position = value;
        }
    }
    #endregion

    #region Methods
    #region Inherited Functions
    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);
        
        // The sprite is parented to this transform and then passed to Set together with the
        // constants.
        this.sprite = Services.AnimationManager.CreateAnimation(this._spriteAnim, this.transform);

        this.Set(this._constants, this.sprite.GameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Must run after CreateVisuals has created the sprite. OnFreezeShake adds offsets to this
        // stored value rather than to the current position, so repeated shakes don't drift.
        this.originalSpriteLocalPosition = this.sprite.GameObject.transform.localPosition;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        this.sprite.Destroy();
        // Removes the spin AudioSource component created in Move.
        Component.Destroy(loopSound);
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();
        this._attackCollider.Register();
        this._attackCollider.CollisionCallback += this.OnCollisionAttack;
        // Tags the attack collider with this enemy's Character.
        this._attackCollider.Tag = this.Character;
        this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move());
        this.Character.BurnedCallback += OnBurned;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        this._attackCollider.Tag = null;
        this._attackCollider.CollisionCallback -= this.OnCollisionAttack;
        this._attackCollider.Unregister();
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
        this.Character.BurnedCallback -= OnBurned;
    }

    public override void Stop()
    {
        base.Stop();
        this.sprite.Visible = false;
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
    }

    public override void Tick()
    {
        base.Tick();
        if(_triggerCutscene)
        {
            // Fires on each tick while _triggerCutscene is set, centred on the body collider.
            Services.CutsceneManager.Trigger(this._cutsceneId,
            this.Character.Collider.Center,
            string.Empty,
            0.25f,
            false,
            false);
        }
    }


    #endregion

    /// <summary>
    /// Returns the axis-aligned direction from this enemy's feet to the player's feet, using the
    /// axis with the larger distance. A tie goes to the vertical axis, and a negative y difference
    /// maps to Up. Example: a difference of (3, -5) gives |3| &lt; |5|, so the vertical branch
    /// returns Up.
    /// </summary>
    private Direction GetDirectionToPlayer()
    {
        Vector2 vectorToPlayer = Services.Player.Character.FeetPosition - this.Character.FeetPosition;

        if (Mathf.Abs(vectorToPlayer.x) > Mathf.Abs(vectorToPlayer.y))
        {
            if (vectorToPlayer.x > 0.0f)
            {
                return Direction.Right;
            }
            else
            {
                return Direction.Left;
            }
        }
        else
        {
            if (vectorToPlayer.y < 0.0f)
            {
                return Direction.Up;
            }
            else
            {
                return Direction.Down;
            }
        }
    }

    /// <summary>
    /// Per-frame movement loop that never ends on its own and is stopped through moveCoroutine.
    /// While frozen it only yields. Otherwise it moves in the current direction each frame for up
    /// to one second of Constants.Elapsed time. When that second runs out or a move is blocked, it
    /// picks a new direction and restarts the count.
    /// </summary>
    private IEnumerator Move()
    {
        this.sprite.Play(this.direction.ToString());
        this.loopSound = Services.AudioManager.Play(_spinningSound, this.transform.position, AudioManager.AudioLayer.World);
        this.loopSound.transform.parent = this.transform;
        this.loopSound.transform.localPosition = Vector3.zero;

        // Random.Range with floats picks a delay between _minVoiceTime and _maxVoiceTime,
        // inclusive.
        float voiceSoundTimer = Random.Range(_minVoiceTime, _maxVoiceTime);
        if(_voiceSounds == null || _voiceSounds.Length == 0)
        {
            voiceSoundTimer = Mathf.Infinity;
        }
        while(true)
        {
            if(this.IsFrozen)
            {
                yield return null;
                continue;
            }

            float counter = 0.0f;
            float moveTime = 1.0f;
            while (counter < moveTime)
            {
                counter += Constants.Elapsed;
                // Short-circuit: once the second has run out, the current-direction move is
                // skipped this frame and a new direction is chosen instead.
                if(counter > moveTime || !this.Character.Move(this.direction, _constants.MoveSpeed))
                {
                    bool moved = false;
                    // Candidates are the current direction followed by its two perpendicular
                    // directions; for example, Left gives Left, Up, Down.
                    Direction[] orderToTryDirections = new Direction[3];
                    switch (this.direction)
                    {
                        case Direction.Left:
                            orderToTryDirections[0] = Direction.Left;
                            orderToTryDirections[1] = Direction.Up;
                            orderToTryDirections[2] = Direction.Down;
                            break;
                        case Direction.Right:
                            orderToTryDirections[0] = Direction.Right;
                            orderToTryDirections[1] = Direction.Up;
                            orderToTryDirections[2] = Direction.Down;
                            break;
                        case Direction.Up:
                            orderToTryDirections[0] = Direction.Up;
                            orderToTryDirections[1] = Direction.Left;
                            orderToTryDirections[2] = Direction.Right;
                            break;
                        case Direction.Down:
                            orderToTryDirections[0] = Direction.Down;
                            orderToTryDirections[1] = Direction.Left;
                            orderToTryDirections[2] = Direction.Right;
                            break;
                    }

                    // With probability MoveTowardsPlayerChance the enemy first turns toward the
                    // player. If that move succeeds, the random candidates below are skipped.
                    if (Random.value < this._constants.MoveTowardsPlayerChance)
                    {
                        this.direction = this.GetDirectionToPlayer();
                        if (this.Character.Move(this.direction, _constants.MoveSpeed))
                        {
                            moved = true;
                        }
                    }

                    counter = 0.0f;
                    // start is 0, 1 or 2, and the loop tries three candidates from there, wrapping
                    // the index: start 2 tries indexes 2, 0, 1.
                    int start = Random.Range(0, int.MaxValue) % 3;
                    for (int i = start; !moved && i < start + 3; ++i)
                    {
                        int index = i;
                        if (index >= 3)
                        {
                            index -= 3;
                        }

                        this.direction = orderToTryDirections[index];
                        if (this.Character.Move(this.direction, _constants.MoveSpeed))
                        {
                            moved = true;
                            break;
                        }
                    }

                    // When every candidate is blocked, the first perpendicular direction is stored
                    // and the inner loop ends. The next outer pass then starts a fresh one-second
                    // count with it, and the sprite is not replayed in this case.
                    if (!moved)
                    {
                        this.direction = orderToTryDirections[1];
                        break;
                    }

                    this.sprite.Play(this.direction.ToString());
                }

                // The voice timer only counts down on frames that reach this point, so frozen
                // frames and the blocked-break frame don't advance it.
                voiceSoundTimer -= Constants.Elapsed;
                if(voiceSoundTimer <= 0.0f)
                {
                    voiceSoundTimer = Random.Range(_minVoiceTime, _maxVoiceTime);
                    if(_voiceSounds != null && _voiceSounds.Length > 0)
                    {
                        Services.AudioManager.PlayOneShot(_voiceSounds, this.transform.position, AudioManager.AudioLayer.World);
                    }
                }
                yield return null;
            }

            yield return null;
        }
    }


    public override void LateTick()
    {
        base.LateTick();
        // After each tick, converts the spin sound's world position through ToAudioPosition,
        // overwriting the parent-relative placement set in Move.
        if(this.loopSound != null)
        {
            this.loopSound.transform.position =
                AudioManager.ToAudioPosition(this.loopSound.transform.position);
        }
    }

    public override void OnTeleport()
    {
        base.OnTeleport();
    }

    #endregion


    #region Handles
    protected override void OnFreeze()
    {
        base.OnFreeze();
        // Freezing suspends the spin sound and Move. Clearing EnemyWeapon makes OnCollisionAttack
        // stop damaging the player.
        this.loopSound.Pause();
        this.moveCoroutine.Pause();
        this._attackCollider.CollisionTags &= ~CollisionTags.EnemyWeapon;
        this.sprite.Play("Frozen" + this.direction.ToString());
    }

    protected override void OnThaw()
    {
        base.OnThaw();
        // moveCoroutine is null after Stop or OnDespawn, so it is resumed only when a coroutine is
        // still held.
        if(this.moveCoroutine != null)
        {
            this.moveCoroutine.Resume();
        }
        
        this._attackCollider.CollisionTags |= CollisionTags.EnemyWeapon;
        this.sprite.Play(this.direction.ToString());
        this.loopSound.Play();
    }

    protected override void OnFreezeShake(Vector2 vector)
    {
        base.OnFreezeShake(vector);
        // The offset is applied to the stored resting position, not accumulated.
        this.sprite.GameObject.transform.localPosition = this.originalSpriteLocalPosition + vector;
    }

    /// <summary>
    /// Handles hits on the attack collider. Player contact deals damage only while EnemyWeapon is
    /// set, with knockback along the normalized line from this collider's centre to the player's,
    /// using the Turnip constants. A hookshot-solid collider freezes the enemy if CanFreeze allows.
    /// Otherwise, a player weapon whose parent carries a Bomb component deals explosion damage,
    /// pushing away from the bomb along a general direction.
    /// </summary>
    private void OnCollisionAttack(RectCollider self, RectCollider other)
    {
        if((self.CollisionTags & CollisionTags.EnemyWeapon) != 0 && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            Vector2 direction = (other.Center - self.Center).normalized;
            Vector2 force = direction * Constants.Turnip.KnockBackForce;

            Services.Player.Character.TakeDamage(Constants.Turnip.Damage, force, DamageType.Bump);
        }

        if((other.CollisionTags & CollisionTags.HookshotSolid) != 0)
        {
            if(this._constants.CanFreeze)
            {
                this.Freeze();
            }
        }
        else if((other.CollisionTags & CollisionTags.PlayerWeapon) != 0)
        {
            if(other.transform.parent.GetComponent<Bomb>() != null)
            {
                Direction direction = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
                this.Character.TakeDamage(
                    Constants.Bomb.EnemyDamage, 
                    Core.Utility.Position.GetVectorFromDirection(direction) * Constants.Bomb.EnemyExplosionKnockBackForce,
                    DamageType.Explosion);
            }
        }
    }

    /// <summary>
    /// Same bomb and hookshot handling for the body collider, but tested in the opposite order. A
    /// collider carrying both PlayerWeapon and HookshotSolid is therefore handled as a weapon here
    /// and as a hookshot in OnCollisionAttack.
    /// </summary>
    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        if((other.CollisionTags & CollisionTags.PlayerWeapon) != 0)
        {
            if(other.transform.parent.GetComponent<Bomb>() != null)
            {
                Direction direction = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
                this.Character.TakeDamage(
                    Constants.Bomb.EnemyDamage,
                    Core.Utility.Position.GetVectorFromDirection(direction) * Constants.Bomb.EnemyExplosionKnockBackForce,
                    DamageType.Explosion);
            }
        } 
        else if((other.CollisionTags & CollisionTags.HookshotSolid) != 0)
        {
            if(this._constants.CanFreeze)
            {
                this.Freeze();
            }
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        this.moveCoroutine.Stop();
        this.loopSound.Stop();
    }

    /// <summary>
    /// Hides the shadow, plays Death and pushes the sprite one unit along z. It then runs
    /// RemoveSprite alongside the base effect and only finishes once both have ended.
    /// </summary>
    protected override IEnumerator NormalDieEffect()
    {
        this.Character.ShadowSprite.Visible = false;
        this.sprite.Play("Death");

        this.sprite.GameObject.transform.localPosition += Vector3.forward;

        ICoroutineID removeSprite = Services.CoroutineManager.StartCoroutine(this.RemoveSprite(this.sprite));

        yield return base.NormalDieEffect();

        while(removeSprite.Active)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits for the given animation to finish, then hides it and moves its depth to DeadEnemies.
    /// </summary>
    private IEnumerator RemoveSprite(SpriteAnimation sprite)
    {
        while(!sprite.IsDone)
        {
            yield return null;
        }
        sprite.Visible = false;
        Position2D.SetDepth(sprite.GameObject.transform, Core.Constants.DepthOrder.DeadEnemies);
    }

    protected override IEnumerator FlyDieEffect()
    {
        this.sprite.Paused = true;
        return base.FlyDieEffect();
    }

    protected override IEnumerator MeltDieEffect()
    {
        this.sprite.Visible = false;
        return base.MeltDieEffect();
    }

    /// <summary>
    /// Burn callback: a frozen enemy melts and true is returned; otherwise false is returned and
    /// nothing changes.
    /// </summary>
    private bool OnBurned()
    {
        if(this.IsFrozen)
        {
            this.Melt();
            return true;
        }
        return false;
    }
    #endregion
}
