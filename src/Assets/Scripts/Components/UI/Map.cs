/*
 * Draws an in-game map overlay as a textured quad for the current zone and floor, a 7x7 grid of
 * tinted cover quads over unexplored rooms, and sprite markers for chests, gold, hidden-area
 * chests, stairs, doors, the player and a recommended destination. Initialize builds these
 * objects, binds input, rebuilds the markers, hides everything, loads the texture and starts a
 * coroutine that pulses the player marker. Show rebuilds the markers from the active profile,
 * centres the zoom camera on the player, pauses the game and enables the renderers; Hide reverses
 * this. While visible, Tick creates marker sprites lazily and repositions them each frame. World
 * transition callbacks close the map and set IsLocked for the length of the transition.
 */
using System.Collections.Generic;
using Coroutines;
using UnityEngine;

public class Map : MonoBehaviour, Core.IUpdatable, World.Interfaces.IWorldObject
{
    /// <summary>
    /// One map marker. It holds a type and a world position and creates its sprite lazily on the
    /// first Tick after construction. It decides once, at creation, whether a chest-like marker
    /// shows the opened animation.
    /// </summary>
    private class Marker
    {
        /// <summary>
        /// Member order is relied on. Everything after Gold is a hidden-area marker: Create and its
        /// animation choice test marker &gt;= Gold. ClearMap converts enemy-marker map tiles by
        /// counting from Gold + 1. With Ittle = 0, Gold is 7, so the first tile in that range
        /// becomes value 8, HiddenSwamp1x3.
        /// </summary>
        public enum EMarker { Ittle = 0, Stairs, Chest, Portal, Recommended, LockLocked, LockUnlocked, Gold, HiddenSwamp1x3, HiddenSwamp3x4, HiddenSwamp5x3, HiddenSwamp5x5, HiddenSwamp7x5, HiddenEast7x4, HiddenEast5x3, HiddenEast4x5, HiddenEast3x5, HiddenEast2x4, HiddenWest2x4, HiddenWest2x5, HiddenWest4x5, HiddenWest5x6, HiddenWest6x5 };
        public Marker(EMarker marker, Vector2 worldPosition)
        {
            this.marker = marker;
            this.worldPosition = worldPosition;
        }
        private bool isCreated;
        private bool isOpened;

        public EMarker marker;
        public SpriteAnimation sprite;
        public Vector2 worldPosition;

        public static PackedSprite Prefab { private get; set; }
        /// <summary>
        /// Shared by every marker. Create parents each sprite under this transform, so Initialize
        /// must set it before any marker is ticked.
        /// </summary>
        public static Transform Parent { private get; set; }
        /// <summary>
        /// Depth offset added in PlaceMarker, so that overlapping marker kinds separate in z rather
        /// than sharing one plane. Recommended is also lifted 0.02 in y.
        /// </summary>
        public Vector3 Offset
        {
            get
            {
                switch (marker)
                {
                    case EMarker.LockUnlocked: return new Vector3(0.0f, 0.0f, -0.003f);
                    case EMarker.LockLocked: return new Vector3(0.0f, 0.0f, -0.004f);
                    case EMarker.Chest:
                    case EMarker.Gold:
                    case EMarker.HiddenSwamp1x3:
                    case EMarker.HiddenSwamp3x4:
                    case EMarker.HiddenSwamp5x3:
                    case EMarker.HiddenSwamp5x5:
                    case EMarker.HiddenSwamp7x5:
                    case EMarker.HiddenEast7x4:
                    case EMarker.HiddenEast5x3:
                    case EMarker.HiddenEast4x5:
                    case EMarker.HiddenEast3x5:
                    case EMarker.HiddenEast2x4:
                    case EMarker.HiddenWest2x4:
                    case EMarker.HiddenWest2x5:
                    case EMarker.HiddenWest4x5:
                    case EMarker.HiddenWest5x6:
                    case EMarker.HiddenWest6x5:
                        return new Vector3(0.0f, 0.0f, -0.005f);
                    case EMarker.Ittle: return new Vector3(0.0f, 0.0f, -0.015f);
                    case EMarker.Portal: return new Vector3(0.0f, 0.0f, -0.0075f);
                    case EMarker.Stairs: return new Vector3(0.0f, 0.0f, -0.01f);
                    case EMarker.Recommended: return new Vector3(0.0f, 0.02f, -0.125f);
                }
                // Every declared member has a case above, so only a value outside the enum reaches
                // this fallback.
                return Vector3.zero;
            }
        }
        /// <summary>
        /// Runs once until Destroy. It first settles isOpened from the profile, then builds the
        /// sprite through the animation manager under Parent. The sprite starts hidden, and
        /// PlaceMarker shows it.
        /// </summary>
        public void Create()
        {
            if (!isCreated)
            {
                // Chest and gold markers look up their own room, taken from worldPosition, in the
                // active zone and floor.
                if (marker == global::Map.Marker.EMarker.Chest || marker == global::Map.Marker.EMarker.Gold)
                {
                    Core.Point roomIndex = Core.Utility.Position.ToRoomIndex(worldPosition);
                    if (Services.ProfileManager.ActiveProfile.IsChestOpen(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index, roomIndex))
                    {
                        isOpened = true;
                    }
                }
                else if (marker >= global::Map.Marker.EMarker.Gold)
                {
                    switch (marker)
                    {
                        // Each hidden marker checks one fixed zone string, floor 0 and room point,
                        // regardless of the active zone.
                        case global::Map.Marker.EMarker.HiddenSwamp1x3:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Core.Point(0, 2)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenSwamp3x4:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Core.Point(2, 3)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenSwamp5x3:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Core.Point(4, 2)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenSwamp5x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Core.Point(4, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenSwamp7x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Core.Point(6, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenEast7x4:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Core.Point(6, 3)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenEast5x3:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Core.Point(4, 2)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenEast4x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Core.Point(3, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenEast3x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Core.Point(2, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenEast2x4:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Core.Point(1, 3)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenWest2x4:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Core.Point(1, 3)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenWest2x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Core.Point(1, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenWest4x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Core.Point(3, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenWest5x6:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Core.Point(4, 5)))
                            {
                                isOpened = true;
                            }
                            break;
                        case global::Map.Marker.EMarker.HiddenWest6x5:
                            if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Core.Point(5, 4)))
                            {
                                isOpened = true;
                            }
                            break;
                    }
                }
                // isCreated is set before the sprite is built, so a later SetVisible or Destroy
                // acts on this sprite.
                isCreated = true;
                sprite = Services.AnimationManager.CreateAnimation("MapMarker", Parent);
                // Gold and all hidden markers share the chest animations. Other kinds play the
                // animation named by the enum member, such as "Stairs" or "LockLocked", unless
                // isOpened is set, which happens only for chest-like markers or through OpenChest.
                if (marker >= global::Map.Marker.EMarker.Gold)
                {
                    sprite.Play(isOpened ? "OpenChest" : "Chest");
                }
                else
                {
                    sprite.Play(isOpened ? "OpenChest" : marker.ToString());
                }
                SetVisible(false);
                // Locks and chests are scaled relative to the sprite's default scale: unlocked
                // lock and chest to half size, locked lock to three quarters.
                if (marker == global::Map.Marker.EMarker.LockUnlocked)
                {
                    sprite.Transform.localScale = sprite.Transform.localScale * 0.5f;
                }
                else if (marker == global::Map.Marker.EMarker.LockLocked)
                {
                    sprite.Transform.localScale = sprite.Transform.localScale * 0.75f;
                }
                else if (marker == global::Map.Marker.EMarker.Chest)
                {
                    sprite.Transform.localScale = sprite.Transform.localScale * 0.5f;
                }
            }
        }
        /// <summary>
        /// Removes the sprite's GameObject and clears isCreated, so a later Tick would build a new
        /// sprite.
        /// </summary>
        public void Destroy()
        {
            if (isCreated)
            {
                Object.Destroy(sprite.GameObject);
                isCreated = false;
            }
        }
        public void Tick()
        {
            if (!isCreated)
            {
                Create();
            }
        }
        /// <summary>
        /// Does nothing before Create has run. This is why Create hides a new sprite itself and
        /// PlaceMarker shows it.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (isCreated)
            {
                Core.Utility.Misc.SetActiveRecursively(sprite.GameObject, visible);
            }
        }
        /// <summary>
        /// On an existing sprite this only switches the animation. Before creation it sets
        /// isOpened, which Create reads to start on "OpenChest".
        /// </summary>
        public void OpenChest()
        {
            if (isCreated)
            {
                sprite.Play("OpenChest");
            }
            else
            {
                isOpened = true;
            }
        }
        /// <summary>
        /// Room of the marker's world position; Map.OpenChest matches chests against it.
        /// </summary>
        public Core.Point RoomIndex { get { return Core.Utility.Position.ToRoomIndex(worldPosition); } }
    }

    /// <summary>
    /// The map grid is 9x9 rooms of 17x13 tiles: 153 = 17*9 and 117 = 13*9 tile columns and rows,
    /// which ClearMap loops over.
    /// </summary>
    private const int numRoomsX = 9;
    private const int numRoomsY = 9;
    private const int numTilesXInRooms = 17;
    private const int numTilesYInRooms = 13;
    private const int numTilesX = 153;
    private const int numTilesY = 117;
    private const int tilePixelSize = 12;
    /// <summary>
    /// At 12 pixels per tile: 17*9*12 = 1836 by 13*9*12 = 1404 pixels.
    /// </summary>
    private const int textureWidth = numTilesXInRooms * numRoomsX * tilePixelSize;
    private const int textureHeight = numTilesYInRooms * numRoomsY * tilePixelSize;

    private const int numTilesXInAtlas = 13;
    private const int numTilesYInAtlas = 6;
    /// <summary>
    /// 13x6 tiles of 12 pixels: 156 by 72 pixels.
    /// </summary>
    private const int atlasWidth = tilePixelSize * numTilesXInAtlas;
    private const int atlasHeight = tilePixelSize * numTilesYInAtlas;

    [SerializeField]
    private Material _material;
    [SerializeField]
    private GameObject _border;
    [SerializeField]
    private GameObject _background;
    [SerializeField]
    private GameObject _instructions;
    [SerializeField]
    private GameObject _instructionsOuya;
    [SerializeField]
    private GameObject _instructionsKeyboard;
    [SerializeField]
    private GameObject _papers;
    [SerializeField]
    private GameObject _cards;
    [SerializeField]
    private PackedSprite _number1;
    [SerializeField]
    private PackedSprite _number2;
    [SerializeField]
    private PackedSprite _cardNumber1;
    [SerializeField]
    private PackedSprite _cardNumber2;
    [SerializeField]
    private PackedSprite _markerPrefab;
    [SerializeField]
    private Vector2 _cameraClampMin = Vector2.zero;
    [SerializeField]
    private Vector2 _cameraClampMax = Vector2.zero;
    [SerializeField]
    private AudioSource _mapShowSound;
    [SerializeField]
    private AudioSource _mapHideSound;
    [SerializeField]
    private Camera _zoomCamera;
    [SerializeField]
    private TextMesh _mapName;
    [SerializeField]
    private GameObject _zoomTouchBtn;
    [SerializeField]
    private ConfigText _mapText;

    /// <summary>
    /// Cover quads indexed [column, row]. Row 0 sits lowest in local space, so ClearMap flips
    /// profile rows with 6 - y.
    /// </summary>
    private GameObject[,] hideObjects;

    private Vector2 minUV;
    private Vector2 maxUV;

    private int currentFloorIndex;

    /// <summary>
    /// Tint shared by the background and the cover material, so that covered rooms blend into the
    /// background.
    /// </summary>
    private readonly Color32 defaultColor = new Color32(220, 196, 146, 255);

    private Mesh mesh;

    private float speed = 0.5f;

    private Vector2 playerUVPosition;

    /// <summary>
    /// Rebuilt from scratch by each ClearMap. The last two entries are always ittleMarker and
    /// recommendedMarker.
    /// </summary>
    private List<Marker> markers;
    private Marker ittleMarker;
    private Marker recommendedMarker;

    /// <summary>
    /// A copy of _material made in Initialize, shared by all 49 covers through sharedMaterial, and
    /// destroyed in Cleanup.
    /// </summary>
    private Material hideMaterial;

    private GameObject mapObject;
    private GameObject hideObjectContainer;

    private ICoroutineID flashingCoroutine;
    private ICoroutineID bobbingCoroutine;

    public int UpdateOrder
    {
        get { return Core.Constants.UpdateOrder.LightMap; }
    }
    public int StartOrder
    {
        get { return Core.Constants.StartupOrder.LightMap; }
    }
    /// <summary>
    /// True only when the map quad, border and background renderers are all disabled. Show and Hide
    /// test it before changing those renderers, so sounds play only on a real change of state.
    /// </summary>
    public bool IsHidden
    {
        get
        {
            return !mapObject.GetComponent<Renderer>().enabled && !_border.GetComponent<Renderer>().enabled && !_background.GetComponent<Renderer>().enabled;
        }
    }
    /// <summary>
    /// Set true by Show. SwitchMode toggles it, and while it is true the zoom camera is disabled.
    /// </summary>
    public bool Mode { get; private set; }
    /// <summary>
    /// Tick shows the recommended marker only when Value is true, FloorIndex equals the loaded
    /// floor and both room coordinates are non-negative.
    /// </summary>
    public RoomVariable<bool> RecommendedDestination { get; set; }
    public bool IsLocked { get; set; }
    /// <summary>
    /// Sets the marker prefab and a default destination whose value is false, which keeps the
    /// recommended marker hidden. It also disables the frame renderers.
    /// </summary>
    public void Start()
    {
        Map.Marker.Prefab = _markerPrefab;
        RecommendedDestination = new RoomVariable<bool>("NULL", -1, -1, -1, false);
        HideComponents();
    }
    /// <summary>
    /// Removes the Hide back action that Show may have pushed, so it does not outlive this object.
    /// </summary>
    private void OnDestroy()
    {
        BackButton.PopBackAction(Hide);
    }
    /// <summary>
    /// Builds all runtime objects. Order matters here. ClearMap needs hideObjects and
    /// Services.Player. Hide iterates markers, so it must follow ClearMap. Flash reads ittleMarker,
    /// so it starts last.
    /// </summary>
    public void Initialize()
    {
        Input.Manager.Bind("MapMode", SwitchMode, Input.Layer.Services);
        Input.Manager.Bind("IceWand", HideMap, Input.Layer.Services);
        Input.Manager.Bind("Map", HideMap, Input.Layer.Services);
        Input.Manager.BindMovement(Movement, Input.Layer.Services);
        Input.Manager.BindMouse(MouseInput, Input.Layer.Services, 5);

        Core.Utility.Misc.SetActiveRecursively(_zoomTouchBtn, false);

        mapObject = new GameObject(@"Map Quad");
        // Must be set before any marker is ticked, because Create parents sprites here.
        Map.Marker.Parent = mapObject.transform;
        
        mapObject.transform.parent = transform;
        mapObject.transform.localPosition = new Vector3(-0.025f, 0.008965262f, -0.01999998f);
        mapObject.transform.localScale = new Vector3(0.883f, 0.9f, 1);
        mapObject.layer = 14;

        MeshFilter mFilter = mapObject.AddComponent<MeshFilter>();
        MeshRenderer mRenderer = mapObject.AddComponent<MeshRenderer>();

        mFilter.mesh = mesh = new Mesh();
        mRenderer.material = _material;
        
        // Reading .material creates a per-renderer copy of _material. Clearing its texture means
        // the first ChangeTexture has nothing to unload, and the shared _material's texture is
        // never passed to UnloadAsset.
        mapObject.GetComponent<Renderer>().material.mainTexture = null;
        
        // Unit-wide quad whose height is about 13/17, the height-to-width ratio of one room.
        // PlaceMarker reads these vertices to scale marker positions.
        mesh.vertices = new Vector3[]
        {
            new Vector3(0, 0, 0),
            new Vector3(1, 0, 0),
            new Vector3(0, 0.76464844f, 0),
            new Vector3(1, 0.76464844f, 0)
        };
        minUV = new Vector2(0, 0);
        maxUV = new Vector2(1, 1);
        mesh.uv = new Vector2[]
        {
            new Vector2(minUV.x, minUV.y),
            new Vector2(maxUV.x, minUV.y),
            new Vector2(minUV.x, maxUV.y),
            new Vector2(maxUV.x, maxUV.y)
        };
        // Two triangles over vertices 0 (bottom-left), 1 (bottom-right), 2 (top-left) and 3
        // (top-right).
        mesh.triangles = new int[]
        {
            2, 3, 1,
            2, 1, 0,
        };

        _background.GetComponent<Renderer>().material.color = defaultColor;
        hideObjectContainer = new GameObject("Hide Objects");
        hideObjectContainer.transform.parent = mapObject.transform;
        hideObjectContainer.transform.localPosition = new Vector3(0, 0, -0.001f);
        hideObjectContainer.transform.localScale = new Vector3(0.143f, 0.143f, 0.143f);
        hideMaterial = new Material(_material);
        hideMaterial.color = defaultColor;

        // One cover per room of the 7x7 inner area. Each is 1 wide and 0.7647059 (13/17) high.
        // With the container scaled by 0.143, seven covers span about 7*0.143 = 1.001 wide and
        // 0.7655 high, which matches the map quad.
        hideObjects = new GameObject[7, 7];
        for (int x = 0; x < 7; ++x)
        {
            for (int y = 0; y < 7; ++y)
            {
                GameObject hideObject = new GameObject(@"Room-" + x.ToString() + @"-" + y.ToString());

                hideObject.transform.parent = hideObjectContainer.transform;
                hideObject.layer = mapObject.layer;
                MeshFilter meshFilter = hideObject.AddComponent<MeshFilter>();
                MeshRenderer meshRenderer = hideObject.AddComponent<MeshRenderer>();

                meshFilter.mesh = new Mesh();
                meshRenderer.sharedMaterial = hideMaterial;
                meshFilter.mesh.vertices = new Vector3[]
                {
                    new Vector3(0, 0, 0),
                    new Vector3(1, 0, 0),
                    new Vector3(0, 0.7647059f, 0),
                    new Vector3(1, 0.7647059f, 0)
                };
                meshFilter.mesh.uv = new Vector2[]
                {
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(0, 1),
                    new Vector2(1, 1)
                };
                meshFilter.mesh.triangles = new int[]
                {
                    2, 3, 1,
                    2, 1, 0,
                };

                hideObject.transform.localPosition = new Vector3(x * 1.0f, y * 0.7647059f, 0);
                hideObject.transform.localScale = new Vector3(1, 1, 1);
                hideObjects[x, y] = hideObject;
            }
        }

        ClearMap();
        Hide();
        ChangeTexture(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index);
        Services.World.AddObject(this);

        // The handle is kept so Cleanup can stop the coroutine.
        flashingCoroutine = Services.CoroutineManager.StartCoroutine(Flash());
    }
    /// <summary>
    /// Pulses the player marker's alpha while the map is visible, and idles while it is hidden.
    /// </summary>
    private System.Collections.IEnumerator Flash()
    {
        float phase = 0.0f;
        while (true)
        {
            while (IsHidden) { yield return null; }
            // Phase advances 6 radians per second and wraps at PI, so sin stays in [0, 1] with a
            // period of about 0.52 s. The floor of 0.2 keeps the marker from vanishing. Phase PI/2
            // gives alpha 1, and phase 0.1 gives about 0.1, which is raised to 0.2.
            phase += Core.Constants.Elapsed * 6.0f;
            if (phase > Mathf.PI)
            {
                phase -= Mathf.PI;
            }
            float alpha = Mathf.Sin(phase);
            if (alpha < 0.2f)
            {
                alpha = 0.2f;
            }

            ittleMarker.sprite.Alpha = alpha;
            yield return null;
        }
    }
    /// <summary>
    /// Destroys the instanced map material and the cover material, stops the coroutines and
    /// unregisters from the world.
    /// </summary>
    public void Cleanup()
    {
        Destroy(mapObject.GetComponent<Renderer>().material);
        if (hideMaterial != null) { Destroy(hideMaterial); }
        flashingCoroutine.Stop(); flashingCoroutine = null;
        bobbingCoroutine.Stop(); bobbingCoroutine = null;
        Services.World.RemoveObject(this);
    }
    /// <summary>
    /// Converts a marker's world position into the map quad's local space and shows the marker. The
    /// x range 17 to 136 (119 = 7*17) maps to 0 to 1, skipping the one-room border of the 9x9 grid.
    /// The y range 13 to 104 (91 = 7*13) maps to 1 to 0. Abs makes the y mapping independent of the
    /// sign of world y.
    /// </summary>
    void PlaceMarker(Marker marker)
    {
        // Example: a marker at (84.5, 59.5) gives x = 67.5/119 ≈ 0.567 and y = 1 - 46.5/91 ≈
        // 0.489.
        Vector2 normalizedPosition = new Vector2((marker.worldPosition.x - numTilesXInRooms) / 119.0f, 1.0f - (Mathf.Abs(marker.worldPosition.y) - numTilesYInRooms) / 91.0f);
        marker.SetVisible(true);

        float width = mesh.vertices[1].x - mesh.vertices[0].x;
        float height = mesh.vertices[2].y - mesh.vertices[0].y;
        marker.sprite.Transform.localPosition = new Vector3(normalizedPosition.x * width, normalizedPosition.y * height, 0.0f) + marker.Offset;
    }
    /// <summary>
    /// Skipped while hidden or without a player. Sprites are created first so that PlaceMarker has
    /// something to position.
    /// </summary>
    public void Tick()
    {
        if (IsHidden || Services.Player == null) { return; }
        foreach (var marker in markers)
        {
            marker.Tick();
        }

        foreach (var marker in markers)
        {
            PlaceMarker(marker);
        }

        // PlaceMarker has just shown every marker, including the recommended one, so this check
        // decides its final visibility each frame. A new position takes effect on the next Tick's
        // PlaceMarker.
        if (RecommendedDestination.Value && RecommendedDestination.FloorIndex == currentFloorIndex && RecommendedDestination.RoomX >= 0 && RecommendedDestination.RoomY >= 0)
        {
            // Adding 1.5 skips the border room and centres within the room. For RoomX 2 and RoomY
            // 3 this gives (59.5, 58.5), which places to about (0.357, 0.5).
            recommendedMarker.worldPosition = new Vector2((RecommendedDestination.RoomX + 1.5f) * numTilesXInRooms, (RecommendedDestination.RoomY + 1.5f) * numTilesYInRooms);
            recommendedMarker.SetVisible(true);
        }
        else
        {
            recommendedMarker.SetVisible(false);
        }
    }
    public void LateTick() { }

    /// <summary>
    /// Press state shared across MouseInput calls: press time and position, last pan position, and
    /// whether the press became a drag.
    /// </summary>
    float pressTime;
    bool didMove;
    Vector2 pressPos, prevPos;
    /// <summary>
    /// Interprets the left button. A short press without movement closes the map, and a drag pans
    /// the zoom camera.
    /// </summary>
    bool MouseInput(Input.MouseMode mode, Vector2 point)
    {
        if (mode == Input.MouseMode.Left)
        {
            prevPos = pressPos = point;
            pressTime = Time.realtimeSinceStartup;
            didMove = false;
        }
        else if (mode == Input.MouseMode.LeftUp)
        {
            // Press and release within 0.25 s of real time, with no drag, counts as a tap.
            if (!didMove)
            {
                if (Time.realtimeSinceStartup - pressTime < 0.25f)
                {
                    Hide();
                }
            }
        }
        else if (mode == Input.MouseMode.Drag)
        {
            if (!didMove)
            {
                // The drag threshold scales with screen height: 5 pixels at 720, 7.5 at 1080.
                float moveThreshold = 5.0f / 720.0f * Screen.height;
                if (Vector2.Distance(pressPos, point) > moveThreshold)
                {
                    didMove = true;
                }
            }
            
            // Pans only after more than 5 pixels since the last pan. The delta is negated so the
            // map follows the finger, and it is scaled by 0.05 before MoveMap multiplies it by
            // elapsed time.
            if (didMove && Vector2.Distance(prevPos, point) > 5)
            {
                Vector2 delta = (point - prevPos) * 0.05f;
                MoveMap(-delta);

                prevPos = point;
                didMove = true;
            }
        }
        return true;
    }
    /// <summary>
    /// Toggles Mode and the zoom camera on each press, then recentres the camera on the player.
    /// </summary>
    void SwitchMode(Input.InputAction action)
    {
        if (action == Input.InputAction.Pressed)
        {
            Mode = !Mode;
            if (Mode)
            {
                _zoomCamera.enabled = false;
            }
            else
            {
                _zoomCamera.enabled = true;
            }

            TrackIttle();
        }
    }
    /// <summary>
    /// Acts as a press of the MapMode binding.
    /// </summary>
    void GUI_Zoom()
    {
        SwitchMode(Input.InputAction.Pressed);
    }
    void HideMap(Input.InputAction action)
    {
        if (action == Input.InputAction.Pressed)
        {
            Hide();
        }
    }
    /// <summary>
    /// Handles each axis by sign alone, so diagonals pan both axes. Positive y calls MapDown, which
    /// moves the camera by -up.
    /// </summary>
    public void Movement(Vector2 direction, float strength)
    {
        if (direction.x > 0) MapRight();
        if (direction.x < 0) MapLeft();
        if (direction.y > 0) MapDown();
        if (direction.y < 0) MapUp();
    }
    /// <summary>
    /// Moves the zoom camera by delta units per second and clamps it to the
    /// _cameraClampMin/_cameraClampMax rectangle. With delta (1, 0) and an elapsed time of 0.016, x
    /// grows by 0.016 that frame.
    /// </summary>
    public void MoveMap(Vector2 delta)
    {
        Vector3 p = _zoomCamera.transform.localPosition;
        p.x += delta.x * Core.Constants.Elapsed;
        p.y += delta.y * Core.Constants.Elapsed;
        p.x = Mathf.Clamp(p.x, _cameraClampMin.x, _cameraClampMax.x);
        p.y = Mathf.Clamp(p.y, _cameraClampMin.y, _cameraClampMax.y);
        _zoomCamera.transform.localPosition = p;
    }
    public void MapRight()
    {
        MoveMap(Vector2.right);
    }
    public void MapLeft()
    {
        MoveMap(-Vector2.right);
    }
    public void MapDown()
    {
        MoveMap(-Vector2.up);
    }
    public void MapUp()
    {
        MoveMap(Vector2.up);
    }
    /// <summary>
    /// Disables the frame, instruction and counter renderers. The map quad and markers are handled
    /// in Hide.
    /// </summary>
    void HideComponents()
    {
        _border.GetComponent<Renderer>().enabled = false;
        _background.GetComponent<Renderer>().enabled = false;
        _instructions.GetComponent<Renderer>().enabled = false;
        _instructionsOuya.GetComponent<Renderer>().enabled = false;
        _instructionsKeyboard.GetComponent<Renderer>().enabled = false;
        _papers.GetComponent<Renderer>().enabled = false;
        _cards.GetComponent<Renderer>().enabled = false;
        _number1.GetComponent<Renderer>().enabled = false;
        _number2.GetComponent<Renderer>().enabled = false;
        _cardNumber1.GetComponent<Renderer>().enabled = false;
        _cardNumber2.GetComponent<Renderer>().enabled = false;
        _mapName.GetComponent<Renderer>().enabled = false;
    }
    /// <summary>
    /// Closes the map and gives control back to the game: restores the HUD, hides covers and
    /// markers, resumes the game and releases the "map" pause lock that Show took. Initialize also
    /// calls it, so it must work when the map is already hidden.
    /// </summary>
    public void Hide()
    {
        
        BackButton.PopBackAction(Hide);
        // Tested before the renderers are disabled below, so the sound plays only when the map was
        // actually open.
        if (!IsHidden)
        {
            Services.AudioManager.PlayOneShot(_mapHideSound, AudioManager.AudioLayer.World);
        }

        Core.Utility.Misc.SetActiveRecursively(_zoomTouchBtn, false);

        Services.HUD.ShowPaper();
        Services.HUD.ShowTools();
        Services.HUD.ShowTippsie();
        Services.HUD.ShowMapIcon();
        Services.HUD.ShowTools();

        mapObject.GetComponent<Renderer>().enabled = false;
        HideComponents();
        hideObjectContainer.SetActiveRecursively(false);
        Mode = false;
        _zoomCamera.enabled = false;

        foreach (var marker in markers)
        {
            marker.SetVisible(false);
        }
        Pauser.Game();

        PauseMenuController.UnlockPausing("map");
    }
    /// <summary>
    /// Opens the map. ClearMap rebuilds covers and markers from the current profile, and TrackIttle
    /// centres on the player. Both run before any renderer is enabled.
    /// </summary>
    public void Show()
    {
        PauseMenuController.LockPausing("map");
        ClearMap();
        TrackIttle();

        Pauser.Map();
        // Tested before the renderers are enabled, so a repeated Show stays silent.
        if (IsHidden)
        {
            Services.AudioManager.PlayOneShot(_mapShowSound, AudioManager.AudioLayer.Map);
        }
        Services.HUD.HidePaper();
        Services.HUD.HideTools();
        Services.HUD.HideTippsie();
        Services.HUD.HideTools();
        

        mapObject.GetComponent<Renderer>().enabled = true;
        _border.GetComponent<Renderer>().enabled = true;
        _background.GetComponent<Renderer>().enabled = true;
        _instructions.GetComponent<Renderer>().enabled = true;
        _instructionsOuya.GetComponent<Renderer>().enabled = true;
        _instructionsKeyboard.GetComponent<Renderer>().enabled = true;
        _papers.GetComponent<Renderer>().enabled = true;
        _cards.GetComponent<Renderer>().enabled = true;
        _number1.GetComponent<Renderer>().enabled = true;
        _number2.GetComponent<Renderer>().enabled = true;
        _cardNumber1.GetComponent<Renderer>().enabled = true;
        _cardNumber2.GetComponent<Renderer>().enabled = true;
        _mapName.GetComponent<Renderer>().enabled = true;
        hideObjectContainer.SetActiveRecursively(true);
        // Opens with the zoom camera off; the first SwitchMode turns it on.
        Mode = true;
        _zoomCamera.enabled = false;

        foreach (var control in GetComponentsInChildren<SwitchInput>())
        {
            control.Refresh();
        }

        int papersInMainfloor;
        int totalPapersInMainfloor;
        int cardsInMainfloor;
        int totalCardsInMainfloor;
        // Both counters cover the current zone, and each returns the collected and total counts.
        ProgressionTracker.CountNumPapersInCurrentZone(out papersInMainfloor, out totalPapersInMainfloor);
        ProgressionTracker.CountNumCardsInCurrentZone(out cardsInMainfloor, out totalCardsInMainfloor);

        // Each counter sprite shows a number by playing the animation whose index equals that
        // number.
        _number1.PlayAnim(0);
        _number2.PlayAnim(0);
        _number1.PlayAnim(totalPapersInMainfloor);
        _number2.PlayAnim(papersInMainfloor);
        _cardNumber1.PlayAnim(totalCardsInMainfloor);
        _cardNumber2.PlayAnim(cardsInMainfloor);

        Core.Utility.Misc.SetActiveRecursively(_zoomTouchBtn, true);

        // Localisation key built from the lowercased zone name and the 1-based floor: zone "ZoneA"
        // on floor index 0 gives "MapTitle_zonea1".
        _mapText.String = @"MapTitle_" + Services.World.ActiveZone.Name.ToLower() + (Services.World.ActiveFloor.Index + 1).ToString();

        // Paired with the PopBackAction in Hide, so the back button closes the map.
        BackButton.PushBackAction(Hide);
    }
    /// <summary>
    /// Moves the player marker to the player's position and sets the zoom camera from the same
    /// normalized position used by PlaceMarker. The normalized value is passed through LinearStep
    /// with the clamp bounds, and the result is then clamped into the rectangle.
    /// </summary>
    void TrackIttle()
    {
        Vector2 pos = Services.Player.transform.position;
        ittleMarker.worldPosition = pos;
        playerUVPosition = new Vector2((pos.x - numTilesXInRooms) / 119.0f, 1.0f - (Mathf.Abs(pos.y) - numTilesYInRooms) / 91.0f);

        Vector3 p = _zoomCamera.transform.localPosition;
        p.x = Core.Utility.Misc.LinearStep(_cameraClampMin.x, _cameraClampMax.x, playerUVPosition.x);
        p.y = Core.Utility.Misc.LinearStep(_cameraClampMin.y, _cameraClampMax.y, playerUVPosition.y);
        if (p.x > _cameraClampMax.x) { p.x = _cameraClampMax.x; }
        if (p.x < _cameraClampMin.x) { p.x = _cameraClampMin.x; }
        if (p.y < _cameraClampMin.y) { p.y = _cameraClampMin.y; }
        if (p.y > _cameraClampMax.y) { p.y = _cameraClampMax.y; }
        _zoomCamera.transform.localPosition = p;
    }
    public void ToggleShow()
    {
        if (IsHidden)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
    /// <summary>
    /// Row-major flat index: (3, 2) with width 10 gives 23.
    /// </summary>
    int toSD(int x, int y, int width)
    {
        return y * width + x;
    }
    /// <summary>
    /// Switches the first chest marker in the chest's room to its opened look. Gold and hidden
    /// markers are not matched.
    /// </summary>
    public void OpenChest(Chest chest)
    {
        Core.Point roomIndex = chest.Room.RoomID.Data.Index;

        foreach (var marker in markers)
        {
            if (marker.marker == Marker.EMarker.Chest && marker.RoomIndex == roomIndex)
            {
                marker.OpenChest();
                break;
            }
        }
    }
    public void OpenDoor(Core.Point tilePosition, bool apply = false)
    {
        
    }

    /// <summary>
    /// Looks up exploration for the room containing a tile. The row is flipped with 6 - p.Y, the
    /// same flip ClearMap applies to cover rows.
    /// </summary>
    bool IsRoomExplored(int mapX, int mapY, World.Interfaces.IFloor floor)
    {
        Core.Point p = Core.Utility.Position.ToRoomIndex(new Core.Point(mapX, mapY));
        return Services.ProfileManager.ActiveProfile.IsRoomExplored(Services.World.ActiveZone.Name, floor.Index, p.X, 6 - p.Y);
    }

    /// <summary>
    /// Rebuilds coverage and markers for a floor. Each cover is enabled while its room is
    /// unexplored. All old sprites are destroyed and a fresh marker list is built from the floor's
    /// map tiles, with the player and recommended markers appended last.
    /// </summary>
    void ClearMap(World.Interfaces.ITransportationObject triggeredObject = null, bool useTarget = true)
    {
        World.Interfaces.IFloor floor = default(World.Interfaces.IFloor);
        if (triggeredObject == null)
        {
            floor = Services.World.ActiveFloor;
        }
        else
        {
            // With a transport object, the floor is either its target's or its own, depending on
            // useTarget. Profile lookups still use the active zone's name.
            floor = useTarget ? triggeredObject.Target.RoomID.Data.Floor : triggeredObject.RoomID.Data.Floor;
        }

        for (int x = 0; x < 7; ++x)
        {
            for (int y = 0; y < 7; ++y)
            {
                // Profile row y drives cover row 6 - y, so profile row 0 is the top row of covers.
                hideObjects[x, 6 - y].GetComponent<Renderer>().enabled = !Services.ProfileManager.ActiveProfile.IsRoomExplored(Services.World.ActiveZone.Name, floor.Index, x, y);
            }
        }

        if (markers != null)
        {
            foreach (var marker in markers)
            {
                marker.Destroy();
            }
        }
        markers = new List<Marker>();

        for (int x = 0; x < numTilesX; ++x)
        {
            for (int y = 0; y < numTilesY; ++y)
            {
                // Tile row y becomes world y 117.5 - y, and column x becomes x - 0.5. Tile (85,
                // 58) gives (84.5, 59.5).
                Vector2 pos = new Vector2(x - 0.5f, 116 - y + 1.5f);

                if (floor.MapTiles[x, y] == World.MapTile.Chest)
                {
                    // Chests and gold are listed with at least one map, or once their room is
                    // explored.
                    if (Services.ProfileManager.ActiveProfile.NumMaps > 0 || IsRoomExplored(x, y, floor))
                    {
                        markers.Add(new Marker(Marker.EMarker.Chest, pos));
                    }
                }
                else if (floor.MapTiles[x, y] == World.MapTile.Gold) 
                {
                    if (Services.ProfileManager.ActiveProfile.NumMaps > 0 || IsRoomExplored(x, y, floor))
                    {
                        markers.Add(new Marker(Marker.EMarker.Gold, pos));
                    }
                }
                else if (floor.MapTiles[x, y] >= World.MapTile.EnemyMarker && floor.MapTiles[x, y] <= World.MapTile.EnemyMarker5x3)
                {
                    // Hidden-area markers need more than one map, and exploring the room alone
                    // does not reveal them.
                    if (Services.ProfileManager.ActiveProfile.NumMaps > 1)
                    {
                        // The offset from EnemyMarker is added to the first value after Gold.
                        // EnemyMarker itself gives 8 (HiddenSwamp1x3), and the next tile gives 9
                        // (HiddenSwamp3x4).
                        int markerIndex = (int)Marker.EMarker.Gold + 1;
                        markerIndex += (int)floor.MapTiles[x, y] - (int)World.MapTile.EnemyMarker;
                        Marker.EMarker markerType = (Marker.EMarker)markerIndex;
                        markers.Add(new Marker(markerType, pos));
                    }
                }
                else if (floor.MapTiles[x, y] == World.MapTile.iZone || floor.MapTiles[x, y] == World.MapTile.oZone)
                {
                    // Stairs need more than one map or an explored room.
                    if (Services.ProfileManager.ActiveProfile.NumMaps > 1 || IsRoomExplored(x, y, floor))
                    {
                        markers.Add(new Marker(Marker.EMarker.Stairs, pos));
                    }
                }
                else if (floor.MapTiles[x, y] == World.MapTile.UnlockedDoorNorthSouth || floor.MapTiles[x, y] == World.MapTile.UnlockedDoorEastWest)
                {
                    // Door markers appear only in explored rooms, whatever the map count.
                    if (IsRoomExplored(x, y, floor))
                    {
                        markers.Add(new Marker(Marker.EMarker.LockUnlocked, pos));
                    }
                }
                else if (floor.MapTiles[x, y] == World.MapTile.LockedDoorNorthSouth || floor.MapTiles[x, y] == World.MapTile.LockedDoorEastWest)
                {
                    if (IsRoomExplored(x, y, floor))
                    {
                        markers.Add(new Marker(Marker.EMarker.LockLocked, pos));
                    }
                }
            }
        }
        // These are rebuilt here each time, so Flash, TrackIttle and Tick always refer to the
        // current list's entries.
        Vector2 ittlePos = Services.Player.transform.position;
        markers.Add(ittleMarker = new Marker(Marker.EMarker.Ittle, ittlePos));
        markers.Add(recommendedMarker = new Marker(Marker.EMarker.Recommended, Vector2.zero));
    }
    /// <summary>
    /// Swaps only the texture. Markers and covers are rebuilt by the next Show.
    /// </summary>
    public void ChangeZone(World.Interfaces.ITransportationObject triggeredObject)
    {
        string target = triggeredObject.Target.RoomID.Data.Floor.Zone.Name;
        int index = triggeredObject.Target.RoomID.Data.Floor.Index;
        ChangeTexture(target, index);
    }
    /// <summary>
    /// Loads the map texture for a zone and floor and records the floor that Tick compares against
    /// RecommendedDestination.
    /// </summary>
    public void ChangeTexture(string zoneName, int floor)
    {
        // Releases the previous texture before loading the next, so only one map texture is held
        // through this material.
        if (mapObject.GetComponent<Renderer>().material.mainTexture != null)
        {
            Resources.UnloadAsset(mapObject.GetComponent<Renderer>().material.mainTexture);
        }
        // The path is lowercased with a 1-based floor: "ZoneA" with floor 0 gives "Maps/zonea1".
        // If nothing of type Texture2D loads there, mainTexture becomes null.
        string texture = @"Maps/" + zoneName.ToLower() + (floor + 1).ToString();
        mapObject.GetComponent<Renderer>().material.mainTexture = Resources.Load(texture) as Texture2D;
        currentFloorIndex = floor;
    }

    /// <summary>
    /// Closes an open map and sets IsLocked for the duration of the transition.
    /// PreRoomTransitionEnd clears it.
    /// </summary>
    public void PreRoomTransitionBegin(World.Interfaces.ITransportationObject triggeredObject, bool restartingRoom)
    {
        if (!IsHidden) { Hide(); } IsLocked = true;
    }
    public void PreRoomTransitionTick(float f) { }
    public void PreRoomTransitionEnd() { IsLocked = false; }

    public void RoomTransitionBegin(World.Interfaces.ITransportationObject triggeredObject)
    {
        if (!IsHidden) { Hide(); } IsLocked = true;
    }
    public void RoomTransitionTick(float f) { }
    public void RoomTransitionEnd() { IsLocked = false; }

    /// <summary>
    /// Same as above for zone changes. The fade steps leave IsLocked set until ZoneTransitionEnd.
    /// </summary>
    public void ZoneTransitionBegin(World.Interfaces.ITransportationObject triggeredObject, bool restartingRoom)
    {
        if (!IsHidden) { Hide(); } IsLocked = true;
    }
    public void ZoneTransitionFadeOutTick(float f) { }
    public void ZoneTransitionFadeOutEnd() { }
    public void ZoneTransitionFadeInBegin() { }
    public void ZoneTransitionFadeInTick(float f) { }
    public void ZoneTransitionEnd() { IsLocked = false; }
}
