/*
 * Lobbed fireball that arcs from where it spawns to the spot under the player's feet and explodes
 * there. It is not a Projectile. Start registers it with UpdateManager, and Initialize fixes the
 * target, starts the Move coroutine and builds the shadow and the particle trail. Move advances
 * the ground position and height each frame, and LateTick writes them to the transform and the
 * raised sprite plane. Exploding enables the explosion collider for one frame and then unregisters
 * from updates; Cleanup tears everything down, and ExitTransitionBegin detaches a live ball when
 * the room is left.
 */
using Core;
using Core.Utility;
using System.Collections;
using UnityEngine;
using World;
using World.Interfaces;

// Used for Em of Fire's attack
class MagmaBall : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    // Plane the MagmaBall sprite is attached to
    [SerializeField]
    private GameObject _plane;

    [SerializeField]
    private Core.Collision.RectCollider _explosionCollider;

    [SerializeField]
    private AudioSource[] _explosionSounds;

    [SerializeField]
    private AudioSource[] _flyingSounds;

    /// <summary>
    /// Height of the sprite plane above the ground point, set by Move and applied in LateTick.
    /// </summary>
    private float height;
    /// <summary>
    /// LateTick writes this to the transform with y negated.
    /// </summary>
    private Vector2 currentPosition;
    private Vector2 startPosition;
    private Vector2 endPosition;
    private Coroutines.ICoroutineID moveCoroutine;
    private Coroutines.ICoroutineID explodeCoroutine;
    private SpriteAnimation shadowSprite;
    private ParticleSystem particles;
    private bool isAlive;

    #region IRoomObjectTransisitons required fields. 
    public int UpdateOrder { get { return Constants.UpdateOrder.Projectile; } }
    public int StartOrder { get { return Constants.StartupOrder.Projectile; } }
    public bool SpawnedByBoss { get; set; }
    #endregion

    #region IRoomObjectTransisitons required methods
    public void Start()
    {
        UpdateManager.Add(this);
        isAlive = true;
    }

    public void Initialize()
    {
        currentPosition = startPosition = transform.position;
        // Target is the player's position plus the feet offset and the shadow offset, each with y
        // negated.
        endPosition = Services.Player.transform.position +
                      new Vector3(Services.Player.Character.FeetOffset.x, -Services.Player.Character.FeetOffset.y) +
                      new Vector3(Constants.MagmaBall.ShadowOffset.x, -Constants.MagmaBall.ShadowOffset.y);
        height = 0f;

        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

        _explosionCollider.Tag = this;

        // Shadow sprite
        shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
        shadowSprite.Play("Character");
        shadowSprite.Visible = true;
        shadowSprite.GameObject.transform.localPosition = Constants.MagmaBall.ShadowOffset;
        shadowSprite.GameObject.transform.localScale = Constants.MagmaBall.ShadowScale;
        shadowSprite.Alpha = Constants.MagmaBall.ShadowAlpha;
        Position2D.SetDepth(shadowSprite.GameObject.transform, Constants.DepthOrder.MagmaShadow);

        particles = new ParticleSystem("MagmaBall", _plane.transform, true);
        particles.Transform.localPosition = Vector3.zero;

        Services.World.ActiveRoom.AddObject(this);
    }

    public void Cleanup()
    {
        isAlive = false;
        Services.World.ActiveRoom.RemoveObject(this);

        Coroutines.Extensions.Stop(moveCoroutine);
        Coroutines.Extensions.Stop(explodeCoroutine);
        explodeCoroutine = null;
        moveCoroutine = null;

        particles.Emit = false;
        _plane.active = false;
        shadowSprite.Visible = false;
        shadowSprite.PackedSprite.Delete();

        // The object outlives cleanup by the particles' maximum energy so the trail can fade.
        Destroy(gameObject, particles.MaxEnergy);
    }

    public void Tick()
    {
    }
    #endregion

    #region IRoomObjectTransisitons optional method
    public void EnterTransitionBegin()
    {
    }

    public void EnterTransitionTick(float f)
    {
    }

    public void EnterTransitionEnd()
    {
    }

    public void PreExitBegin()
    {
    }

    public void PreExitTick(float f)
    {
    }

    public void PreExitEnd()
    {
    }

    public void ExitTransitionBegin()
    {
        // Only a ball that has not been cleaned up is detached here.
        if (isAlive)
        {
            UpdateManager.Remove(this);
            Services.World.ActiveRoom.RemoveObject(this);
        }
    }

    public void ExitTransitionTick(float f)
    {
    }

    public void ExitTransitionEnd()
    {
    }
    #endregion

    private IEnumerator Move()
    {
        float counter = 0f;
        AudioSource loopSound = Services.AudioManager.Play(_flyingSounds, transform.position, AudioManager.AudioLayer.World);
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        // Each frame adds Elapsed, so fraction reaches 1 once Time has passed; the last step may
        // overshoot slightly, and the assignment after the loop snaps the ball exactly onto
        // endPosition.
        while (counter < Constants.MagmaBall.Time)
        {
            // Advance by counter
            counter += Constants.Elapsed;

            // Fraction completed
            float fraction = counter / Constants.MagmaBall.Time;

            // Lerp across distance between two points
            currentPosition = Misc.LinearStep(startPosition, endPosition, fraction);

            // Set current height bassed on what time to boss the projectile was spawned by
            if (SpawnedByBoss)
                height = Misc.QuadraticBezierCurve(Constants.MagmaBall.MinHeight + 3, Constants.MagmaBall.Height + 3, Constants.MagmaBall.MinHeight, fraction);
            else
                height = Misc.QuadraticBezierCurve(Constants.MagmaBall.MinHeight, Constants.MagmaBall.Height, Constants.MagmaBall.MinHeight, fraction);
            
            // Bezier curve for shadow scale
            shadowSprite.GameObject.transform.localScale = Misc.QuadraticBezierCurve(Constants.MagmaBall.ShadowScale, Constants.MagmaBall.SmallShadowScale, Constants.MagmaBall.ShadowScale, fraction);
            
            // Move the audio position with the projectile
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);

            // One step per frame; the empty Tick leaves all movement to this coroutine.
            yield return null;
        }
        
        currentPosition = endPosition;

        // End loop sound
        loopSound.Pause();

        Explode();
    }

    public void LateTick()
    {
        Position2D.Set2DPositionAutoDepth(transform, new Vector2(currentPosition.x, -currentPosition.y));
        Position2D.SetDepth(shadowSprite.Transform, Constants.DepthOrder.MagmaShadow);

        // Set height
        Vector3 planePosition = _plane.transform.localPosition;
        // Only the plane's local y changes, so the sprite rises while the shadow stays at the
        // ground point.
        planePosition.y = height;
        _plane.transform.localPosition = planePosition;
    }

    public void Explode()
    {
        explodeCoroutine = Services.CoroutineManager.StartCoroutine(Exploding());
    }

    private IEnumerator Exploding()
    {
        var explosionTransform = Services.ParticleSystemManager.CreateParticleSystem("Explosion", gameObject.transform);
        Position2D.Set2DPositionAutoDepth(explosionTransform, new Vector2(endPosition.x, -endPosition.y));
        Services.AudioManager.PlayOneShot(_explosionSounds, transform.position, AudioManager.AudioLayer.World);
        // The collider is registered for a single frame, so only what overlaps it on that frame is
        // hit.
        _explosionCollider.Register();

        yield return null;

        _explosionCollider.Unregister();

        // Updates stop here; the room entry, sprites and object stay until Cleanup runs.
        UpdateManager.Remove(this);
    }
}
