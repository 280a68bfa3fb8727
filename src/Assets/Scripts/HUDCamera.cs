/*
 * Owns the fixed-size render texture and fits the overlay camera to the window. ResolutionChanged
 * picks the texture size, recreates the texture, and sets the orthographic size and render plane
 * scale. It then raises AspectRatioChanged so listeners such as LightCamera rebuild their own
 * textures. Update calls it whenever the window's aspect drifts by more than 0.01, and also writes
 * the active profile's play time to a text mesh.
 */
using System;
using UnityEngine;

/// <summary>
/// Camera that renderes the overlay over the rest of the game.
/// It also makes sure that the pixel ratio is the correct one, and
/// provides this information to the light camera.
/// </summary>
[RequireComponent(typeof(Camera))]
public class HUDCamera : MonoBehaviour, Core.IUpdatable
{
    #region Updatable
    public int UpdateOrder
    {
        get { return Core.Constants.UpdateOrder.HUDCamera; }
    }

    public int StartOrder
    {
        get { return Core.Constants.StartupOrder.HUDCamera; }
    }

    public void Initialize()
    {
        ResolutionChanged();
        TimeDisplayer = Services.ProfileManager.GlobalProfile.DisplayTime;
    }

    public void Cleanup()
    {
        if (screenMat != null)
        {
            Destroy(screenMat);
        }
    }

    public void Tick()
    {

    }

    public void LateTick()
    {

    }
    #endregion Updatable

    public RenderTexture RenderTexture
    {
        get;
        private set;
    }


    public float ScreenAspectRatio
    {
        get;
        private set;
    }

    public float CameraAspectRatio
    {
        get;
        private set;
    }

    [SerializeField]
    private Transform _renderPlane;

    [SerializeField]
    private TextMesh _timeDisplayer;

    [SerializeField]
    private Camera _postProcessCamera;

    public event Action<HUDCamera> AspectRatioChanged;

    public Core.AspectRatios AspectRatio
    {
        get;
        private set;
    }

    private Material screenMat;

    /// <summary>
    /// Toggles the text mesh's parent object and its children, not the text mesh alone.
    /// </summary>
    public bool TimeDisplayer 
    { 
        get
        {
            return _timeDisplayer.transform.parent.gameObject.active;
        }
        set
        {
            _timeDisplayer.transform.parent.gameObject.SetActiveRecursively(value);
        }
    }

    private int prevSec;

    private void Awake()
    {
        // The timer starts hidden, and Initialize applies the global profile setting.
        TimeDisplayer = false;
        Core.UpdateManager.Add(this);
    }

    private void Update()
    {
        if (Math.Abs((float)Screen.width / Screen.height - ScreenAspectRatio) > 0.01f)
        {
            ResolutionChanged();
        }

        if (Services.ProfileManager != null)
        {
            int secondsPlayed = (int)Services.ProfileManager.ActiveProfile.SecondsPlayed;

            if (secondsPlayed > prevSec)
            {
                TimeSpan time = TimeSpan.FromSeconds(secondsPlayed);
                // Past one day the display stays at 23:59:59. Otherwise, for example, 3725 seconds
                // reads 01:02:05.
                if (time.Days > 0)
                {
                    _timeDisplayer.text = "23:59:59";
                }
                else
                {
                    _timeDisplayer.text = string.Format("{0}:{1}:{2}", time.Hours.ToString("00"),
                        time.Minutes.ToString("00"), time.Seconds.ToString("00"));
                }
            }
        }
    }

    private void ResolutionChanged()
    {
        int width, height;
        GetResolution(out width, out height);


        // The old texture is released and destroyed before it is replaced, so its memory is not
        // kept.
        if (RenderTexture != null)
        {
            RenderTexture.Release();
            Destroy(RenderTexture);
        }
        RenderTexture = new RenderTexture(width, height, 24);

        CameraAspectRatio = (float)width / height;
        // Update compares the window against ScreenAspectRatio to detect a change.
        ScreenAspectRatio = (float)Screen.width / Screen.height;

        // Keeps the visible width at 16/9 units. A 16:9 window gets size 0.5, so width is 2 × 0.5
        // × 1.78 = 1.78. A 4:3 window gets 0.667, so width is 2 × 0.667 × 1.33 = 1.78.
        GetComponent<Camera>().orthographicSize = (16.0f / 9) / ScreenAspectRatio * 0.5f;
        _postProcessCamera.rect = GetComponent<Camera>().rect;
        _renderPlane.localScale = new Vector3(CameraAspectRatio * 0.1f, 0.1f, 0.1f);
        if (AspectRatioChanged != null)
        {
            AspectRatioChanged(this);
        }
    }

    private void GetResolution(out int width, out int height)
    {
        // Decide which render texture we should use.
        if (Platform.IsOuya)
        {
            height = 576;
        }
        else
        {
            height = 720;
        }

        // The ratio is set to 16:9 here rather than read from the screen.
        float aspectRatio = 16.0f / 9;

        // If 5:4, don't round VERTICALLY
        if (Math.Abs(aspectRatio - 5.0f / 4) < 0.05f)
        {
            width = 904;
        }
        else
        {
            // Width is snapped to a multiple of 8 when within 2 of one. 720 × 16/9 = 1280 stays,
            // 1283 rounds down to 1280 and 1286 rounds up to 1288. Remainders of 3 to 5 log an
            // error and keep the exact width.
            int exactWidth = (int)(height * aspectRatio);
            int remainder = exactWidth % 8;
            if (remainder <= 2)
            {
                width = exactWidth - remainder;
            }
            else if (remainder >= 6)
            {
                width = exactWidth + (8 - remainder);
            }
            else
            {
                Debug.LogError(string.Format("{0} is not close to a number divisible by 8. (height {1}, aspectRatio {2})",
                    exactWidth, height, aspectRatio.ToString(Core.Constants.Culture)), this);
                width = exactWidth;
            }
        }

        // Decide and store which aspect ratio we have
        if (Math.Abs(aspectRatio - (5.0f / 4)) < 0.05f)
        {
            AspectRatio = Core.AspectRatios._5_4;
        }
        else if (Math.Abs(aspectRatio - (4.0f / 3)) < 0.05f)
        {
            AspectRatio = Core.AspectRatios._4_3;
        }
        else if (Math.Abs(aspectRatio - (3.0f / 2)) < 0.05f)
        {
            AspectRatio = Core.AspectRatios._3_2;
        }
        else if (Math.Abs(aspectRatio - (8.0f / 5)) < 0.05f)
        {
            AspectRatio = Core.AspectRatios._16_10;
        }
        else if (Math.Abs(aspectRatio - (16.0f / 9)) < 0.05f)
        {
            AspectRatio = Core.AspectRatios._16_9;
        }
        else
        {
            AspectRatio = Core.AspectRatios._16_10;
        }
    }
}
