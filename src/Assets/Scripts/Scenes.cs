using System.Collections;
using System.Linq;
using Core.Animation;
using Core.Collision;
using UnityEngine;
using World.Settings;

// The game's start: builds each scene the code loads, as Unity's loader builds it from the scene file, and the
// prefabs the scenes hold, and registers them with the engine.
public static class Scenes
{
	// A setting of the run: the World scene then holds the memory profiler (ProfileGameObjectStarter), a developer's
	// object that the game itself never places.
	public static bool Profiler { get; set; }

	// A setting of the run: the game's log (LogHandler) is kept in persistentDataPath/IttleDew/log.txt from the start and
	// sent to this URL when the game quits; a developer's switch, as the game itself never sends its log.
	public static string LogUrl { get; set; }

	public static void Register()
	{
		// The project's script execution order: the pause menu updates after the game's update driver, which initializes
		// Services (and with it their ProfileManager) in the frame after the World scene's load.
		EngineHost.SetExecutionOrder(typeof(PauseMenuController), 100);
		Prefabs.Register();
		EngineHost.RegisterScene("Load", () => new GameObject("Load").AddComponent<Load>());
		EngineHost.RegisterScene("World", World);
		EngineHost.RegisterScene("IOSStartup", IOSStartup);
		MenuScenes.Register();
		CutsceneScenes.Register();
		ShopPrefabs.Register();
		if (LogUrl != null)
			Log();
	}

	private static void World()
	{
		if (GameObject.Find("Profile Manager") == null)
		{
			// The World scene started on its own plays save slot 1, as the main menu would.
			new GameObject("Profile Manager").AddComponent<ProfileManager>().tag = "Startup";
			new GameObject("Play Slot").AddComponent<PlaySlot>();
			return;
		}

		GameObject rendering = new GameObject("Rendering");
		HUDCamera hudCamera = Add<HUDCamera>(rendering, "HUD Camera");
		PostProcessCamera postProcessCamera = Add<PostProcessCamera>(rendering, "Post Process Camera");
		WorldCamera worldCamera = Add<WorldCamera>(rendering, "World Camera");
		LightCamera lightCamera = Add<LightCamera>(rendering, "Light Camera");
		PlayerCamera playerCamera = Add<PlayerCamera>(rendering, "Player Camera");
		worldCamera.gameObject.tag = "MainCamera";

		Set(hudCamera, "_renderPlane", Add<Transform>(hudCamera.gameObject, "Render Plane"));
		hudCamera.GetComponent<Camera>().orthographic = true;
		TextMesh timeDisplayer = Add<TextMesh>(Add<Transform>(hudCamera.gameObject, "Time").gameObject, "Time Displayer");
		Set(hudCamera, "_timeDisplayer", timeDisplayer);
		// The time display keeps to the top-left corner of the HUD camera's view, whatever the screen's shape.
		GuiAnchor timeAnchor = timeDisplayer.transform.parent.gameObject.AddComponent<GuiAnchor>();
		Set(timeAnchor, new object[] { "_anchor", GuiAnchor.Anchor.Top, "_cam", hudCamera.GetComponent<Camera>() });
		Set(hudCamera, "_postProcessCamera", postProcessCamera.GetComponent<Camera>());
		Set(postProcessCamera, "_overlayShader", Add<Overlay>(postProcessCamera.gameObject, "Overlay"));
		Set(lightCamera, "_hudCamera", hudCamera);
		Set(worldCamera, "_hudCamera", hudCamera);
		Curtains curtains = Add<Curtains>(worldCamera.gameObject, "Curtains");
		Set(curtains, "_left", Add<Transform>(curtains.gameObject, "Left"));
		Set(curtains, "_right", Add<Transform>(curtains.gameObject, "Right"));
		Set(worldCamera, "_curtains", curtains);
		Set(worldCamera, "_topLayerPlane", Add<MeshRenderer>(worldCamera.gameObject, "Top Layer Plane"));

		GameObject services = new GameObject("Services");
		Set(services.AddComponent<Services>(), new object[]
		{
			"_coroutineManager", Add<CoroutineManager>(services, "Coroutine Manager"),
			"_collisionManager", Add<CollisionManager>(services, "Collision Manager"),
			"_audioManager", AudioManager(services),
			"_particleSystemManager", ParticleSystemManager(services),
			"_animationManager", AnimationManager(services),
			"_HUD", HUD(services),
			"_sparkleManager", SparkleManager(services),
			"_cutsceneManager", Add<CutsceneManager>(services, "Cutscene Manager"),
			"_worldCamera", worldCamera,
			"_playerCamera", playerCamera,
			"_lightCamera", lightCamera,
			"_postProcessCamera", postProcessCamera,
			"_hudCamera", hudCamera,
			"_settings", Settings(services),
			"_cardHolder", MenuScenes.Cards(services),
		});
		MenuScenes.PauseMenu();
		TouchScenes.World();

		// The HUD's map, the info screen of chests and Tippsie's tips, and Ittle's progress.
		Set(services.GetComponentInChildren<HUD>(), "_map", Map(hudCamera));
		Set(worldCamera, "_infoScreen", InfoScreen(worldCamera));
		new GameObject("Progression Tracker").AddComponent<ProgressionTracker>();
		// The world's events that trigger groups run (TheRuby's "ruby_spawn_bomb"), a world object beside the services.
		Add<EventManager>(services, "Event Manager");

		if (Profiler)
			new GameObject("Profiler").AddComponent<ProfileGameObjectStarter>();
	}

	private static AudioManager AudioManager(GameObject services)
	{
		AudioManager audioManager = Add<AudioManager>(services, "Audio Manager");
		Set(audioManager, "_reverbZones", new[] { Reverb("MAINPATH", "Plain"), Reverb("CAVE", "Cave"), Reverb("ICE", "Stoneroom", "StoneCorridor"),
			Reverb("FIRE", "Cave"), Reverb("PORTAL", "Forest"), Reverb("CASTLE", "Hallway", "Room"), Reverb("TUTORIAL", "Cave"),
			Reverb("EASTERN", "Plain"), Reverb("WESTERN", "Plain"), Reverb("SWAMP", "Plain") });
		MenuSounds(services);
		return audioManager;
	}

	// A zone's reverb: the AudioReverbZone prefab of its first floor, then those of its other floors.
	private static AudioManager.ReverbZoneData Reverb(string zone, params string[] presets)
	{
		AudioManager.ReverbZoneData data = new AudioManager.ReverbZoneData { name = zone, additionalFloors = new AudioReverbZone[presets.Length - 1] };
		for (int i = 0; i < presets.Length; i++)
		{
			AudioReverbZone reverb = EngineHost.BuildPrefab(presets[i], go => go.AddComponent<AudioReverbZone>()).GetComponent<AudioReverbZone>();
			if (i == 0)
				data.zone = reverb;
			else
				data.additionalFloors[i - 1] = reverb;
		}
		return data;
	}

	// The menus' sounds (MenuSounds hands them on from its Awake).
	internal static MenuSounds MenuSounds(GameObject parent)
	{
		MenuSounds menuSounds = Add<MenuSounds>(parent, "Menu Sounds");
		Set(menuSounds, new object[] { "_backSound", Prefabs.Sound("MenuBack"), "_browseSound", Prefabs.Sound("MenuBrowse"), "_progressSound", Prefabs.Sound("MenuProgress") });
		return menuSounds;
	}

	private static AnimationManager AnimationManager(GameObject services)
	{
		AnimationManager animationManager = Add<AnimationManager>(services, "Animation Manager");
		Set(animationManager, "_animationMap", new AnimationMap());
		return animationManager;
	}

	private static WorldFactorySettings Settings(GameObject services)
	{
		WorldFactorySettings settings = Add<WorldFactorySettings>(services, "World Factory Settings");
		Set(settings, "_worldData", Resources.Load("World", typeof(TextAsset)));
		Set(settings, "_prefabs", Prefabs.RoomObjects());
		return settings;
	}

	private static ParticleSystemManager ParticleSystemManager(GameObject services)
	{
		ParticleSystemManager particleSystemManager = Add<ParticleSystemManager>(services, "Particle System Manager");
		Set(particleSystemManager, "_particleSystems", Prefabs.ParticleSystems("BlockSpark", "SparkTrigger",
			"IceBullet", "IceMirror", "IceBreakSmall", "EnemyMelt", "BlockDustHorizontal", "BlockDustVertical", "SandBlast",
			"TeleportTargetGlow", "TeleportTargetFrozen", "TeleportTargetTeleport", "WarpOutParticle",
			"CrystalHit", "CrystalLock", "FireBasin", "Explosion", "StoneBrake",
			"EnemySpawn", "EnemyDie", "EnemyFlySmoke", "EnemyFrozen", "LaserHit", "Vapor", "TitanFallImpact", "AirSmokeTrail", "MagmaBall",
			"ItanCeilingDust", "ItanFlyCutsceneEject", "ItanFlyCutsceneLandForest", "ItanFlyCutsceneLandTemple", "ItanFlyCutsceneLandVolcano")
			.Concat(Prefabs.BossParticleSystems()).ToArray());
		return particleSystemManager;
	}

	private static SparkleManager SparkleManager(GameObject services)
	{
		SparkleManager sparkleManager = Add<SparkleManager>(services, "Sparkle Manager");
		Set(sparkleManager, "_sparklePrefab", Prefabs.Sparkle());
		return sparkleManager;
	}

	// The HUD's parts as far as the World scene's start needs them.
	private static HUD HUD(GameObject services)
	{
		HUD hud = Add<HUD>(services, "HUD");
		ToolButtons toolButtons = Add<ToolButtons>(hud.gameObject, "Tool Buttons");
		GameObject weapon = Add<Transform>(toolButtons.gameObject, "Weapon").gameObject;
		Drawn(weapon, "Stick");
		Drawn(weapon, "Sword");
		Set(toolButtons, new object[]
		{
			"_weapon", weapon,
			"_icewand", ToolButton(toolButtons, "Ice Wand", "IceWand"),
			"_teleportWand", ToolButton(toolButtons, "Portal Wand", "PortalWand"),
			"_teleportTarget", ToolButton(toolButtons, "Portal Block", "PortalBlock"),
		});
		GameObject coin = Add<Transform>(hud.gameObject, "Coin").gameObject;
		Set(hud, new object[]
		{
			"_hearts", Hearts(hud, 4),
			"_coin", coin,
			"_coinText", Add<TextMesh>(coin, "Coin Text"),
			"_paper", Add<Transform>(hud.gameObject, "Paper").gameObject,
			"_paperPieces", new GameObject[0],
			"_toolButtons", toolButtons,
			"_tippsie", Add<Transform>(hud.gameObject, "Tippsie").gameObject,
			"_mapIcon", Add<Transform>(hud.gameObject, "Map Icon").gameObject,
			"_toolHints", new GameObject[]
			{
				Drawn(hud.gameObject, "Fire Sword Hint"),
				Drawn(hud.gameObject, "Ice Wand Hint"),
				Drawn(hud.gameObject, "Portal Wand Hint"),
			},
		});
		return hud;
	}

	// The map under the HUD camera: the floor's map (its quad, the explored rooms and markers, made by the map itself),
	// its frame, the paper and card counters, its title, and the camera that zooms in on it.
	private static Map Map(HUDCamera hudCamera)
	{
		Map map = Add<Map>(hudCamera.gameObject, "Map");
		ConfigText title = Text(map.gameObject, "Map Title");
		Prefabs.Drawn(title.gameObject.AddComponent<MeshRenderer>());
		Set(map, new object[]
		{
			"_material", new Material(),
			"_border", Drawn(map.gameObject, "Border"),
			"_background", Drawn(map.gameObject, "Background"),
			"_instructions", Drawn(map.gameObject, "Instructions"),
			"_instructionsOuya", Drawn(map.gameObject, "Instructions Ouya"),
			"_instructionsKeyboard", Drawn(map.gameObject, "Instructions Keyboard"),
			"_papers", Drawn(map.gameObject, "Papers"),
			"_cards", Drawn(map.gameObject, "Cards"),
			"_number1", Sprite("MapNumber", map.transform, "Papers Total"),
			"_number2", Sprite("MapNumber", map.transform, "Papers Found"),
			"_cardNumber1", Sprite("MapNumber", map.transform, "Cards Total"),
			"_cardNumber2", Sprite("MapNumber", map.transform, "Cards Found"),
			"_markerPrefab", Resources.Load(SpriteResource.Folder + "MapMarker", typeof(PackedSprite)),
			"_cameraClampMin", new Vector2(0.2f, 0.15f),
			"_cameraClampMax", new Vector2(0.64f, 0.55f),
			"_mapShowSound", Prefabs.Sound("MapShow"),
			"_mapHideSound", Prefabs.Sound("MapHide"),
			"_zoomCamera", Add<Camera>(map.gameObject, "Zoom Camera"),
			"_mapName", title.GetComponent<TextMesh>(),
			"_zoomTouchBtn", Add<Transform>(map.gameObject, "Zoom Button").gameObject,
			"_mapText", title,
		});
		return map;
	}

	// The info screen in front of the world camera: what a chest gave (a card has its own screen), and Tippsie's tips.
	private static InfoScreen InfoScreen(WorldCamera worldCamera)
	{
		InfoScreen infoScreen = Add<InfoScreen>(worldCamera.gameObject, "Info Screen");
		TippsiesTips tips = Add<TippsiesTips>(infoScreen.gameObject, "Tippsies Tips");
		ConfigText tip = Text(tips.gameObject, "Tip Text");
		Set(tips, new object[]
		{
			"_screen", Sprite("InfoScreen", tips.transform, "Screen"),
			"_tippsie", Sprite("Tippsie", tips.transform, "Tippsie"),
			"_title", Sprite("InfoTitle", tips.transform, "Title"),
			"_textMesh", tip.GetComponent<TextMesh>(),
			"_text", tip,
		});
		ConfigText text = Text(infoScreen.gameObject, "Info Text");
		Set(infoScreen, new object[]
		{
			"_screen", Sprite("InfoScreen", infoScreen.transform, "Screen"),
			"_tippsie", Sprite("Tippsie", infoScreen.transform, "Tippsie"),
			"_item", Sprite("InfoItem", infoScreen.transform, "Item"),
			"_title", Sprite("InfoTitle", infoScreen.transform, "Title"),
			"_textMesh", text.GetComponent<TextMesh>(),
			"_configText", text,
			"_tippsiesTips", tips,
			"_cardInfoScreen", MenuScenes.CardScreen(infoScreen.gameObject),
			"_paperFlyingSound", Prefabs.Sound("PaperFlying"),
			"_paperInstructionsPopUpSound", Prefabs.Sound("InfoScreenPopUp"),
			"_paperFuseSound", Prefabs.Sound("PaperFuse"),
			"_paperFromChestSound", Prefabs.Sound("ChestPaper"),
			"_mapFromChestSound", Prefabs.Sound("ChestMap"),
			"_fireSwordFromChestSound", Prefabs.Sound("ChestFireSword"),
			"_iceWandFromChestSound", Prefabs.Sound("ChestIceWand"),
			"_portalWandFromChestSound", Prefabs.Sound("ChestPortalWand"),
			"_cardFromChestSound", Prefabs.Sound("ChestCard"),
		});
		return infoScreen;
	}

	// A text of the game's strings, with its font.
	internal static ConfigText Text(GameObject parent, string name)
	{
		ConfigText text = Add<ConfigText>(parent, name);
		text.GetComponent<TextMesh>().font = new Font();
		return text;
	}

	// An instance of a sprite of Resources/Sprites.txt.
	internal static PackedSprite Sprite(string sprite, Transform parent, string name)
	{
		PackedSprite instance = (PackedSprite)Object.Instantiate(Resources.Load(SpriteResource.Folder + sprite, typeof(PackedSprite)));
		instance.name = name;
		instance.transform.parent = parent;
		return instance;
	}

	// A part that is only drawn.
	internal static GameObject Drawn(GameObject parent, string name)
	{
		MeshRenderer renderer = Add<MeshRenderer>(parent, name);
		Prefabs.Drawn(renderer);
		return renderer.gameObject;
	}

	// A tool button of the HUD: the tool's picture, or "Empty" while the tool is locked (ToolButtons shows one).
	private static GameObject ToolButton(ToolButtons toolButtons, string name, string tool)
	{
		GameObject button = Add<Transform>(toolButtons.gameObject, name).gameObject;
		Drawn(button, tool);
		Drawn(button, "Empty");
		return button;
	}

	// The HUD's hearts: the HUDHeart sprite of Resources/Sprites.txt, whose animations are its quarters (0 to 4).
	private static PackedSprite[] Hearts(HUD hud, int count)
	{
		PackedSprite[] hearts = new PackedSprite[count];
		for (int i = 0; i < count; i++)
		{
			hearts[i] = Sprite("HUDHeart", hud.transform, "Heart " + (i + 1));
		}
		return hearts;
	}

	internal static T Add<T>(GameObject parent, string name) where T : Component
	{
		GameObject gameObject = new GameObject(name);
		gameObject.transform.parent = parent.transform;
		return typeof(T) == typeof(Transform) ? (T)(Component)gameObject.transform : gameObject.AddComponent<T>();
	}

	internal static void Set(object target, string field, object value)
	{
		EngineHost.SetField(target, field, value);
	}

	internal static void Set(object target, object[] fields)
	{
		for (int i = 0; i < fields.Length; i += 2)
		{
			EngineHost.SetField(target, (string)fields[i], fields[i + 1]);
		}
	}

	// Plays save slot 1 when the World scene is started without the main menu.
	private sealed class PlaySlot : MonoBehaviour
	{
		private IEnumerator Start()
		{
			yield return MainMenuController.PlaySlot(GameObject.Find("Profile Manager").GetComponent<ProfileManager>(), 1);
		}
	}

	// The iOS build's first scene: waits for the Game Center login, then loads the start screen.
	private static void IOSStartup()
	{
		Set(new GameObject("IOS Startup").AddComponent<IOSStartup>(), "_nextLevel", "Start");
	}

	// The log's object, kept from the first scene on, with the version the log names.
	private static void Log()
	{
		GameObject log = new GameObject("Log");
		Object.DontDestroyOnLoad(log);
		Set(log.AddComponent<GameVersionObject>(), "_detailVersion", "Ittle Dew (engine stand-in)");
		log.AddComponent<LogSender>();
	}

	private sealed class LogSender : MonoBehaviour
	{
		private void Awake()
		{
			LogHandler.EnableLog(System.IO.Path.Combine(Application.persistentDataPath, "IttleDew", "log.txt"), GetComponent<GameVersionObject>());
		}

		private void OnApplicationQuit()
		{
			LogHandler.SendCurrentLog(LogUrl);
		}
	}
}
