/*
 * A floor marker that starts flat, inflates into a pushable block once the player is no longer on
 * it, and is consumed when something teleports to it. Each frame, Tick empties the enemy list and
 * CollisionCallback records the player and overlapping enemies. LateTick then inflates the target
 * if the player was not seen, and the inflation launches the recorded enemies. Once inflated, the
 * Pushable component handles movement, freezing and melting, and its callbacks move this object
 * and play sounds. Resolve, reached through Teleport, runs an explode-and-fade coroutine before
 * Remove drops the object from the update manager and the active room.
 */
using Core.Collision;
using System.Collections;
using UnityEngine;
using World.Interfaces;
using Core;
using System.Collections.Generic;
using Core.Animation;
using Coroutines;

[RequireComponent(typeof(Position2D))]
public class TeleportTarget : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    /// <summary>
    /// Resolve accepts only Flat and Inflated; Resolved is set when the fade coroutine finishes.
    /// </summary>
    enum State { Flat, Inflated, Resolving, Resolved, Despawned, Removed }

    #region IUpdate
    public void Tick()
    {
        // Clearing here means the list holds only enemies reported by CollisionCallback since this
        // Tick, which are the ones Inflate launches in LateTick.
        collidingEnemies.Clear();
    }
    public void LateTick()
    {
        // The player flag is reset after every check, so a flat target inflates on the first
        // LateTick in which no player collision was reported.
        if (!collidedWithPlayer && state == State.Flat)
        {
            Inflate();
        }
        collidedWithPlayer = false;
        // OnBeamed sets isBeaming on each frame a beam touches the collider. A frame without a
        // beam stops the looping beam sound and destroys its source, and the next beam creates a
        // new one.
        if (beamSource != null && !isBeaming)
        {
            beamSource.Stop();
            GameObject.Destroy(beamSource.gameObject);
            beamSource = null;
        }
        isBeaming = false;
    }
    public int UpdateOrder { get { return Constants.UpdateOrder.TeleportTarget; } }
    public int StartOrder { get { return Constants.StartupOrder.TeleportTarget; } }
    #endregion
    public Position2D Position2D { get; private set; }
    public Vector2 Position { get { return Position2D.Position; } set { Position2D.Position = value; } }
    /// <summary>
    /// Teleporting here is allowed only once the target has inflated and its block is not mid-move.
    /// </summary>
    public bool CanTeleport { get { return state == State.Inflated && !_pushable.IsMoving; } }
    public RectCollider Collider { get { return _collider; } }
    public bool IsFrozen { get { return _pushable.IsFrozen; } }

    private void Awake()
    {
        Position2D = GetComponent<Position2D>();
        UpdateManager.Add(this);
        isActive = true;
        Services.World.ActiveRoom.AddObject(this);
    }
    /// <summary>
    /// Tears down what survives Despawn: the resolve coroutine, the block, the ice loop sound, and
    /// the update and room registrations. isActive keeps UpdateManager.Remove from running twice.
    /// </summary>
    private void Remove()
    {
        resolvingCoroutine.Stop();
        resolvingCoroutine = null;
        _pushable.ForceStop();
        _pushable.Deactivate();
        if (icePushLoopSound != null)
        {
            icePushLoopSound.Stop();
            GameObject.Destroy(icePushLoopSound.gameObject);
        }
        if (isActive)
        {
            UpdateManager.Remove(this);
            isActive = false;
        }
        Services.World.ActiveRoom.RemoveObject(this);
    }
    public void Initialize()
    {
        // Spawn uses both animations, so they are created before it runs.
        spriteAnimation = Services.AnimationManager.CreateAnimation("TeleportTarget", transform);
        flatGlowAnimation = Services.AnimationManager.CreateAnimation("TeleportTargetFlatGlow", transform);
        iceEffect = new ParticleSystem("TeleportTargetFrozen", transform);
        Spawn();

        Collider.BeamedCallback += OnBeamed;
    }

    void OnBeamed(Vector2 vector)
    {
        // The first beam hit creates a looping source; later hits only restart it if it has
        // stopped playing.
        if (beamSource == null)
        {
            beamSource = Services.AudioManager.Play(_beamedSound, transform.position, AudioManager.AudioLayer.World);
            beamSource.loop = true;
        }
        if (!beamSource.isPlaying)
        {
            beamSource.Play();
        }
        isBeaming = true;
    }

    public void Cleanup()
    {
        // Unsubscribes the beam handler, runs Despawn to release the collider and block handlers,
        // then destroys the whole object.
        Collider.BeamedCallback -= OnBeamed;
        Despawn();
        GameObject.Destroy(this.gameObject);
    }
    public void Spawn()
    {
        state = State.Flat;
        // Starting this as true keeps the target flat on the first LateTick after spawning.
        collidedWithPlayer = true;
        flatGlowAnimation.Play("Idle");
        iceEffect.Emit = false;
        Position2D.Depth = Constants.DepthOrder.TeleportTargetFlat;
        Position2D.SetDepth(flatGlowAnimation.GameObject.transform, Constants.DepthOrder.TeleportTargetFlatGlow);
        flatGlowAnimation.Transform.localPosition += new Vector3(0.0f, 0.0f, -0.1f);

        Collider.Register();
        Collider.CollisionCallback += CollisionCallback;
        Collider.CollisionTags = CollisionTags.TeleportTarget;

        _pushable.MovedCallback += OnMoved;
        _pushable.MeltedCallback += OnMelted;
        _pushable.PushedCallback += OnPushed;
        _pushable.StoppedCallback += OnStopped;

        spriteAnimation.Play("Flat");
        spriteAnimation.ReachedEnd += AnimationReachedEnd;
    }
    public void Despawn()
    {
        // Only an inflated target has an active block. Resolve sets the state to Resolving before
        // calling Despawn, so it deactivates the block itself first.
        if (state == State.Inflated)
            _pushable.Deactivate();
        // When called from Resolve this overwrites Resolving, and the state stays Despawned until
        // the Resolving coroutine sets Resolved.
        state = State.Despawned;
        Collider.Unregister();
        Collider.CollisionCallback -= CollisionCallback;
        Collider.CollisionTags = 0;

        _pushable.MovedCallback -= OnMoved;
        _pushable.MeltedCallback -= OnMelted;
        _pushable.PushedCallback -= OnPushed;
        _pushable.StoppedCallback -= OnStopped;

        spriteAnimation.ReachedEnd -= AnimationReachedEnd;
        if (icePushLoopSound != null)
        {
            icePushLoopSound.Stop();
            GameObject.Destroy(icePushLoopSound.gameObject);
        }
    }
    /// <summary>
    /// When an animation ends while inflated, such as Inflate, the Inflated animation takes over;
    /// other states ignore the event.
    /// </summary>
    private void AnimationReachedEnd(IAnimatedObject obj)
    {
        if (state == State.Inflated)
        {
            spriteAnimation.Play("Inflated");
        }
    }

    /// <summary>
    /// The IsFrozen guard means repeated snow hits play the freeze sound and start the ice effect
    /// only once. Thaw reverses each step under the opposite guard.
    /// </summary>
    private void Freeze()
    {
        if (!IsFrozen)
        {
            Services.AudioManager.PlayOneShot(_freezeSound, transform.position, AudioManager.AudioLayer.World);
            spriteAnimation.Play("Frozen");
            iceEffect.Emit = true;
            glowEffect.Emit = false;
            _pushable.Freeze();
        }
    }
    private void Thaw()
    {
        if (IsFrozen)
        {
            spriteAnimation.Play("Inflated");
            iceEffect.Emit = false;
            glowEffect.Emit = true;
            _pushable.Thaw();
        }
    }

    /// <summary>
    /// A frozen block slides with a looping sound that OnStopped ends. An unfrozen push plays a
    /// single shot, placed at a (0.5, -0.5) shift plus the push direction's vector with its y
    /// negated.
    /// </summary>
    private void OnPushed(Direction direction)
    {
        if (IsFrozen)
        {
            icePushLoopSound = Services.AudioManager.Play(_icePushSound, transform.position, AudioManager.AudioLayer.World);
            icePushLoopSound.loop = true;
        }
        else
        {
            Vector3 offset = Core.Utility.Position.GetVectorFromDirection(direction);
            offset.y = -offset.y;
            Services.AudioManager.PlayOneShot(_pushSound, transform.position + new Vector3(0.5f, -0.5f) + offset, AudioManager.AudioLayer.World);
        }
    }
    private void OnMoved(Vector2 movement)
    {
        // Applies each block movement step to this object's position, so the target follows the
        // Pushable frame by frame.
        Position += movement;
    }
    private void OnStopped(Direction direction)
    {
        // OnMelted sets this when the block was still moving, so deactivation waits until the move
        // ends.
        if (deactivateOnNextStop)
        {
            _pushable.Deactivate();
        }
        if (IsFrozen)
        {
            //Pushed before it froze, it has no loop sound.
            if (icePushLoopSound != null)
            {
                icePushLoopSound.Stop();
                GameObject.Destroy(icePushLoopSound.gameObject);
                icePushLoopSound = null;
            }
            Services.AudioManager.PlayOneShot(_iceBlockStopSounds, transform.position, AudioManager.AudioLayer.World);
        }
    }
    /// <summary>
    /// Melting ends the target without a teleport. It stops being the player's active target, plays
    /// the melt effect, sound and animation, then stops the block. The block is deactivated now, or
    /// on its next stop if it is still moving.
    /// </summary>
    void OnMelted()
    {
        Thaw();
        Despawn();
        Services.Player.SetActiveTeleportTarget(null);
        Transform meltEffect = Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", transform);
        Position2D.Set2DPosition(meltEffect, Position2D.Position + Constants.PushBlock.MeltOffset,Position2D.Position.y);
        Services.AudioManager.PlayOneShot(_iceBreakSound, transform.position, AudioManager.AudioLayer.World);
        spriteAnimation.Play("Melt");
        spriteAnimation.Transform.localScale = new Vector3(0.76f, 0.88f, 1.0f);
        Position2D.SetDepth(spriteAnimation.GameObject.transform, Constants.DepthOrder.BelowShadow);
        glowEffect.Emit = false;
        iceEffect.Emit = false;
        _pushable.ForceStop();
        if(_pushable.IsMoving)
        {
            deactivateOnNextStop = true;
        }
        else
        {
            _pushable.Deactivate();
        }
    }

    private void CollisionCallback(RectCollider self, RectCollider other)
    {
        // Flat targets track what stands on them; inflated targets react only to snow, which
        // freezes them once.
        switch (state)
        {
            case State.Flat:
                if ((other.CollisionTags & CollisionTags.Player) != 0)
                {
                    collidedWithPlayer = true;
                }
                else if ((other.CollisionTags & (CollisionTags.Enemy|CollisionTags.BlockReserver|CollisionTags.PetSpawned)) != 0)
                {
                    // Only colliders whose Tag object carries an Enemy component are recorded,
                    // each at most once per frame.
                    if (other.Tag != null)
                    {
                        Enemy enemy = ((Component)other.Tag).GetComponent<Enemy>();
                        if (enemy != null && !collidingEnemies.Contains(enemy))
                        {
                            collidingEnemies.Add(enemy);
                        }
                    }
                }
                break;
            case State.Inflated:
                if (!IsFrozen && (other.CollisionTags & CollisionTags.Snow) != 0)
                {
                    Freeze();
                }
                break;
        }
    }
    /// <summary>
    /// Turns the flat target into a block. Depth becomes automatic, the Pushable is activated on
    /// the current tile with the teleport block settings, and the collider is retagged. Every enemy
    /// recorded this frame is launched, with a single sound for the group.
    /// </summary>
    private void Inflate()
    {
        Services.AudioManager.PlayOneShot(_inflateSound, transform.position, AudioManager.AudioLayer.World);
        state = State.Inflated;
        Position2D.AutoDepth = true;
        Position2D.Depth = Position2D.GetDepth(Position);
        spriteAnimation.Play("Inflate");
        flatGlowAnimation.Visible = false;
        _pushable.Activate(Core.Utility.Position.ToTilePosition(Position), Core.Constants.TeleportBlock);
        Collider.CollisionTags = CollisionTags.TeleportInflated;
        glowEffect = new ParticleSystem("TeleportTargetGlow", transform, true);
        foreach (Enemy enemy in collidingEnemies)
        {
            enemy.Launch();
        }
        if (collidingEnemies.Count > 0)
        {
            Services.AudioManager.PlayOneShot(_launchEnemiesSounds, transform.position, AudioManager.AudioLayer.World);
        }
        collidingEnemies.Clear();
    }
    /// <summary>
    /// Anything other than a Flat or Inflated target throws. Resolve plays the disappear sound,
    /// shuts down the glow or the block, clears the player's active target and runs Despawn before
    /// starting the Resolving coroutine.
    /// </summary>
    public void Resolve()
    {
        Services.AudioManager.PlayOneShot(_disappearSound, transform.position, AudioManager.AudioLayer.World);
        switch (state)
        {
            case State.Flat:
                flatGlowAnimation.Visible = false;
                break;
            // Despawn will see Resolving rather than Inflated, so the block must be stopped and
            // deactivated here.
            case State.Inflated:
                _pushable.ForceStop();
                _pushable.Deactivate();
                glowEffect.Emit = false;
                break;
            default:
                throw new System.Exception("Should not be able to resolve when in a state other than Flat or Inflated.");
        }
        iceEffect.Emit = false;
            
        state = State.Resolving;
        Services.Player.SetActiveTeleportTarget(null);
        Despawn();
        resolvingCoroutine = Services.CoroutineManager.StartCoroutine(Resolving());
    }
    /// <summary>
    /// Plays Explode to its end, then fades alpha by half of Elapsed each frame, so an alpha of 1
    /// lasts two Elapsed-seconds' worth of frames. Remove runs after the fade, and only then is the
    /// state Resolved.
    /// </summary>
    IEnumerator Resolving()
    {
        ParticleSystem teleportEmitter = new ParticleSystem("TeleportTargetTeleport", transform, true);
        spriteAnimation.Play("Explode");
        spriteAnimation.GameObject.transform.localPosition = new Vector3(0.46f, -0.20f, 0.0f);
        Position2D.SetDepth(spriteAnimation.GameObject.transform, Core.Constants.DepthOrder.DeadEnemies);
        while (!spriteAnimation.IsDone)
        {
            yield return null;
        }
        while (spriteAnimation.Alpha > 0.0f)
        {
            spriteAnimation.Alpha -= Constants.Elapsed * 0.5f;
            yield return null;
        }
        Remove();
        state = State.Resolved;
        yield break;
    }

    public void Teleport(RectCollider collidingObject)
    {
        // An object whose Tag is not ITeleportable is not moved, but the target is still resolved,
        // so Teleport inherits Resolve's Flat or Inflated requirement.
        ITeleportable teleportee = collidingObject.Tag as ITeleportable;
        if (teleportee != null)
        {
            teleportee.Teleport(Core.Utility.Position.ToTilePosition(Position));
        }
        Resolve();
    }

    #region IRoomObjectTransitions
    public void EnterTransitionBegin() { }
    public void EnterTransitionTick(float f)
    {

    }
    public void EnterTransitionEnd() { }
    public void PreExitBegin() { }
    public void PreExitTick(float f)
    {
    }
    public void PreExitEnd() { }
    public void ExitTransitionBegin()
    {
    }
    public void ExitTransitionTick(float f)
    {
    }
    /// <summary>
    /// The end of an exit transition tears the target down through Remove.
    /// </summary>
    public void ExitTransitionEnd()
    {
        Remove();
    }
    #endregion

    /// <summary>
    /// Holds Flat, the first enum value, until Spawn sets it.
    /// </summary>
    State state;

    [SerializeField]
    RectCollider _collider;
    [SerializeField]
    Pushable _pushable;

    [SerializeField]
    AudioSource[] _disappearSound;
    [SerializeField]
    AudioSource[] _inflateSound;
    [SerializeField]
    AudioSource[] _iceBreakSound;
    [SerializeField]
    AudioSource[] _launchEnemiesSounds;
    [SerializeField]
    AudioSource[] _freezeSound;
    [SerializeField]
    AudioSource[] _iceBlockStopSounds;
    [SerializeField]
    AudioSource[] _icePushSound;
    [SerializeField]
    AudioSource[] _pushSound;
    [SerializeField]
    AudioSource[] _beamedSound;

    /// <summary>
    /// Looping sound while a frozen block slides; created in OnPushed and stopped in OnStopped,
    /// Despawn or Remove.
    /// </summary>
    private AudioSource icePushLoopSound;
    private ICoroutineID resolvingCoroutine;
    /// <summary>
    /// True from Awake until Remove unregisters the object from UpdateManager.
    /// </summary>
    private bool isActive;
    private bool deactivateOnNextStop = false;
    /// <summary>
    /// Set by OnBeamed, then checked and cleared on every LateTick.
    /// </summary>
    private bool isBeaming;
    private AudioSource beamSource;

    private List<Enemy> collidingEnemies = new List<Enemy>();
    ParticleSystem glowEffect;
    ParticleSystem iceEffect;
    SpriteAnimation spriteAnimation;
    SpriteAnimation flatGlowAnimation;

    /// <summary>
    /// Set by player collisions and by Spawn, then read and reset in LateTick.
    /// </summary>
    private bool collidedWithPlayer;
}
