/*
 * A rail-riding enemy that follows Track tiles, fires magma balls at a nearby player and explodes
 * when it dies. OnSpawn starts two coroutines on the shared coroutine manager: Move advances one
 * tile at a time and turns when the next tile is not track, while Shoot spawns MagmaBall copies on
 * a cooldown. The body collider kills the cart on any contact, and the attack collider damages the
 * player. The explosion collider is live for a single frame during NormalDieEffect. Stop and
 * OnDespawn stop both coroutines and OnDeath stops Move, so each expects OnSpawn to have run
 * first.
 */
using UnityEngine;
using Core;
using Core.Collision;
using Coroutines;
using World;

public class Turdinacart : Enemy, IBlockableEnemy {
  public override ObjectType Type
  {
    get { return ObjectType.Turdinacart; }
  }

  public override int UpdateOrder
  {
    get { return Constants.UpdateOrder.Ghost; }
  }

  public override int StartOrder
  {
    get { return Constants.StartupOrder.Ghost; }
  }

  public Vector2 Position
  {
    get { return Position2D.Position; }
    set { Position2D.Position = value; }
  }

  public bool CanBlock
  {
    get { return true; }
  }

  [SerializeField]
  private RectCollider _collider;
  [SerializeField]
  private RectCollider _attackCollider;
  [SerializeField]
  private RectCollider _explosionCollider;
  [SerializeField]
  private MagmaBall _magmaBallPrefab;

  [SerializeField]
  private UnityEngine.ParticleSystem _particleSystem1;
  [SerializeField]
  private UnityEngine.ParticleSystem _particleSystem2;

  [SerializeField]
  private AudioSource _explosionSound;
  [SerializeField]
  private AudioSource[] _crashesIntoWallSound;
  [SerializeField]
  private AudioSource[] _railingSounds;
  [SerializeField]
  private AudioSource[] _shootSounds;
  [SerializeField]
  private AudioSource[] _railTurningSounds;

  /// <summary>
  /// Handles returned by Services.CoroutineManager in OnSpawn; Stop and OnDespawn stop them and set
  /// them to null.
  /// </summary>
  private ICoroutineID moveCoroutine;
  private ICoroutineID shootCoroutine;

  private SpriteAnimation sprite;
  /// <summary>
  /// Holds the heading's enum name last played by Move, so a clip restarts only when the heading
  /// changes.
  /// </summary>
  private string currentAnimation;
  private Direction direction;
  /// <summary>
  /// Spark effect made by Block; it is assigned only once, so later blocks reuse the first one.
  /// </summary>
  private Transform blockTransform;
  /// <summary>
  /// Looping rail sound started in Move and parented to the cart; NormalDieEffect destroys it.
  /// </summary>
  private AudioSource loopSound;

  public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom) {
    base.CreateVisuals(tilePosition, owningRoom);
    // Animation clips are looked up under the "Volcano" name, and the same Constants.Volcano group
    // supplies the stats.
    sprite = Services.AnimationManager.CreateAnimation("Volcano", transform);
    Set(Constants.Volcano, sprite.GameObject, false);
  }

  public override void Initialize() {
    base.Initialize();
    // Callbacks attached here are detached in Cleanup; the explosion collider gets its Tag now but
    // is only registered inside NormalDieEffect.
    Character.Collider.CollisionCallback += Collision;
    _attackCollider.CollisionCallback += AttackCollision;
    _attackCollider.Register();
    _explosionCollider.Tag = this;
  }

  public override void Cleanup() {
    base.Cleanup();
    sprite.Destroy();
    Character.Collider.CollisionCallback -= Collision;
    _attackCollider.Unregister();
    _attackCollider.CollisionCallback -= AttackCollision;
  }

  protected override void OnSpawn() {
    base.OnSpawn();
    moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
    shootCoroutine = Services.CoroutineManager.StartCoroutine(Shoot());
  }

  public override void Stop() {
    base.Stop();
    sprite.Visible = false;
    moveCoroutine.Stop();
    moveCoroutine = null;
    shootCoroutine.Stop();
    shootCoroutine = null;
  }

  protected override void OnDespawn() {
    base.OnDespawn();
    moveCoroutine.Stop();
    moveCoroutine = null;
    shootCoroutine.Stop();
    shootCoroutine = null;
    _attackCollider.Unregister();
  }

  private System.Collections.IEnumerator Move() {
    // Each run starts heading Left from the current position with numSteps at 0, so the first
    // unfrozen frame plans the first tile.
    direction = Direction.Left;
    Vector2 newPosition = Position;
    Vector2 step = Vector2.zero;
    int numSteps = 0;
    _particleSystem1.Play ();
    _particleSystem1.enableEmission = true;
    _particleSystem2.Play ();
    _particleSystem2.enableEmission = true;

    loopSound = Services.AudioManager.Play (_railingSounds, transform.position);
    loopSound.transform.parent = transform;
    loopSound.transform.localPosition = Vector3.zero;

    while (true) {
      // While frozen the coroutine idles without advancing and keeps the remaining step count for
      // after the thaw.
      if (IsFrozen) {
        yield return null;
        continue;
      }
      // numSteps at 0 means the last tile is finished; snapping to newPosition absorbs any
      // rounding left by the per-frame steps before the next tile is chosen.
      if (numSteps == 0) {
        Position = newPosition;
        int numTries = 0;
        bool hit = false;
        // The heading just travelled from is excluded, so at a corner the cart turns instead of
        // reversing.
        Direction backToDirection = Core.Utility.Position.FlipDirection(direction);
        while (Services.World.GetTileTypeAt(Core.Utility.Position.ToTilePosition(Position + Core.Utility.Position.GetVectorFromDirection(direction))) != TileType.Track) {
          hit = true;
          do {
            // Directions are tried by decrementing the enum and wrapping to Down below zero; every
            // decrement counts, including skips of the reverse heading, and after four the
            // coroutine logs an error and ends, leaving the cart in place.
            if (--direction < 0) {
              direction = Direction.Down;
            }
            if (++numTries == 4) {
              Debug.LogError("Can't find any tracks to move to (not even the one I came from), how is this possible?");
              yield break;
            }
          } while (direction == backToDirection);
        }

        // play
        if (direction.ToString() != currentAnimation) {
          // The clip is named after the heading, for example "Left", and both particle emitters
          // are moved and rotated to match the new heading.
          sprite.Play(currentAnimation = direction.ToString());
          switch(direction) {
          case Direction.Up:
            _particleSystem1.transform.localPosition = new Vector3 (-0.2f, 0.5f, 0.1f);
            _particleSystem2.transform.localPosition = new Vector3 (0.2f, 0.5f, 0.1f);
            _particleSystem1.transform.localRotation = Quaternion.Euler (270f, 90f, 0f);
            _particleSystem2.transform.localRotation = Quaternion.Euler (270f, 90f, 0f);
            break;
          case Direction.Right:
            _particleSystem1.transform.localPosition = new Vector3(0.5f, -0.2f, 0.1f);
            _particleSystem2.transform.localPosition = new Vector3(0.5f, 0.2f, 0.1f);
            _particleSystem1.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            _particleSystem2.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            break;
          case Direction.Down:
            _particleSystem1.transform.localPosition = new Vector3(-0.2f, -0.3f, 0.1f);
            _particleSystem2.transform.localPosition = new Vector3(0.2f, -0.3f, 0.1f);
            _particleSystem1.transform.localRotation = Quaternion.Euler (90f, 90f, 0f);
            _particleSystem2.transform.localRotation = Quaternion.Euler (90f, 90f, 0f);
            break;
          case Direction.Left:
            _particleSystem1.transform.localPosition = new Vector3(-0.5f, -0.2f, 0.1f);
            _particleSystem2.transform.localPosition = new Vector3(-0.5f, 0.2f, 0.1f);
            _particleSystem1.transform.localRotation = Quaternion.Euler (180f, 90f, 0f);
            _particleSystem2.transform.localRotation = Quaternion.Euler (180f, 90f, 0f);
            break;
          }
        }

        // hit is set only when the forward tile was not track, so the turning sound plays once per
        // turn and not once per tile.
        if(hit) {
          Services.AudioManager.PlayOneShot(_railTurningSounds, transform.position);
        }
        
        newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
        // The step is MoveSpeed * Elapsed along the heading, and numSteps assumes a one-unit move.
        // For a step of 0.03, 1/0.03 ≈ 33.3 floors to 33 frames covering 0.99, and the next
        // planning frame snaps the last 0.01.
        step = (newPosition - Position).normalized * Data.MoveSpeed * Constants.Elapsed;
        numSteps = Mathf.FloorToInt(1f / step.magnitude);
      } else {
        numSteps--;
        Position += step;
      }
      yield return null;
    }
  }

  private System.Collections.IEnumerator Shoot() {
    // The cooldown falls by Elapsed each frame. Once it is spent, the cart fires only while the
    // player is in range, so it fires on the first frame the player comes close.
    float cooldown = Constants.Volcano.FireCooldown;
    while (true) {
      if (cooldown > 0f) {
        cooldown -= Constants.Elapsed;
      } else if ((Character.Collider.Center - Services.Player.Character.Collider.Center).sqrMagnitude < Constants.Volcano.FireDistanceSquared) {
        MagmaBall ball = Instantiate(_magmaBallPrefab);
        ball.transform.position = transform.position;
        Services.AudioManager.PlayOneShot(_shootSounds, transform.position);

        cooldown = Constants.Volcano.FireCooldown;
      }
      yield return null;
    }
  }

  /// <summary>
  /// Only the first block makes a BlockSpark effect; blockTransform is never cleared, so later
  /// blocks add nothing.
  /// </summary>
  public void Block() {
    if (blockTransform == null) {
      blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
    }
  }
  
  private void AttackCollision(RectCollider self, RectCollider other) {
    if ((other.CollisionTags & CollisionTags.Player) != 0) {
      // Knockback points from the attack collider's center toward the player's center.
      Vector2 kbForce = ((other.Center - self.Center).normalized * Constants.Volcano.KnockBackForce);
      Services.Player.Character.TakeDamage(Constants.Volcano.Damage, kbForce, DamageType.Bump);
    }
  }

  /// <summary>
  /// Any contact reported on the body collider kills the cart and plays a crash sound.
  /// </summary>
  private void Collision(RectCollider self, RectCollider other) {
    Character.Kill();
    Services.AudioManager.PlayOneShot (_crashesIntoWallSound, transform.position);
  }

  protected override void OnDeath() {
    base.OnDeath();
    // Halts movement only, stops both emitters and unregisters the body collider so it cannot fire
    // Collision again.
    moveCoroutine.Stop();
    _particleSystem1.Stop();
    _particleSystem2.Stop();
    _collider.Unregister();
  }

  protected override void OnDied() {
    base.OnDied();
  }

  protected override System.Collections.IEnumerator NormalDieEffect() {
    // The attack collider is removed first so the exploding cart no longer does contact damage.
    _attackCollider.Unregister();
    Character.ShadowSprite.Visible = false;
    sprite.Play("Explode");
    Transform explosionTransform = Services.ParticleSystemManager.CreateParticleSystem("Explosion", gameObject.transform);
    explosionTransform.localPosition = new Vector3(0f, 0.15f, 0f);
    // Destroys the looping rail sound component before the explosion sound plays.
    Destroy (loopSound);
    Services.AudioManager.PlayOneShot (_explosionSound, transform.position);

    ((Room)Services.World.ActiveRoom).CheckBombables(this.Position2D.Position);

    // The room is checked for bombables at the cart's position, then the explosion collider is
    // registered for exactly one frame so whatever overlaps it is hit once.
    _explosionCollider.Register();
    yield return null;
    _explosionCollider.Unregister();

    yield return base.NormalDieEffect();

    // After the base effect the sprite is pushed back one unit in z and given the dead-enemy
    // depth, then hidden.
    sprite.GameObject.transform.localPosition += new Vector3(0f, 0f, 1f);
    Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);

    sprite.Visible = false;
  }

  protected override System.Collections.IEnumerator FlyDieEffect() {
    // Freezes the current frame before the base fly effect runs.
    sprite.Paused = true;
    yield return base.FlyDieEffect();
  }

  protected override System.Collections.IEnumerator MeltDieEffect() {
    sprite.Visible = false;
    yield return base.MeltDieEffect();
  }

	private void LateUpdate() {
    if (loopSound != null) {
      // The rail sound is parented to the cart, so each frame after movement its position is
      // remapped through AudioManager.ToAudioPosition.
      loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
    }
	}
}
