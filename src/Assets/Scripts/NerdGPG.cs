/*
 * Wraps Google Play Games on Android as a lazily created singleton component. Outside the editor,
 * Awake checks whether the Play Games app is installed, then configures, activates and
 * authenticates the platform, and reports the login outcome through OnLoggedIn. Leaderboard,
 * achievement and score calls are forwarded to the stored platform object, so they need that setup
 * to have succeeded first. A cloud save first opens or reuses a saved game with a fixed name in
 * loadGameMetadata, then doSaveBytes commits the bytes. GPGAuthResult and OnGPGCloudLoadResult
 * turn string messages into the login, sign-out and cloud events.
 */
using UnityEngine;
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames;

public class NerdGPG : MonoBehaviour
{
	/// <summary>
	/// Set by Awake or by the Instance getter; IsInitialized only tests this field, not whether
	/// Play Games setup worked.
	/// </summary>
	static NerdGPG instance = null;
	AndroidJavaObject mCurrentActivity;
	AndroidJavaObject mNerdGPG;
	PlayGamesPlatform platform;
	UnityEngine.SocialPlatforms.IAchievement[] achievements;
	bool isInited = false;
	bool initresult = false;
	ISavedGameMetadata savedGame;
	byte[] currentSaveData;

	public delegate void OnLoginResultFunc(bool success,string data);
	public event OnLoginResultFunc OnLoggedIn;

	public delegate void OnSignedOutFunc();
	public event OnSignedOutFunc OnSignedOut;

	public delegate void OnCloudResultFunc(string result);
	public event OnCloudResultFunc OnCloudResult;

	static Action<SavedGameRequestStatus,ISavedGameMetadata> cek;

	public static NerdGPG Instance
	{
		get
		{
			if(instance == null)
			{
				// AddComponent runs Awake at once, so the first access to Instance outside the
				// editor also starts Play Games setup before returning.
				var go = new GameObject("NerdGPP");
				instance = go.AddComponent<NerdGPG>();
				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}

	public static bool IsInitialized
	{
		get { return instance != null; }
	} 

	/// <summary>
	/// Stays false in the editor because Awake skips init there.
	/// </summary>
	public static bool IsAvailable {get;private set;}

	void Awake()
	{
		instance = this;
		
		if(!Application.isEditor)
			IsAvailable = init (null,this.gameObject.name);
	}

	/// <summary>
	/// Counts Play Games as installed only when the package manager returns a launch intent for its
	/// package; an exception from that lookup is treated as not installed.
	/// </summary>
	static bool GPGSupported()
	{
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject launchIntent = null;
		try{launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage","com.google.android.play.games");}catch(Exception e){}
		Debug.Log("Is Play Games installed: " + (launchIntent != null));
		return (launchIntent == null) ? false : true;
	}

	void Start()
	{
	}

	/// <summary>
	/// doInit runs at most once; isInited is set before the call, and every later call returns the
	/// cached result whatever arguments it is given.
	/// </summary>
	public bool init(string clientId,string gameObjectName)
	{
		if(!isInited)
		{
			isInited = true;
			initresult = doInit (clientId, gameObjectName);
		}
		return initresult;
	}

	/// <summary>
	/// Returns true once the platform is activated, before the asynchronous auth callback has
	/// fired, so true means set up rather than signed in. Exceptions from the Java calls or the
	/// plugin are logged and give false.
	/// </summary>
	bool doInit(string clientId,string gameObjectName)
	{
		if(string.IsNullOrEmpty(gameObjectName)) gameObjectName = this.gameObject.name;
		try
		{
			if(GPGSupported())
			{
				PlayGamesClientConfiguration config = new
					PlayGamesClientConfiguration.Builder()
						.Build();

				PlayGamesPlatform.InitializeInstance(config);
				// recommended for debugging:
				PlayGamesPlatform.DebugLogEnabled = true;
				// Activate the Google Play Games platform
				platform = PlayGamesPlatform.Activate();
				// The callback forwards the outcome to OnLoggedIn only if something has subscribed
				// by the time it fires.
				platform.Authenticate((bool success,string data)=>{
					Debug.Log("gpg auth: " + success + "; "+ data);
					if(this.OnLoggedIn != null)
					{
						this.OnLoggedIn(success,data);
					}
				},true);

				return true;
			};
		}
		catch(Exception e)
		{
			Debug.Log("Error starting GPG plugin: " + e.Message);
		}
		catch
		{
			Debug.Log("Unknown error starting GPG plugin");
		}
		return false;
	}

	public bool signIn()
	{
		if(platform != null)
		{
			// The outcome arrives later through OnLoggedIn, not through this method's return
			// value.
			platform.localUser.Authenticate ((bool success,string data)=>{
				Debug.Log("GPG signed in: " + success + "; "+ data);
				if(this.OnLoggedIn != null)
				{
					this.OnLoggedIn(success,data);
				}
			});
		}
		return false;
	}

	public void signOut()
	{
		if(platform !=null)
		{
			platform.SignOut ();
		}
	}

	/// <summary>
	/// These UI and score methods use platform without a null check, so they depend on doInit
	/// having activated it.
	/// </summary>
	public void showAllLeaderBoards()
	{
		platform.ShowLeaderboardUI ();
	}

	public void showLeaderBoards(string leaderBoardId)
	{
		platform.ShowLeaderboardUI (leaderBoardId);
	}

	public void showAchievements()
	{
		platform.ShowAchievementsUI ();
	}

	public void submitScore(string leaderBoardId,long score)
	{
		platform.ReportScore (score, leaderBoardId, (bool success)=>{
			Debug.Log("Reported score to " + leaderBoardId + ": " + success);
		});
	}

	public bool isSignedIn()
	{
		// Reports false until doInit has activated the platform.
		return (platform == null) ? false : platform.IsAuthenticated();
	}

	public void unlockAchievement(string achievementId)
	{
		platform.UnlockAchievement (achievementId, null);
	}
	
	/// <summary>
	/// Stamps the save description with local time. Failures are only logged, and no event tells
	/// the caller.
	/// </summary>
	void doSaveBytes(ISavedGameMetadata game,byte[] bytes)
	{
		ISavedGameClient savedGameClient = platform.SavedGame;
		SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder ();
		builder = builder.WithUpdatedDescription("Saved game at " + DateTime.Now);
		SavedGameMetadataUpdate updatedMetadata = builder.Build();
		savedGameClient.CommitUpdate( game,updatedMetadata,bytes,(SavedGameRequestStatus status,ISavedGameMetadata data)=>{
			if(status != SavedGameRequestStatus.Success)
				Debug.LogWarning("Error saving to cloud: " + status.ToString());
		});
	}

	/// <summary>
	/// Calls onDone at once if the cached metadata is still open. Otherwise it opens the saved game
	/// from cache or network and resolves conflicts by longest playtime. On success it caches the
	/// metadata before calling onDone. On failure onDone never runs, so a pending save is dropped.
	/// </summary>
	void loadGameMetadata(Action onDone)
	{
		if(savedGame != null && savedGame.IsOpen)
		{
			if(onDone != null)
				onDone();
			return;
		}
		ISavedGameClient savedGameClient = platform.SavedGame;
		savedGameClient.OpenWithAutomaticConflictResolution( "ccn" , DataSource.ReadCacheOrNetwork,ConflictResolutionStrategy.UseLongestPlaytime ,(SavedGameRequestStatus status,ISavedGameMetadata data)=>{
			if(status == SavedGameRequestStatus.Success)
			{
				savedGame = data;
				Debug.Log("saved game opened successfully");
				if(onDone != null)
					onDone();
			}
			else
			{
				Debug.LogError("Error opening saved game: " + status);
			}
		});
	}

	/// <summary>
	/// Uses PlayGamesPlatform.Instance rather than the platform field. onResult is called only on
	/// success.
	/// </summary>
	void doLoadBytes(ISavedGameMetadata game,Action<byte[]> onResult)
	{
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		savedGameClient.ReadBinaryData( game,(SavedGameRequestStatus status,byte[] data)=>{
			if(status == SavedGameRequestStatus.Success)
			{
				if(onResult != null)
					onResult(data);
			}
			else
			{
				Debug.LogWarning("Error reading saved data: " + status);
			}
		});
	}

	/// <summary>
	/// Rejects null or zero-length arrays. The commit runs asynchronously once the metadata is
	/// open.
	/// </summary>
	public void saveToCloud(byte[] bytes)
	{
		if(bytes == null || bytes.Length < 1)
		{
			Debug.LogError("Empty bytes param for saveToCloud"); 
			return;
		}
		loadGameMetadata(()=>{
			doSaveBytes(savedGame,bytes);
		});
		
	}

	public void loadFromCloud(int keyNum)
	{
		Debug.Log("LOADADAD");
	}

	/// <summary>
	/// Throws instead of returning null when no data is stored.
	/// </summary>
	public byte[] getKeyLoadedData()
	{
		if(currentSaveData == null)
			throw new Exception("Empty data received from cloud???");
		return currentSaveData;
	}

	/// <summary>
	/// Checks substrings in the order success, error, signedout, and the first match wins. For
	/// example, "error: success" raises a successful login. Strings matching none of these are
	/// ignored.
	/// </summary>
	void GPGAuthResult(string result)
	{
		if(result.Contains("success"))
		{
			if(this.OnLoggedIn != null)
			{
				this.OnLoggedIn(true,result);
			}
		}
		else if(result.Contains("error"))
		{
			if(this.OnLoggedIn != null)
			{
				this.OnLoggedIn(false,result);
			}
		}
		else if(result.Contains("signedout"))
		{
			if(this.OnSignedOut != null)
			{
				this.OnSignedOut();
			}
		}
	}


	/// <summary>
	/// Logs the raw result and passes it through unchanged to OnCloudResult subscribers.
	/// </summary>
	void OnGPGCloudLoadResult(string result)
	{
		Debug.Log("OnGPGCloudLoadResult: " + result);
		if(this.OnCloudResult != null)
		{
			this.OnCloudResult(result);
		}
	}
}
