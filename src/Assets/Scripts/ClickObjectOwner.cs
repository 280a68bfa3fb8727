/*
 * Routes touch-platform left clicks to ClickableObject children through the input Manager.
 * VerifyInput creates a Manager if none is valid and resolves the camera that turns screen points
 * into rays. Buttons below this object find it with GetForTransform and reuse its layer, priority
 * and camera. Binding in Enable and Disable, and a true result from VerifyInput, happen only when
 * Platform.HasTouch.
 */
using Input;
using UnityEngine;

/// <summary>
/// Adds itself to the Input.Manager's callbacks
/// </summary>
public class ClickObjectOwner : MonoBehaviour
{
    [SerializeField]
    private int _prio;
    [SerializeField]
    private Camera _hudCamera;
    [SerializeField]
    private string _cameraName;
    [SerializeField]
    private Input.Layer _layer = Input.Layer.HUD;

    public int Prio
    {
        get
        {
            return _prio;
        }
    }

    public Input.Layer Layer
    {
        get
        {
            return _layer;
        }
    }

    public Ray GetScreenRay(Vector2 point)
    {
        return _hudCamera.ScreenPointToRay(point);
    }

    public void Enable()
    {
        if (!Platform.HasTouch)
        {
            return;
        }

        Manager.BindMouse(GotMouseEvent, _layer, _prio);
    }

    public void Disable()
    {
        if (!Platform.HasTouch)
        {
            return;
        }

        Manager.UnbindMouse(GotMouseEvent);
    }

    /// <summary>
    /// Starts at the parent and walks up, so an owner on t itself is not found. Returns null when
    /// no ancestor has an owner.
    /// </summary>
    public static ClickObjectOwner GetForTransform(Transform t)
    {
        Transform curr = t.parent;
        while (curr != null)
        {
            ClickObjectOwner owner = curr.GetComponent<ClickObjectOwner>();
            if (owner != null)
            {
                return owner;
            }
            curr = curr.parent;
        }
        return null;
    }

    private void Awake()
    {
        VerifyInput();
    }

    /// <summary>
    /// This function is called from all the depedent scripts to make sure that 
    /// the objects are located
    /// </summary>
    public bool VerifyInput()
    {
        if (Platform.HasTouch)
        {
            if (!Input.Manager.IsValid)
            {
                // Created here when no valid Manager exists, so later BindMouse calls have one to
                // register with.
                gameObject.AddComponent<Input.Manager>();
            }

            // Camera fallback order: the serialized camera, then an object named _cameraName, then
            // any Camera in the scene.
            if (_hudCamera == null)
            {
                if (_cameraName != null)
                {
                    GameObject camera = GameObject.Find(_cameraName);
                    if (camera != null)
                    {
                        _hudCamera = camera.GetComponent<Camera>();
                    }
                }

                if (_hudCamera == null)
                {
                    _hudCamera = FindObjectOfType(typeof(Camera)) as Camera;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks all game object for clickable components that might be clicked at the mouse position of the event.
    /// </summary>
    /// <returns>True if a click was registered for any child game objects</returns>
    private bool GotMouseEvent(MouseMode mode, Vector2 point)
    {
        if (mode == MouseMode.Left)
        {
            // Only active children are searched. The loop stops at the first one whose collider
            // the ray hits, in hierarchy order rather than by distance, so at most one object gets
            // the click.
            ClickableObject[] objs = GetComponentsInChildren<ClickableObject>(false);
            Ray ray = _hudCamera.ScreenPointToRay(point);
            foreach (ClickableObject obj in objs)
            {
                if (obj.TestClick(ray))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void OnDestroy()
    {
        // Skips unbinding when the Manager is no longer valid.
        if (Manager.IsValid)
        {
            Manager.UnbindMouse(GotMouseEvent);
        }
    }
}
