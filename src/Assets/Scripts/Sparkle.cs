using UnityEngine;
using System.Collections;
using Core;
using Utility = Core.Utility;

public class Sparkle : MonoBehaviour, IUpdatable {
    [SerializeField] private AudioSource[] _sparksSounds;

    private const float FlyTime = 0.33f;

    private UnityEngine.ParticleSystem particleEffect;
    private ISparkleObject objectToTrack = null;
    private bool skip = false;
    private Vector3 startPosition = Vector3.zero;
    private Vector3 endPosition = Vector3.zero;

    public const float Cooldown = 0.35f;
    public float Life = 5.0f;

    public int UpdateOrder {
        get { return Constants.UpdateOrder.DynamicObjects; }
    }

    public int StartOrder {
        get { return Constants.StartupOrder.DynamicObjects; }
    }

    //
    // Public properties
    // 
    // -----------------------------------------------------

    // Location movement properties
    public bool HasArrived { get; private set; }

    //------------------------------------------------------

    // Status properties
    public bool HasEnded { get; private set; }

    // Public methods
    // 
    // -----------------------------------------------------
    public void Begin(Vector3 startingPosition, Vector3 endPosition) {
        this.HasEnded = false;
        this.HasArrived = false;
        this.objectToTrack = null;

        this.startPosition = startingPosition;
        this.endPosition = endPosition;

        Transform spot = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", this.transform);
        spot.transform.localPosition = new Vector3(0, 0, -100);

        UpdateManager.Add(this, Core.UpdateLayer.PrePhysics);
    }

    /// <summary>
    /// Like the other overload, but the end point is read from the tracked object's SparklePosition
    /// every frame, so the sparkle follows a moving target.
    /// </summary>
    public void Begin(Vector3 startingPosition, ISparkleObject objectToTrack) {
        this.HasEnded = false;
        this.HasArrived = false;
        this.objectToTrack = objectToTrack;

        this.startPosition = startingPosition;
        this.endPosition = Vector3.zero;

        Transform spot = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", this.transform);
        spot.transform.localPosition = new Vector3(0, 0, -100);

        UpdateManager.Add(this, Core.UpdateLayer.PrePhysics);
    }

    public void Initialize() {
        Transform particle = Services.ParticleSystemManager.CreateParticleSystem("SparkTrigger", this.transform);
        this.particleEffect = particle.GetComponent<UnityEngine.ParticleSystem>();
        this.particleEffect.transform.localPosition = Vector3.zero;

        Services.CoroutineManager.StartCoroutine(Move(), null);
    }

    public void Cleanup() {
        this.particleEffect.Stop();
        // Destruction is delayed by the particle lifetime, so particles already emitted can
        // finish. HasEnded is set only here.
        Destroy(this.gameObject, this.particleEffect.startLifetime);
        this.HasEnded = true;
    }

    private IEnumerator Move() {
        Character characterToTrack = null;

        if (this.objectToTrack != null)
            characterToTrack = this.objectToTrack.GameObject.GetComponent<Character>();

        Position2D.SetDepth(this.transform, Core.Constants.DepthOrder.Overlay);

        Services.AudioManager.PlayOneShot(this._sparksSounds, this.transform.position, AudioManager.AudioLayer.World, 0.0f, "sparkles", 0.2f);
        this.particleEffect.Play();

        float counter = 0.0f;
        // The flight lasts FlyTime seconds. counter can pass FlyTime on the last frame, so the
        // ratio given to SmoothStep may go slightly above 1.
        while (counter < FlyTime) {
            // The flight ends early if the tracked character dies or Remove was called.
            if (characterToTrack != null) {
                if (characterToTrack.IsAlive == false)
                    break;
            }
            if (skip)
                break;

            counter += Constants.Elapsed;

            if (this.objectToTrack != null)
                this.transform.position = Utility.Misc.SmoothStep(this.startPosition, this.objectToTrack.SparklePosition, counter / FlyTime);
            else
                this.transform.position = Utility.Misc.SmoothStep(this.startPosition, this.endPosition, counter / FlyTime);

            Position2D.SetDepth(this.transform, Core.Constants.DepthOrder.Overlay);

            yield return null;
        }

        // This is set even when the flight was cut short by death or Remove.
        this.HasArrived = true;

        this.particleEffect.Stop(false);

        Position2D.SetDepth(this.transform, Core.Constants.DepthOrder.Overlay);

        // Afterwards the sparkle lingers for Life seconds, stuck to the target if there is one. A
        // Life of zero or less skips this phase.
        if (this.Life > 0) {
            counter = 0.0f;
            float life = this.Life;
            while (counter < life) {
                if (characterToTrack != null) {
                    if (characterToTrack.IsAlive == false)
                        break;
                }
                if (skip)
                    break;

                counter += Constants.Elapsed;

                if (this.objectToTrack != null)
                    this.transform.position = this.objectToTrack.SparklePosition;

                Position2D.SetDepth(this.transform, Core.Constants.DepthOrder.Overlay);

                yield return null;
            }
        }

        // Only the update registration ends here. The particle objects are stopped and destroyed
        // in Cleanup.
        UpdateManager.Remove(this, Core.UpdateLayer.PrePhysics);
    }

    /// <summary>
    /// This only sets a flag; the Move coroutine notices it on its next frame.
    /// </summary>
    public void Remove() {
        this.skip = true;
    }

    public void Tick() {
        return;
    }

    public void LateTick() {
        return;
    }
}
