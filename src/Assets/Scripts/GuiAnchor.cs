/*
 * Keeps an object pinned to a viewport point of a camera, in the editor too. Setup converts the
 * anchor to a world point at the object's current z and records screen size, anchor and
 * orthographic size. Update reruns Setup whenever any of them changes. Without a camera nothing
 * happens.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiAnchor : MonoBehaviour
{
    public enum Anchor
    {
        Top,
        Bottom,
        Left,
        Right
    }

    [SerializeField]
    private Anchor _anchor;

    [SerializeField]
    private Camera _cam;

    [SerializeField]
    private bool _findDefaultCam = false;

    private int oldX;
    private int oldY;
    private float oldSize;
    private Anchor oldAnchor;

    private void Start()
    {
        if (_cam == null)
        {
            // With _findDefaultCam set, any camera in the scene is taken.
            if (_findDefaultCam)
            {
                _cam = FindObjectOfType(typeof(Camera)) as Camera;
            }
        }

        Setup();
    }

    private static void SetupAnchor(Transform trans, Anchor anchor, Camera cam)
    {
        // The object's z is passed as the viewport depth and restored afterwards, so only x and y
        // change.
        float dist = trans.position.z;

        Vector3 target = new Vector3(0, 1, dist);
        // Viewport coordinates run from 0 to 1. Top gives (0, 1), the top-left corner, and Right
        // gives (1, 0), the bottom-right corner.
        if (anchor == Anchor.Top)
        {
            target = new Vector3(0, 1, dist);
        }
        else
            if (anchor == Anchor.Bottom)
            {
                target = new Vector3(0, 0, dist);
            }
            else
                if (anchor == Anchor.Left)
                {
                    target = new Vector3(0, 0, dist);
                }
                else
                    if (anchor == Anchor.Right)
                    {
                        target = new Vector3(1, 0, dist);
                    }

        target = cam.ViewportToWorldPoint(target);
        target.z = dist;
        trans.position = target;
    }

    private void Setup()
    {
        if (_cam != null)
        {
            oldX = Screen.width;
            oldY = Screen.height;
            oldAnchor = _anchor;
            oldSize = _cam.orthographicSize;
            SetupAnchor(transform, _anchor, _cam);
        }
    }

    private void Update()
    {
        if (_cam != null)
        {
            if ((oldX != Screen.width || oldY != Screen.height || oldAnchor != _anchor || _cam.orthographicSize != oldSize))
            {
                Setup();
            }
        }
    }
}
