/*
 * A spinning enemy that travels in straight lines one tile at a time, turning when blocked and
 * pushing pushables or activating crystals it runs into. OnSpawn registers an attack collider that
 * hurts the player and a reserver collider kept on the target tile, then starts the Move
 * coroutine; OnDespawn, Stop and OnDeath later stop it. Freezing pauses movement and sound and
 * drops the Hazard tag so contact stops hurting, thawing restores them, and burning while frozen
 * melts it. Bombs hitting either the attack collider or the body collider deal explosion damage.
 */
using UnityEngine;
using Core.Collision;
using Core;
using Coroutines;
using World;
using System.Collections.Generic;

public class Turnip : Enemy {
  public override ObjectType Type {
    get { return ObjectType.Turnip; }
  }

  public override int UpdateOrder
  {
    get { return Constants.UpdateOrder.Turnip; }
  }

  public override int StartOrder {
    get { return Constants.StartupOrder.Turnip; }
  }

  public Vector2 Position {
    get { return Position2D.Position; }
    set { Position2D.Position = value; }
  }

  [SerializeField] RectCollider _attackCollider;
  [SerializeField] RectCollider _reserver;

  [SerializeField] AudioSource[] _hitWallSound;
  [SerializeField] AudioSource[] _spinningSound;

  /// <summary>
  /// Blocker tags whose colliders are tried as Pushable when the turnip bumps into them.
  /// </summary>
  private const CollisionTags _pushes = CollisionTags.Enemy | CollisionTags.Pushable | CollisionTags.Staff | CollisionTags.Bush;

  private ICoroutineID moveCoroutine;

  private Direction direction;
  /// <summary>
  /// Set by OnTeleport so that Move drops its pending step and replans from the new position.
  /// </summary>
  private bool teleported;
  /// <summary>
  /// Resting sprite offset saved in Initialize; freeze shakes are applied relative to it.
  /// </summary>
  private Vector2 originalSpriteLocalPosition;
  private SpriteAnimation sprite;
  private AudioSource loopSound;

  public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom) {
    base.CreateVisuals(tilePosition, owningRoom);
    sprite = Services.AnimationManager.CreateAnimation("Turnip", this.transform);
    Set(Constants.Turnip, sprite.GameObject, true);
  }

  public override void Initialize() {
    base.Initialize();
    // Needs the sprite that CreateVisuals made.
    originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
  }

  public override void Cleanup() {
    base.Cleanup();
    sprite.Destroy();
    GameObject.Destroy(loopSound);
  }

  protected override void OnSpawn() {
    base.OnSpawn();

    _attackCollider.Register();
    _attackCollider.CollisionCallback += OnCollisionAttack;
    // Both colliders are tagged with the Character; OnDespawn clears the tags and unregisters
    // them.
    _attackCollider.Tag = Character;

    _reserver.Register();
    _reserver.Tag = Character;

    moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

    Character.BurnedCallback += OnBurned;
  }

  protected override void OnDespawn() {
    base.OnDespawn();
    _attackCollider.Tag = null;
    _attackCollider.CollisionCallback -= OnCollisionAttack;
    _attackCollider.Unregister();
    _reserver.Tag = null;
    _reserver.Unregister();

    moveCoroutine.Stop();
    moveCoroutine = null;

    Character.BurnedCallback -= OnBurned;

    if (loopSound != null) {
      loopSound.Stop();
      GameObject.Destroy(loopSound);
    }
  }

  public override void Stop() {
    base.Stop();
    sprite.Visible = false;
    moveCoroutine.Stop();
    moveCoroutine = null;
  }

  public override void Tick () {
    base.Tick ();
    // Passes its collider center to CutsceneManager.Trigger on every tick with the id 8.
    Services.CutsceneManager.Trigger (8, Character.Collider.Center);
  }

  private System.Collections.IEnumerator Move() {
    sprite.Play("Spin");

    direction = Direction.Left;
    // Reused list that receives the colliders blocking the next tile.
    List<RectCollider> collisions = new List<RectCollider>(5);
    Vector2 newPosition = Position;
    Vector2 step = Vector2.zero;
    int numSteps = 0;
    teleported = false;

    loopSound = Services.AudioManager.Play (_spinningSound, transform.position);
    loopSound.transform.parent = transform;
    loopSound.transform.localPosition = Vector3.zero;

    while (true) {
      if (IsFrozen) {
        yield return null;
        continue;
      }

      // After a teleport Position already holds the new place, so the in-progress move is dropped
      // instead of snapping back to the old target.
      if (teleported) {
        newPosition = Position;
        numSteps = 0;
        teleported = false;
      } 

      if (numSteps == 0) {
        Position = newPosition;
        // The reserver sits on the tile being entered, ahead of the body, rather than on the
        // current position.
        _reserver.Position = newPosition;
        int numTries = 0;
        collisions.Clear();
        bool hit = false;

        // Each blocked try first acts on the blockers found: pushables are pushed in the blocked
        // heading and crystals are activated. Then the heading is decremented, wrapping to Down.
        // For example, if a crate blocks the heading Left, the crate is pushed Left and the next
        // direction is tried.
        while (!CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection(direction), false, collisions)) {
          hit = true;
          foreach (RectCollider collider in collisions) {
            if ((collider.CollisionTags & _pushes) != 0) {
              Pushable pushable = collider.Tag as Pushable;
              if (pushable != null) {
                pushable.Push(this.direction);
              }
            }
            if ((collider.CollisionTags & CollisionTags.Crystal) != 0) {
              Crystal crystal = collider.Tag as Crystal;
              if (crystal != null) {
                crystal.Activate(null);
              }
            }
          }
          if (--direction < 0) {
            direction = Direction.Down;
          }
          // All four directions are blocked, so the turnip waits a frame and retries from the same
          // tile with numSteps still 0.
          if (++numTries == 4) {
            break;
          }
        }

        if (numTries == 4) {
          yield return null;
          continue;
        }

        if(hit) {
          Services.AudioManager.PlayOneShot(_hitWallSound, transform.position);
        }

        newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
        step = (newPosition - Position).normalized * Data.MoveSpeed * Constants.Elapsed;
        // Rounded, not floored. 1/0.03 ≈ 33.3 gives 33 frames, and 1/0.028 ≈ 35.7 gives 36 frames
        // that overshoot to 1.008. The snap on the next planning frame corrects either case.
        numSteps = Mathf.RoundToInt(1f / step.magnitude);
        _reserver.Position = newPosition;
      } else {
       
        numSteps--;
        Position += step;
        _reserver.Position = newPosition;

        // Remaps the spinning sound's position after each moving frame.
        if (loopSound != null) {
          loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
        }
      }
      yield return null;
    }
  }

  public override void LateTick() {
    base.LateTick();
  }

  public override void OnTeleport() {
    base.OnTeleport();
    // Consumed on Move's next unfrozen frame.
    teleported = true;
  }

  protected override void OnFreeze() {
    base.OnFreeze();
    loopSound.Pause ();
    moveCoroutine.Pause();
    // OnCollisionAttack damages the player only while this Hazard bit is set, so a frozen turnip
    // does no contact damage.
    _attackCollider.CollisionTags &= ~CollisionTags.Hazard;
    sprite.Play("Frozen");
  }

  protected override void OnThaw() {
    base.OnThaw();
    loopSound.Play ();
    // The handle may already be null after Stop or OnDespawn.
    if (moveCoroutine != null) {
      moveCoroutine.Resume();
    }
    _attackCollider.CollisionTags |= CollisionTags.Hazard;
    sprite.Play("Spin");
    loopSound.Play ();
  }

  protected override void OnFreezeShake(Vector2 vector) {
    base.OnFreezeShake(vector);
    // Shakes do not build up, because each offset is added to the saved resting position.
    sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
  }

  private void OnCollisionAttack(RectCollider self, RectCollider other) {
    if ((self.CollisionTags & CollisionTags.Hazard) != 0 && (other.CollisionTags & CollisionTags.Player) != 0) {
      Vector2 kbForce = ((other.Center - self.Center).normalized * Constants.Turnip.KnockBackForce);
      Services.Player.Character.TakeDamage(Constants.Turnip.Damage, kbForce, DamageType.Bump);
    }
    if ((other.CollisionTags & CollisionTags.Ground) != 0) {
      // A Ground-tagged collider whose parent has a Bomb counts as a bomb hit. The turnip takes
      // explosion damage and is knocked away from the bomb along the general direction between the
      // two centers.
      if (other.transform.parent.GetComponent<Bomb>() != null) {
        // bomb hit me
        Direction dir = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
        Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(dir) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
      }
    }
  }

  protected override void OnBodyCollision(RectCollider self, RectCollider other) {
    if ((other.CollisionTags & CollisionTags.Ground) != 0) {
      if (other.transform.parent.GetComponent<Bomb>() != null) {
        // bomb hit me
        Direction dir = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
        Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(dir) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
      }
    } else if ((other.CollisionTags & CollisionTags.FreezeKill) != 0) {
      Freeze();
    }
  }

  protected override void OnDeath() {
    base.OnDeath();
    moveCoroutine.Stop();
  }

  protected override System.Collections.IEnumerator NormalDieEffect() {
    Character.ShadowSprite.Visible = false;
    sprite.Play("Death");

    // Pushed back one unit in z before the base effect, then given the dead-enemy depth after it.
    sprite.GameObject.transform.localPosition += new Vector3(0f, 0f, 1f);

    yield return base.NormalDieEffect();

    Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
  }

  protected override System.Collections.IEnumerator FlyDieEffect() {
    // Returns the base enumerator without yielding, so the pause happens when the effect is
    // requested and not when it is first stepped.
    sprite.Paused = true;
    return base.FlyDieEffect();
  }

  protected override System.Collections.IEnumerator MeltDieEffect() {
    sprite.Visible = false;
    return base.MeltDieEffect();
  }

  private bool OnBurned() {
    // Returns true only when a burn melts a frozen turnip; otherwise it returns false and nothing
    // changes.
    if (IsFrozen) {
      Melt();
      return true;
    }
    return false;
  }
}
