/*
 * Holds the game's scene-wide managers and cameras as static properties. Awake registers the
 * object with UpdateManager and keeps it across scene loads. Initialize copies the serialized
 * references into the statics, finds the ProfileManager, and builds the world from the active
 * profile through WorldFactory. It also starts a coroutine that calls Profile.Tick every frame.
 * Tick spawns the player, from the saved room when the load succeeded, then unregisters so it runs
 * once. Quitting saves the profile, and Kill tears the persistent objects down.
 */
using System.Collections;
using Coroutines;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;
using Core;
using Core.Animation;
using Core.Collision;
using Core.Utility;

public sealed class Services : MonoBehaviour, IUpdatable
{
	[SerializeField] private CoroutineManager _coroutineManager;
	[SerializeField] private CollisionManager _collisionManager;
	[SerializeField] private AudioManager _audioManager;
	[SerializeField] private ParticleSystemManager _particleSystemManager;
	[SerializeField] private AnimationManager _animationManager;
	[SerializeField] private HUD _HUD;
	[SerializeField] private ItansShoppe _itansShoppePrefab;
	[SerializeField] private SparkleManager _sparkleManager;
	[SerializeField] private CutsceneManager _cutsceneManager;
	[SerializeField] private WorldCamera _worldCamera;
	[SerializeField] private PlayerCamera _playerCamera;
	[SerializeField] private LightCamera _lightCamera;
	[SerializeField] private PostProcessCamera _postProcessCamera;
	[SerializeField] private HUDCamera _hudCamera;
	[SerializeField] private WorldFactorySettings _settings;
	[SerializeField] private WorldFactorySettings _demoSettings;
	[SerializeField] private CardHolder _cardHolder;

	private IttleWorld ittleWorld;
	private WorldFactory factory;
	/// <summary>
	/// The setter also hands the player to WorldCamera, so WorldCamera must be assigned by
	/// Initialize before Player is set.
	/// </summary>
	private static Player player;
	private float lastClickTime;

	public static CutsceneManager CutsceneManager { get; private set; }
	public static Manager CoroutineManager { get; private set; }
	public static CollisionManager CollisionManager { get; private set; }
	public static AudioManager AudioManager	{ get; private set; }
	public static ParticleSystemManager ParticleSystemManager { get; private set; }
	public static AnimationManager AnimationManager { get; private set; }

	public static Player Player	
	{ 
		get { return player; }
		set { player = value; WorldCamera.Player = value; }
	}

	public static HUD HUD { get; private set; }
	public static IWorld World { get; private set; }
	public static ProfileManager ProfileManager { get; private set; }
	public static WorldCamera WorldCamera { get; private set; }
	public static PlayerCamera PlayerCamera { get; private set; }
	public static PostProcessCamera PostProcessCamera { get; private set; }
	public static LightCamera LightCamera { get; private set; }
	public static HUDCamera HUDCamera { get; private set; }
	public static SparkleManager SparkleManager { get; private set; }
	public static CameraEffects CameraEffects { get; private set; }
	public static ItansShoppe ItansShoppePrefab { get; private set; }
	public static IAchivementManager AchivementManager { get; private set; }
	public static CardHolder CardHolder { get; private set; }
	public static GalleryHolder GalleryHolder { get; private set; }

	public int UpdateOrder   { get { return StartOrder; } }

	public static Services Instance { get; private set; }
	

	void Awake()
	{ 
		Instance = this;
		DontDestroyOnLoad(gameObject);
		// Tick removes this object from UpdateManager after spawning the player.
		UpdateManager.Add(this);

		Components.ShowErrorOnMultipleInstances(this);
	}


	void OnDestroy()
	{
		// Clearing Instance lets a pending SaveNext coroutine notice the shutdown and stop.
		World = null;
		Instance = null;
	}

	void Update()
	{
		if (UnityEngine.Input.GetKeyDown(KeyCode.F5))
		{
			// F5 caps the frame rate at 30 for testing.
			Application.targetFrameRate = 30;
			Debug.Log("now framerate is "+Application.targetFrameRate);
		}
	}

	void OnApplicationQuit()
	{
		// Quitting inside the shop skips the save. Otherwise it saves synchronously, and in the
		// editor the stats upload is skipped.
		if (World != null && World.ItansShoppe.IsInItan)
		{
			return;
		}
		ProfileManager.SaveActive(true, Application.isEditor);
	}	
	  
	void OnDisable()
	{
	}

	/// <summary>
	/// Destroys the player, cameras, HUD, managers, world component, the object named "Rendering"
	/// and this object, then unloads unused assets and forces a garbage collection.
	/// </summary>
	public void Kill()
	{

		Destroy(Player.gameObject);
		Destroy(PlayerCamera.gameObject);
		Destroy(WorldCamera.gameObject);
		Destroy(PostProcessCamera.gameObject);
		Destroy(HUD.gameObject);
		Destroy(HUDCamera.gameObject);
		Destroy(LightCamera.gameObject);
		Destroy(AnimationManager.gameObject);
		Destroy(ParticleSystemManager.gameObject);
		Destroy(ittleWorld);
		Destroy(GameObject.Find("Rendering"));
		Destroy(this.gameObject);

		Resources.UnloadUnusedAssets(); 
		System.GC.Collect();
	} 


	public int StartOrder  { get { return Constants.StartupOrder.Services; } }

	public void Initialize()
	{
		CutsceneManager = _cutsceneManager;
		CoroutineManager = _coroutineManager.Manager;
		CollisionManager = _collisionManager;
		AudioManager = _audioManager;
		ParticleSystemManager = _particleSystemManager;
		HUD = _HUD;
		AnimationManager = _animationManager;		
		WorldCamera = _worldCamera;
		PlayerCamera = _playerCamera;
		PostProcessCamera = _postProcessCamera;
		LightCamera = _lightCamera;
		HUDCamera = _hudCamera;
		CameraEffects = new CameraEffects(_worldCamera, _playerCamera, _postProcessCamera, _hudCamera);
		ItansShoppePrefab = _itansShoppePrefab;
		SparkleManager = _sparkleManager;
		CardHolder = _cardHolder;

		// Needs a scene object named "Profile Manager" whose ActiveProfile is already set, because
		// the world build below reads it.
		ProfileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		AchivementManager = new GameObject("Steam Achivement Manager").AddComponent(typeof (SteamAchivementManager)) as IAchivementManager;

		if (Platform.IsOuya)
		{
			// On Ouya the demo settings are used unless the full game was bought.
			factory = new WorldFactory(Platform.BoughtFullgame ? _settings : _demoSettings);
		}
		else
		{
			factory = new WorldFactory(_settings);
		}

		World = factory.Build(ProfileManager.ActiveProfile.CreateListOfUnlockedTriggers(),ProfileManager.ActiveProfile, Load.Path);
		World.ItansShoppe = new ItansShoppe();
		ittleWorld = Components.CreateComponent<IttleWorld>("World", transform);
		ittleWorld.SetWorld(World);
		World.AddObject(CameraEffects); 
		CoroutineManager.StartCoroutine(EndlessTick());
	}

	public void Cleanup()
	{
	}

	/// <summary>
	/// Runs forever on the coroutine manager and ticks the static Profile once per frame.
	/// </summary>
	public IEnumerator EndlessTick()
	{
		while (true) 
		{
			Profile.Tick();
			yield return null;
		}
	}

	/// <summary>
	/// Shop saves respawn on MAINPATH at a fixed room chosen by the sign of RoomX. For example,
	/// RoomX -1 gives room (3,2) at position (79,51). Any exception falls back to the default
	/// spawn. The factory is dropped after spawning, and unregistering at the end keeps this from
	/// running again.
	/// </summary>
	public void Tick()
	{
		if (ProfileManager.SuccessfulLoad)
		{
			try
			{
				if (ProfileManager.ActiveProfile.CurrentRoom.ZoneID == "ITAN")
				{
					if (ProfileManager.ActiveProfile.CurrentRoom.RoomX < 0)
					{
						factory.SpawnPlayer("MAINPATH", 0, 3, 2, new Point(79,51));
					}
					else
					{
						factory.SpawnPlayer("MAINPATH", 0, 4, 2, new Point(87, 50));
					}
					factory = null;
				}
				else
				{
					factory.SpawnPlayer(ProfileManager.ActiveProfile.CurrentRoom.ZoneID, ProfileManager.ActiveProfile.CurrentRoom.FloorIndex,
					ProfileManager.ActiveProfile.CurrentRoom.RoomX, ProfileManager.ActiveProfile.CurrentRoom.RoomY, ProfileManager.ActiveProfile.CurrentRoom.Value);

					
					factory = null;
				}
				
			}
			catch (System.Exception e)
			{
				Debug.Log(e.Message + "\n" + e.StackTrace);
				factory.SpawnPlayer();
				factory = null;
			}
		}
		else
		{
			factory.SpawnPlayer();
			factory = null;
		}
		UpdateManager.Remove(this);
	}

 	public void LateTick()
	{
	}
} 
