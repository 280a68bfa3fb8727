/*
 * Flies a spinning coin from a world position to the HUD coin counter. Initialize stores the
 * flight time and random offsets. Each unpaused frame, Update moves the coin along a quadratic
 * Bezier from source to HUD, eased by Misc.SmoothStep. When the time runs out it calls
 * HUD.CoinJump and destroys itself.
 */
using Core;
using Core.Utility;
using UnityEngine;

/// <summary>
/// Coin behavior.
/// </summary>
internal class Coin : MonoBehaviour
{
    public const int CoinWorth = 5;

    private static readonly Vector3 baseScale = Vector3.one*0.5f;

    private SpriteAnimation spriteAnimation;

    private Vector2 _sourcePosition;
    public Vector2 SourcePosition
    {
        get
        {
            return _sourcePosition;
        }
        set
        {
            // Offsets the stored point by (0.5, -0.4) plus random jitter of radius up to 0.2.
            _sourcePosition = value + new Vector2(0.5f, -0.4f) + UnityEngine.Random.insideUnitCircle*0.2f;
        }
    }

    public bool DownCurve
    {
        get;
        set;
    }

    private Vector2 randomCurve = Vector2.zero;
    private Vector2 randomHUD = Vector2.zero;

    private bool isInitialized;

    private bool destroying;

    private float counter;
    private float time;

    public void Initialize(Vector2 sourcePosition, float time)
    {
        randomCurve = UnityEngine.Random.insideUnitCircle*0.5f;
        randomHUD = UnityEngine.Random.insideUnitCircle*0.25f;

        spriteAnimation = Services.AnimationManager.CreateAnimation("Coin", transform);
        spriteAnimation.Play("Spin");

        SourcePosition = sourcePosition;
        this.time = time;
        counter = 0;
        isInitialized = true;
    }

    private void Update()
    {
        // Nothing moves before Initialize, and pausing the World layer also stops the counter.
        if (!isInitialized || destroying || UpdateManager.GetPause(UpdateLayer.World))
            return;

        var coinPos = Services.HUD.CoinPosition + randomHUD;
        // With DownCurve set, the control point takes the target's x and the source's y, so the
        // path leaves sideways and bends toward the target. Otherwise it leaves vertically.
        var middleCtrl = DownCurve ?
            new Vector2(coinPos.x, SourcePosition.y) :
            new Vector2(SourcePosition.x, coinPos.y);
        middleCtrl += randomCurve;

        counter += Time.deltaTime;

        var fraction = Misc.SmoothStep(counter / time);
        Vector3 position = Misc.QuadraticBezierCurve(SourcePosition, middleCtrl, coinPos, fraction);

        var depthDif = Services.HUD.CoinDepth - SourcePosition.y;

        position.z = SourcePosition.y - depthDif * fraction;

        transform.position = position;

        // Scale goes from 0.5 at fraction 0 to 1.0 at fraction 1.
        transform.localScale = baseScale + Vector3.one * (fraction * 0.5f);

        if (counter > time)
        {
            Services.HUD.CoinJump();
            UnityEngine.Object.Destroy(gameObject);
            destroying = true;
        }
    }
}
