/*
 * Keeps a camera's render texture matched to the HUDCamera's. Initialize subscribes to
 * AspectRatioChanged and runs the handler once, so a texture exists from the start. The handler
 * copies the HUD camera's aspect, replaces the target texture with one of the same size, depth and
 * format, and hands it to the post-process overlay.
 */
using Core;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class LightCamera : MonoBehaviour, IUpdatable
{
    [SerializeField]
    private HUDCamera _hudCamera;

    public int UpdateOrder
    {
        get { return Core.Constants.UpdateOrder.WorldCamera; }
    }

    public int StartOrder
    {
        get { return Core.Constants.StartupOrder.WorldCamera; }
    }

    public RenderTexture Texture { get { return GetComponent<Camera>().targetTexture; } }

    private void Awake()
    {
        Core.UpdateManager.Add(this);
    }

    public void Initialize()
    {
        _hudCamera.AspectRatioChanged += AspectRatioChanged;

        // Needs _hudCamera.RenderTexture to exist already, since the handler copies its size.
        AspectRatioChanged(_hudCamera);
    }

    public void Cleanup()
    {

    }

    public void Tick()
    {

    }

    public void LateTick()
    {

    }

    private void AspectRatioChanged(HUDCamera hudCamera)
    {
        GetComponent<Camera>().aspect = _hudCamera.CameraAspectRatio;
        if (GetComponent<Camera>().targetTexture != null)
        {
            GetComponent<Camera>().targetTexture.Release();
            Destroy(GetComponent<Camera>().targetTexture);
        }
        GetComponent<Camera>().targetTexture = new RenderTexture(_hudCamera.RenderTexture.width, _hudCamera.RenderTexture.height,
            _hudCamera.RenderTexture.depth, _hudCamera.RenderTexture.format);
        GetComponent<Camera>().targetTexture.wrapMode = TextureWrapMode.Clamp;
        GetComponent<Camera>().targetTexture.Create();

        Services.PostProcessCamera.Overlay.Texture = GetComponent<Camera>().targetTexture;
        // A start of (0, 1) and an end of (1, 0) flip the texture's v axis when it is drawn on the
        // overlay.
        Services.PostProcessCamera.Overlay.TexCoordStart = new Vector2(0, 1);
        Services.PostProcessCamera.Overlay.TexCoordEnd = new Vector2(1, 0);
    }
}
