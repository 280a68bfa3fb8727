/*
 * Builds a room from RoomSetupData and drives its contents through room transitions. Initialize
 * places the room and floor, sets up the light and shadow maps, and builds a grid of mesh cells,
 * each with its main mesh, optional effect mesh, rect colliders and particles. It also subscribes
 * to the trigger groups. LoadNextBatch or LoadAll then creates the static objects in time-limited
 * batches and sorts them into typed lists, which the bomb, fire basin, warp and monster-door
 * checks use. Each transition phase goes to created objects, static objects and a buffered list of
 * extra transition listeners. Destroy releases everything Initialize and loading produced.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using World;
using World.Interfaces;
using World.Settings;
using Core.Collision;
using Core;
using Core.Utility;
using Coroutines;
using Utility = Core.Utility;

public class Room : PrefabListItem, IRoom
{
    [SerializeField] private LightMap _lightMap;
    [SerializeField] private WallShadowMap _wallShadowMap;
    [SerializeField] private Renderer _floorPrefab;
    [SerializeField] private AudioSource[] _triggerUnlockSounds;
    private RoomSetupData setupData;
    private List<IStaticRoomObject> staticObjects;
    private List<IRoomObject> objects;
    private List<IRoomObjectTransitions> transitionObjects;
    private List<IRoomObjectTransitions> transitionObjectsToAdd;
    private List<IRoomObjectTransitions> transitionObjectsToRemove;
    private List<NewDoor> bombableDoors;
    private List<BombBlock> bombableBlocks;
    private List<Enemy> enemies;
    private List<OldMan> oldMen;
    private List<Warp> warps;
    private List<FireBasin> fireBasins;
    /// <summary>
    /// Per-cell asset handles kept so Destroy can release them; slot z=0 holds the main mesh, its
    /// material, the collision text and any particle object, and slot z=1 holds the effect mesh and
    /// its haze material.
    /// </summary>
    private struct Assets
    {
        public Material Material;
        public TextAsset Text;
        public Mesh Mesh;
        public GameObject Particles;
    }

    private GameObject[] roomMeshObjects;
    private int _roomMeshWidth, _roomMeshHeight;

    /// <summary>
    /// Sizes the flat mesh-object array for two layers per cell, so a 2 by 1 grid gives 2*1*2 = 4
    /// entries; must run before any Get/SetRoomMeshObject call.
    /// </summary>
    private void AllocRoomMeshObjects(int width, int height)
    {
        _roomMeshWidth = width;
        _roomMeshHeight = height;
        roomMeshObjects = new GameObject[width * height * 2];
    }

    /// <summary>
    /// Flattens (x, y, z) layer-major: with a 2 by 1 grid, (1, 0, 1) maps to 1*(2*1) + 0*2 + 1 = 3.
    /// </summary>
    private GameObject GetRoomMeshObject(int x, int y, int z)
    {
        return roomMeshObjects[z * (_roomMeshWidth * _roomMeshHeight) + y * _roomMeshWidth + x];
    }

    private void SetRoomMeshObject(int x, int y, int z, GameObject obj)
    {
        roomMeshObjects[z * (_roomMeshWidth * _roomMeshHeight) + y * _roomMeshWidth + x] = obj;
    }

    /// <summary>
    /// Same [x, y, layer] shape as roomMeshObjects; entries a platform or load path never fills
    /// stay default, and Destroy null-checks each field before releasing it.
    /// </summary>
    private Assets[,,] assets;
    private GameObject floorObject;
    /// <summary>
    /// Index into staticObjects of the next object LoadNextBatch will create; it also makes
    /// HaveFinishedLoading true once it reaches the count.
    /// </summary>
    private int nextObjectToLoad;

    #region IStaticRoomObject properties

    public override ObjectType Type
    {
        get { return ObjectType.Room; }
    }

    #endregion

    #region IRoom proerties

    public Transform Transform
    {
        get { return transform; }
    }

    public IRoomID RoomID
    {
        get { return setupData.ID; }
    }

    public List<Enemy> Enemies
    {
        get { return enemies; }
    }

    public bool HaveFinishedLoading
    {
        // True at once for a room with no static objects, which also keeps LoadNextBatch from
        // dividing by zero.
        get { return nextObjectToLoad >= staticObjects.Count; }
    }

    #endregion

    #region Properties

    public int Width { get; private set; }
    public int Height { get; private set; }
    public LightMap LightMap { get { return _lightMap; } }

    #endregion

    /// <summary>
    /// Must run before loading, transitions or Destroy, since it creates every list those methods
    /// iterate and the assets array Destroy walks.
    /// </summary>
    public void Initialize(RoomSetupData data)
    {
        setupData = data;

        Width = data.Width;
        Height = data.Height;
        staticObjects = data.StaticObjects;
        objects = new List<IRoomObject>(staticObjects.Count);
        transitionObjects = new List<IRoomObjectTransitions>();
        transitionObjectsToAdd = new List<IRoomObjectTransitions>();
        transitionObjectsToRemove = new List<IRoomObjectTransitions>();
        bombableDoors = new List<NewDoor>();
        bombableBlocks = new List<BombBlock>();
        enemies = new List<Enemy>();
        oldMen = new List<OldMan>();
        warps = new List<Warp>();
        fireBasins = new List<FireBasin>();

        // The room's own transform is placed from its room index; every mesh, collider and floor
        // below is parented to it and positioned locally.
        Position2D.Set2DPosition(transform, Utility.Position.ToWorldPositionFromRoom(data.Index), 0f);

        Renderer floor = Instantiate(_floorPrefab);
        floorObject = floor.gameObject;
        Transform trans = floor.transform;
        trans.parent = transform;
        trans.localScale = new Vector3(0, Height, Width);
        trans.localPosition = Position2D.ToVector3(new Vector2(Width / 2.0f, Height / 2.0f), Constants.DepthOrder.Floor);

        // The floor texture repeats once per unit, except on the CASTLE zone floor with index 1,
        // where it repeats every four units: a width of 34 gives 8.5 repeats there instead of 34.
        if (setupData.Floor.Zone.Name == "CASTLE" && setupData.Floor.Index == 1)
            floor.material.mainTextureScale = new Vector2(Width * 0.25f, Height * 0.25f);
        else
            floor.material.mainTextureScale = new Vector2(Width, Height);

        floor.material.mainTexture = Services.AnimationManager.GetFloorTexture();

        _lightMap.Setup(Width, Height, data.LightIndex);
        World.Factories.ShadowFactory.CreateShadows(data.ID, _wallShadowMap);

        // The monster trigger group is skipped here and in Destroy, so it plays no unlock sound
        // and saves nothing to the profile; the two loops must stay matched or handlers stay
        // attached after the room is gone.
        foreach (ITriggerGroup triggerGroup in setupData.TriggerGroups)
        {
            if (triggerGroup == setupData.MonsterTriggerGroup)
                continue;

            triggerGroup.AllTriggersActivated += PlayTriggerUnlockSound;
            triggerGroup.AllTriggersActivated += SaveProfile;
        }

        // When Load.Path is set, assets come from files on disk next to it: the last four
        // characters are cut off to get the folder, which is also used for the atlas file name.
        string dumpDirectory = Load.Path;
        if (dumpDirectory != null)
            dumpDirectory = dumpDirectory.Substring(0, dumpDirectory.Length - 4);

        GameObject generatedContent = new GameObject("Generated Room Content");
        int index = 0;

        // Integer division: a 34 by 26 room yields a 2 by 2 grid of mesh cells, and any leftover
        // width or height below a full cell gets no mesh.
        int roomMeshCountX = setupData.Width / 17;
        int roomMeshCountY = setupData.Height / 13;
        assets = new Assets[roomMeshCountX, roomMeshCountY, 2];
        AllocRoomMeshObjects(roomMeshCountX, roomMeshCountY);

        for (int x = 0; x < roomMeshCountX; x++)
        {
            for (int y = 0; y < roomMeshCountY; y++)
            {
                int fullX = setupData.Index.X + x;
                int fullY = setupData.Index.Y + y;
                // Rebuilt as the zone name in lower case followed by the one-based floor number;
                // it forms the resource folder and the haze and particle names.
                string zoneAndFloor = setupData.Floor.Zone.Name.ToLower() + (setupData.Floor.Index + 1);
                if (Load.Path != null)
                {
                    // File and resource names use one-based cell coordinates offset by the room
                    // index, so cell (0, 0) of a room at index (3, 5) loads room4-6.
                    assets[x, y, 0].Mesh = Importer.ImportObj(string.Format("{0}/room{1}-{2}.obj", dumpDirectory, fullX + 1, fullY + 1));
                }
                else
                {
                    assets[x, y, 0].Mesh = Resources.Load(string.Format("Rooms/{0}/room{1}-{2}", zoneAndFloor, fullX + 1, fullY + 1), typeof(Mesh)) as Mesh;
                }
                Mesh currentMesh = assets[x, y, 0].Mesh;

                GameObject meshObject = new GameObject(string.Format("Mesh{0}-{1}", fullX + 1, fullY + 1));
                meshObject.transform.parent = transform;
                // The x scale of -1 mirrors the mesh horizontally, and the y position of -13 * (y
                // + 1) places row y downward from the room origin.
                meshObject.transform.localScale = new Vector3(-1, 1, 1);
                meshObject.transform.localPosition = new Vector3(17 * x, -13 * (y + 1), 2);

                meshObject.AddComponent<MeshFilter>().mesh = currentMesh;
                meshObject.AddComponent<MeshRenderer>();
                assets[x, y, 0].Material = Resources.Load("Rooms/Default", typeof(Material)) as Material;
                // From disk, each cell reads the atlas file again into a fresh texture; LoadImage
                // replaces the 2048 by 2048 starting size with the image's own size.
                if (Load.Path != null)
                {
                    Texture2D tilesetTexture = new Texture2D(2048, 2048);
                    tilesetTexture.LoadImage(File.ReadAllBytes(string.Format("{0}/{1}_atlas.png", dumpDirectory, Path.GetFileNameWithoutExtension(dumpDirectory))));
                    assets[x, y, 0].Material.mainTexture = tilesetTexture;
                }
                else
                {
                    assets[x, y, 0].Material.mainTexture = Services.World.RoomMeshTileset;
                }
                meshObject.GetComponent<Renderer>().material = assets[x, y, 0].Material;

                SetRoomMeshObject(x, y, 0, meshObject);

                // Effect meshes are skipped on Ouya, Mobile and Kiosk, so layer 1 stays empty
                // there and Destroy finds only null entries for it.
                if (!Platform.IsOuya && Platform.Current != Platform.Platforms.Mobile && Platform.Current != Platform.Platforms.Kiosk)
                {
                    // interesting we don't check to see if FX Meshes exist first
                    fullX = setupData.Index.X + x;
                    fullY = setupData.Index.Y + y;
                    zoneAndFloor = setupData.Floor.Zone.Name.ToLower() + (setupData.Floor.Index + 1);
                    if (Load.Path != null)
                    {
                        assets[x, y, 1].Mesh = Importer.ImportObj(string.Format("{0}/room{1}-{2}fx.obj", dumpDirectory, fullX + 1, fullY + 1));
                    }
                    else
                    {
                        assets[x, y, 1].Mesh = Resources.Load(string.Format("Rooms/{0}/room{1}-{2}fx", zoneAndFloor, fullX + 1, fullY + 1), typeof(Mesh)) as Mesh;
                    }
                    currentMesh = assets[x, y, 1].Mesh;

                    meshObject = new GameObject(string.Format("FxMesh{0}-{1}", fullX + 1, fullY + 1));
                    meshObject.transform.parent = transform;
                    meshObject.transform.localScale = new Vector3(-1, 1, 1);
                    meshObject.transform.localPosition = new Vector3(17 * x, -13 * (y + 1), 2);

                    meshObject.AddComponent<MeshFilter>().mesh = currentMesh;
                    meshObject.AddComponent<MeshRenderer>();
                    assets[x, y, 1].Material = Resources.Load("Rooms/FX/haze_" + zoneAndFloor, typeof(Material)) as Material;

                    meshObject.GetComponent<Renderer>().material = assets[x, y, 1].Material;

                    SetRoomMeshObject(x, y, 1, meshObject);
                }

                fullX = setupData.Index.X + x;
                fullY = setupData.Index.Y + y;
                zoneAndFloor = setupData.Floor.Zone.Name.ToLower() + (setupData.Floor.Index + 1);
                // Each collision line reads "Type x y width height", and lines starting with
                // "Effect" use the same fields to describe particle areas.
                string[] lines = null;
                if (Load.Path != null)
                {
                    assets[x, y, 0].Text = null;
                    lines = File.ReadAllLines(string.Format("{0}/col_room{1}-{2}.txt", dumpDirectory, fullX + 1, fullY + 1));
                }
                else
                {
                  assets[x, y, 0].Text = Resources.Load(string.Format("Rooms/{0}/col_room{1}-{2}", zoneAndFloor, fullX + 1, fullY + 1), typeof(TextAsset)) as TextAsset;
                  lines = assets[x, y, 0].Text.text.Split('\n');
                }
                generatedContent.transform.parent = transform;
                generatedContent.transform.localPosition = Vector3.zero;
                // First pass: one RectCollider per non-empty, non-Effect line, placed at the
                // cell's offset plus the line's x and negated y; Wall, Spikes and Sand set tags,
                // and any other type keeps the collider's default tags.
                foreach (string line in lines)
                {
                    if (line == string.Empty || line.StartsWith("Effect")) continue;
                    string[] values = line.Split(' ');
                    GameObject go = new GameObject(values[0].Trim() + " Collider " + (++index));
                    go.transform.parent = generatedContent.transform;
                    RectCollider rc = go.AddComponent<RectCollider>();
                    // A line "Wall 4 2 3 1" in cell (1, 0) lands at local (17 + 4, -0 - 2) = (21,
                    // -2) with width 3 and height 1.
                    go.transform.localPosition = new Vector3(x * 17, -y * 13) + new Vector3(int.Parse(values[1]), -int.Parse(values[2]), 0);
                    rc.Width = int.Parse(values[3]);
                    rc.Height = int.Parse(values[4]);

                    switch (values[0].Trim())
                    {
                        case "Wall":
                            rc.CollisionTags = CollisionTags.Wall;
                            break;
                        case "Spikes":
                            rc.CollisionTags = CollisionTags.Spikes;
                            break;
                        case "Sand":
                            rc.CollisionTags = CollisionTags.Sand;
                            break;
                    }
                }

                // Second pass: each Effect rectangle becomes one point per unit cell, so "Effect 3
                // 4 2 2" adds (3,4), (3,5), (4,4) and (4,5).
                List<Vector2> points = new List<Vector2>();

                index = 0;
                foreach (string line in lines)
                {
                    string[] parts = line.Split(' ');
                    if (parts[0].Trim() == "Effect")
                    {
                        int startX = int.Parse(parts[1]);
                        int startY = int.Parse(parts[2]);
                        int width = int.Parse(parts[3]);
                        int height = int.Parse(parts[4]);
                        for (int xx = 0; xx < width; ++xx)
                            for (int yy = 0; yy < height; ++yy)
                                points.Add(new Vector2(startX + xx, startY + yy));
                    }
                }

                // Particles are only made when loading from Resources and the cell has effect
                // points; a zone without a matching particle prefab simply gets none.
                if (Load.Path == null && points.Count > 0)
                {
                    string prefabPath = string.Format("Rooms/FX/{0}_particle", zoneAndFloor);
                    UnityEngine.Object prefab = Resources.Load(prefabPath);
                    if (prefab != null)
                    {
                        GameObject particleObject = Instantiate(prefab) as GameObject;
                        particleObject.transform.parent = generatedContent.transform;
                        particleObject.GetComponent<WorldParticle>().Create(points.ToArray());
                        assets[x, y, 0].Particles = particleObject;
                    }
                }
            }
        }

        generatedContent.AddComponent<WallContainer>();

        // Reset here so a room that is initialized again reloads its static objects from the
        // start.
        nextObjectToLoad = 0;
    }

    private void SaveProfile(ITriggerGroup triggerGroup)
    {
        Services.ProfileManager.ActiveProfile.UnlockTriggerInCurrentRoom(triggerGroup.GroupID);
    }

    public void LoadAll()
    {
        while (!HaveFinishedLoading)
            LoadNextBatch();
    }

    /// <summary>
    /// Creates static objects until the per-frame time budget from Services.World runs out, and
    /// returns progress from 0 to 1: 150 of 200 created gives 0.75, and exactly 1 once all are
    /// done.
    /// </summary>
    public float LoadNextBatch()
    {
        float timeForLoad = Time.realtimeSinceStartup + Services.World.TimeForLoadingPerFrame;
        while (Time.realtimeSinceStartup < timeForLoad && nextObjectToLoad < staticObjects.Count)
        {
            var roomObject = staticObjects[nextObjectToLoad++];
            var objectInstance = roomObject.CreateObject(this);
            objects.Add(objectInstance);

            // Only doors of the bomb type are kept for CheckBombables; other doors are still kept
            // in objects and get transitions.
            if (roomObject.Type == ObjectType.NewDoor)
            {
                NewDoor doorInstance = (NewDoor)objectInstance;
                if (doorInstance.DoorType == DoorType.Bomb)
                    bombableDoors.Add(doorInstance);
            }
            else if (roomObject.Type == ObjectType.BombBlock)
            {
                bombableBlocks.Add((BombBlock)objectInstance);
            }
            else if (IsEnemy(roomObject.Type))
            {
                enemies.Add((Enemy)objectInstance);
            }
            else if (roomObject.Type == ObjectType.OldMan)
            {
                oldMen.Add((OldMan)objectInstance);
            }
            else if (roomObject.Type == ObjectType.Warp)
            {
                warps.Add((Warp)objectInstance);
            }
            else if (roomObject.Type == ObjectType.FireBasin)
            {
                fireBasins.Add((FireBasin)objectInstance);
            }
        }

        if (HaveFinishedLoading)
            return 1;
        else
            return nextObjectToLoad / (float)staticObjects.Count;
    }

    private void PlayTriggerUnlockSound(ITriggerGroup triggerGroup)
    {
        Services.AudioManager.PlayOneShot(_triggerUnlockSounds, AudioManager.AudioLayer.World);
    }

    /// <summary>
    /// Object types listed here are collected into Enemies, which CheckMonsterDoors and
    /// DeactivateAllEnemies walk.
    /// </summary>
    private bool IsEnemy(ObjectType objectType)
    {
        switch (objectType)
        {
            case ObjectType.Turnip:
            case ObjectType.Ghost:
            case ObjectType.FlopFlop:
            case ObjectType.Fishbun:
            case ObjectType.Titan:
            case ObjectType.Turdinacart:
            case ObjectType.PetalSlug:
            case ObjectType.Pancake:
            case ObjectType.Enemy_Picerate:
            case ObjectType.BossEnemy3_MiniBoss:
            case ObjectType.JennyRichBlue:
            case ObjectType.JennyRichGreen:
            case ObjectType.JennyRichYellow:
            case ObjectType.OldMan:
            case ObjectType.TheRuby:
            case ObjectType.DeerJenny:
            case ObjectType.TheLichousTurnip:
            case ObjectType.MechaItan:
            case ObjectType.Fishbunjin:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Opens each warp in the room and records its id on the active profile, so the activation is
    /// saved along with the room state.
    /// </summary>
    public void ActivateWarps()
    {
        foreach (Warp warp in warps)
        {
            warp.Open();
            Services.ProfileManager.ActiveProfile.ActivateWarp(warp.WarpID);
        }
    }

    /// <summary>
    /// Expects Initialize to have run; after this, objects is null, so no transition method may be
    /// called on the room again. withMat decides whether the loaded materials are also unloaded.
    /// </summary>
    public void Destroy(bool withMat)
    {
        for (int x = 0; x < assets.GetLength(0); ++x)
        {
            for (int y = 0; y < assets.GetLength(1); ++y)
            {
                for (int z = 0; z < assets.GetLength(2); ++z)
                {
                    GameObject meshObject = GetRoomMeshObject(x, y, z);

                    // Reading Renderer.material yields the renderer's own material instance, which
                    // is destroyed here apart from unloading the shared asset.
                    if (null != meshObject)
                    {
                        // this handles assets that might not have been loaded with Resources.Load if we loaded from a directory
                        Object.Destroy(meshObject.GetComponent<Renderer>().material);
                    }

                    if (assets[x, y, z].Mesh != null)
                    {
                        Resources.UnloadAsset(assets[x, y, z].Mesh);
                    }
                    if (assets[x, y, z].Text != null)
                    {
                        Resources.UnloadAsset(assets[x, y, z].Text);
                    }
                    if (withMat && assets[x, y, z].Material != null)
                    {
                        Resources.UnloadAsset(assets[x, y, z].Material);
                    }
                    if (assets[x, y, z].Particles != null)
                    {
                        Object.Destroy(assets[x, y, z].Particles);
                    }
                }
            }
        }

        _lightMap.Destroy();

        Object.Destroy(floorObject.GetComponent<Renderer>().material);
        Object.Destroy(floorObject);

        // Created objects only lose their visuals here; the static objects that made them are
        // destroyed last, after the trigger handlers are removed.
        foreach (IRoomObject io in objects)
            io.DestroyVisuals(this);

        objects = null;

        foreach (ITriggerGroup triggerGroup in setupData.TriggerGroups)
        {
            if (triggerGroup == setupData.MonsterTriggerGroup)
                continue;

            triggerGroup.AllTriggersActivated -= PlayTriggerUnlockSound;
            triggerGroup.AllTriggersActivated -= SaveProfile;
        }

        foreach (IStaticRoomObject iso in staticObjects)
            iso.Destroy(this);
    }

    /// <summary>
    /// Additions and removals are queued and only applied by AddRemove, so a listener may call
    /// these while transitionObjects is being iterated without changing the list under the foreach.
    /// </summary>
    public void AddObject(IRoomObjectTransitions obj)
    {
        transitionObjectsToAdd.Add(obj);
    }

    public void RemoveObject(IRoomObjectTransitions obj)
    {
        transitionObjectsToRemove.Add(obj);
    }

    #region IRoomObjectTransitions

    /// <summary>
    /// Each phase calls created objects first, then static objects, then extra listeners, and
    /// applies queued changes before and after; each static object is cast to
    /// IRoomObjectTransitions by the foreach, so all of them must implement it.
    /// </summary>
    public void EnterTransitionBegin(ITransportationObject entryObject)
    {
        // The light map joins the transition listeners for the whole visit and is queued for
        // removal again at the end of ExitTransitionEnd.
        AddObject(_lightMap);
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.EnterTransitionBegin();

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.EnterTransitionBegin();

        foreach (var obj in transitionObjects)
            obj.EnterTransitionBegin();

        AddRemove();
    }

    public void EnterTransitionTick(float f)
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.EnterTransitionTick(f);

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.EnterTransitionTick(f);

        foreach (var obj in transitionObjects)
            obj.EnterTransitionTick(f);

        AddRemove();
    }

    public void EnterTransitionEnd()
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.EnterTransitionEnd();

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.EnterTransitionEnd();

        foreach (var obj in transitionObjects)
            obj.EnterTransitionEnd();

        AddRemove();

        // The monster check waits one frame after the enter phase ends, so a room whose enemies
        // are already dead opens its monster trigger group just after entry.
        Services.CoroutineManager.StartCoroutine(CheckMonsterDoorsNextFrame());
    }

    private IEnumerator CheckMonsterDoorsNextFrame()
    {
        yield return null;
        CheckMonsterDoors();
    }

    public void PreExitBegin(ITransportationObject triggeredObject)
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.PreExitBegin();

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.PreExitBegin();

        foreach (var obj in transitionObjects)
            obj.PreExitBegin();

        AddRemove();
    }

    public void PreExitTick(float f)
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.PreExitTick(f);

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.PreExitTick(f);

        foreach (var obj in transitionObjects)
            obj.PreExitTick(f);

        AddRemove();
    }

    public void PreExitEnd()
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.PreExitEnd();

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.PreExitEnd();

        foreach (var obj in transitionObjects)
            obj.PreExitEnd();

        AddRemove();
    }

    public void ExitTransitionBegin(ITransportationObject triggeredObject)
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.ExitTransitionBegin();

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.ExitTransitionBegin();

        foreach (var obj in transitionObjects)
            obj.ExitTransitionBegin();

        AddRemove();
    }

    public void ExitTransitionTick(float f)
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.ExitTransitionTick(f);

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.ExitTransitionTick(f);

        foreach (var obj in transitionObjects)
            obj.ExitTransitionTick(f);

        AddRemove();
    }

    public void ExitTransitionEnd()
    {
        AddRemove();

        foreach (IRoomObjectTransitions io in objects)
            io.ExitTransitionEnd();

        foreach (IRoomObjectTransitions iso in staticObjects)
            iso.ExitTransitionEnd();

        foreach (var obj in transitionObjects)
            obj.ExitTransitionEnd();

        AddRemove();

        // Only queued here; the light map stays in transitionObjects until the next transition
        // phase calls AddRemove.
        RemoveObject(_lightMap);
    }

    #endregion

    /// <summary>
    /// Adds are applied before removes, so an object both added and removed in the same batch ends
    /// up absent; Remove drops only the first matching entry.
    /// </summary>
    private void AddRemove()
    {
        foreach (var t in transitionObjectsToAdd)
            transitionObjects.Add(t);
        foreach (var t in transitionObjectsToRemove)
            transitionObjects.Remove(t);

        transitionObjectsToAdd.Clear();
        transitionObjectsToRemove.Clear();
    }

    /// <summary>
    /// Returns true only when a bomb block was blown up; opening bombable doors does not affect the
    /// result.
    /// </summary>
    public bool CheckBombables(Vector2 bombWorldPosition)
    {
        // cast off and discard fractional difference, bombed blocks use tilespace
        int bombFloorX = (int)bombWorldPosition.x;
        int bombFloorY = (int)bombWorldPosition.y;
        // The explosion area starts one unit left and up of the truncated bomb position: a bomb at
        // (5.7, 3.2) becomes (5, 3) and the rectangle begins at (4, 2).
        Rectangle explosionBounds = new Rectangle(bombFloorX - 1, bombFloorY - 1, Constants.Bomb.ExplosionSizeX, Constants.Bomb.ExplosionSizeY);

        foreach (NewDoor d in bombableDoors)
        {
            // Doors already open are skipped, so a bomb does not activate their trigger group
            // again.
            if (!d.IsOpen && explosionBounds.Contains(d.WorldPosition))
            {
                d.TriggerGroup.ActivateByBomb();
            }
        }


        bool hitBlock = false;
        foreach (BombBlock b in bombableBlocks)
        {
            if (explosionBounds.Contains(b.WorldPosition))
            {
                hitBlock = true;
                b.BlowUp();
            }
        }
        return hitBlock;
    }

    public bool CheckActiveFireBasin(Vector2 position)
    {
        // Checks the one-unit square at the truncated position, so (2.9, 7.1) matches a burning
        // basin whose world position falls in the square at (2, 7).
        Rectangle bounds = new Rectangle((int)position.x, (int)position.y, 1, 1);

        foreach (FireBasin fireBasin in fireBasins)
        {
            if (fireBasin.IsBurning && bounds.Contains(fireBasin.WorldPosition))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Activates the monster trigger group only when no enemy and no old man is alive; a room with
    /// empty lists counts as cleared.
    /// </summary>
    public void CheckMonsterDoors()
    {
        bool killedAllMonsters = true;
        foreach (Enemy e in enemies)
        {
            if (e.IsAlive)
            {
                killedAllMonsters = false;
                break;
            }
        }

        if (killedAllMonsters)
        {
            foreach (OldMan o in oldMen)
            {
                if (o.IsAlive)
                {
                    return;
                }
            }

            setupData.MonsterTriggerGroup.ActivateByJennycide();
        }
    }

    public ITriggerGroup MonsterTriggerGroup { get { return setupData.MonsterTriggerGroup; } }


    /// <summary>
    /// Stops every enemy except the one passed in; null stops them all, and a non-Enemy argument
    /// fails on the cast.
    /// </summary>
    public void DeactivateAllEnemies(object exception = null)
    {
        Enemy e = (Enemy)exception;

        foreach (Enemy enemy in enemies)
        {
            if (enemy != e)
            {
                enemy.Stop();
            }
        }
    }
}
