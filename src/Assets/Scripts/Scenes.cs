using System.Collections;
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

	public static void Register()
	{
		Prefabs.Register();
		EngineHost.RegisterScene("Load", () => new GameObject("Load").AddComponent<Load>());
		EngineHost.RegisterScene("World", World);
	}

	private static void World()
	{
		if (GameObject.Find("Profile Manager") == null)
		{
			// The World scene started on its own plays save slot 1, as the main menu would.
			new GameObject("Profile Manager").AddComponent<ProfileManager>();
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

		Set(hudCamera, "_renderPlane", new GameObject("Render Plane").transform);
		hudCamera.GetComponent<Camera>().orthographic = true;
		TextMesh timeDisplayer = Add<TextMesh>(Add<Transform>(hudCamera.gameObject, "Time").gameObject, "Time Displayer");
		Set(hudCamera, "_timeDisplayer", timeDisplayer);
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
			"_cardHolder", Add<CardHolder>(services, "Card Holder"),
		});

		// Where Ittle is (the zone a Fishbun's sound depends on); it sets the map's recommended destination.
		new GameObject("Progression Tracker").AddComponent<ProgressionTracker>();

		if (Profiler)
			new GameObject("Profiler").AddComponent<ProfileGameObjectStarter>();
	}

	private static AudioManager AudioManager(GameObject services)
	{
		AudioManager audioManager = Add<AudioManager>(services, "Audio Manager");
		Set(audioManager, "_reverbZones", new AudioManager.ReverbZoneData[0]);
		return audioManager;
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
			"TeleportTargetGlow", "TeleportTargetFrozen", "TeleportTargetTeleport",
			"EnemySpawn", "EnemyDie", "EnemyFlySmoke", "EnemyFrozen", "Explosion", "LaserHit", "Vapor", "TitanFallImpact", "AirSmokeTrail", "MagmaBall"));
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
		Prefabs.Drawn(Add<MeshRenderer>(weapon, "Stick"));
		Prefabs.Drawn(Add<MeshRenderer>(weapon, "Sword"));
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
			"_map", HUDMap(hud),
			"_toolHints", new GameObject[]
			{
				Add<Transform>(hud.gameObject, "Fire Sword Hint").gameObject,
				Add<Transform>(hud.gameObject, "Ice Wand Hint").gameObject,
				Add<Transform>(hud.gameObject, "Portal Wand Hint").gameObject,
			},
		});
		return hud;
	}

	// The HUD's map, as far as its Start needs it: the parts it hides when it starts, and the map's name.
	private static Map HUDMap(HUD hud)
	{
		Map map = Add<Map>(hud.gameObject, "Map");
		foreach (string part in new[] { "_border", "_background", "_instructions", "_instructionsOuya", "_instructionsKeyboard", "_papers", "_cards" })
		{
			MeshRenderer renderer = Add<MeshRenderer>(map.gameObject, part.Substring(1));
			Prefabs.Drawn(renderer);
			Set(map, part, renderer.gameObject);
		}
		foreach (string number in new[] { "_number1", "_number2", "_cardNumber1", "_cardNumber2" })
		{
			PackedSprite sprite = Add<PackedSprite>(map.gameObject, number.Substring(1));
			Prefabs.Drawn(sprite.GetComponent<Renderer>());
			Set(map, number, sprite);
		}
		TextMesh mapName = Add<TextMesh>(map.gameObject, "Map Name");
		Prefabs.Drawn(mapName.gameObject.AddComponent<MeshRenderer>());
		Set(map, "_mapName", mapName);
		return map;
	}

	// A tool button of the HUD: the tool's picture, or "Empty" while the tool is locked (ToolButtons shows one).
	private static GameObject ToolButton(ToolButtons toolButtons, string name, string tool)
	{
		GameObject button = Add<Transform>(toolButtons.gameObject, name).gameObject;
		Prefabs.Drawn(Add<MeshRenderer>(button, tool));
		Prefabs.Drawn(Add<MeshRenderer>(button, "Empty"));
		return button;
	}

	// The HUD's hearts: the HUDHeart sprite of Resources/Sprites.txt, whose animations are its quarters (0 to 4).
	private static PackedSprite[] Hearts(HUD hud, int count)
	{
		PackedSprite prefab = (PackedSprite)Resources.Load(SpriteResource.Folder + "HUDHeart", typeof(PackedSprite));
		PackedSprite[] hearts = new PackedSprite[count];
		for (int i = 0; i < count; i++)
		{
			hearts[i] = (PackedSprite)Object.Instantiate(prefab);
			hearts[i].name = "Heart " + (i + 1);
			hearts[i].transform.parent = hud.transform;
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
}
