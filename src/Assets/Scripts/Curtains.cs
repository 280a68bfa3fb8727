/*
 * Scales two side panels along x to cover or uncover a camera's view. An x-scale of zero is open
 * and targetWidth is closed, and SetCurtainStage blends between the two with smoothstep.
 * SetPosition places the panels at the camera's edges and computes targetWidth.
 */
using UnityEngine;

public class Curtains : MonoBehaviour {
    [SerializeField]
    private Transform _left;
    [SerializeField]
    private Transform _right;

    public Transform Left {
        get { return _left; }
    }

    public Transform Right {
        get { return _right; }
    }

    private float targetWidth = 0f;

    void Awake() {
        // This runs while targetWidth is still 0 (until SetPosition sets it), so the panels close
        // to zero width, which looks the same as open.
        ForceClose();
    }

    /// <summary>
    /// Stage 0 is open and 1 is closed. Mathf.SmoothStep clamps the stage, so stage 0.5 gives half
    /// of targetWidth. The z scale is always written as 0.
    /// </summary>
    public void SetCurtainStage(float stage) {
        Vector3 newScale = new Vector3(
            Mathf.SmoothStep(
                0,
                targetWidth,
                stage
            ),
            Left.localScale.y,
            0);
        Left.localScale = newScale;
        Right.localScale = newScale;
    }

    public void ForceClose() {
        Vector3 newScale = new Vector3(
            targetWidth,
            Left.localScale.y,
            0);
        Left.localScale = newScale;
        Right.localScale = newScale;
    }

    public void ForceOpen() {
        Vector3 newScale = new Vector3(
            0,
            Left.localScale.y,
            0);
        Left.localScale = newScale;
        Right.localScale = newScale;
    }

    public void SetPosition(Camera parentCamera) {
        float zPosition = parentCamera.nearClipPlane +
            Core.Constants.Camera.FloorCurtainsCameraOffset + 1;

        Vector3 left = parentCamera.ViewportToWorldPoint(
            new Vector3(0f, .5f, zPosition));
        left.x = -6.666667f;
        Left.position = left;

        Vector3 right = parentCamera.ViewportToWorldPoint(
            new Vector3(1f, .5f, zPosition)
            );
        right.x = 6.659963f;
        Right.position = right;

        // Width of the view at the 16:9 ratio, taken from twice the orthographic size. A size of 7
        // gives 24.888889, and the 1.001 factor enlarges that slightly to 24.913778.
        targetWidth = parentCamera.orthographicSize * 2 * 1.7777778f;

        targetWidth *= 1.001f;
    }
}
