/*
 * Holds the player's save data. Awake picks a Steam or Windows storage interface and loads the
 * global profile. Restart either creates a fresh Profile for SelectedSaveIndex, if ForceReset was
 * called, or loads one through a coroutine. SaveActive writes the current room and player position
 * into the active profile and runs the save as a coroutine on Services.CoroutineManager, waiting
 * when a world transition is running. CompletedGame grants end-of-game achievements and best times
 * on the global profile, then saves and uploads stats.
 */
using System;
using System.Collections;
using Core;
using Core.Collision;
using UnityEngine;
using Coroutines;
using World;
using World.Interfaces;

public class ProfileManager : MonoBehaviour
{
	public IProFileInterface ProFileInterface {get; private set;} 
	/// <summary>
	/// 15 * 60 = 900 seconds, compared against SecondsPlayed.
	/// </summary>
	private const float JUST_DEW_IT_TIME = 15f*60f;


	/// <summary>
	/// Checks item pairings from most to least items and returns after the first match, so each
	/// call grants at most one of these achievements. A best time is stored when none exists (value
	/// &lt;= 0) or the run is faster. For example, fire and ice unlocked with 1200 seconds played
	/// against a stored 1500 records 1200.
	/// </summary>
	private void UnlockToolAchivement()
	{
		if (ActiveProfile.FireSwordUnlocked.Value)
		{
			if (ActiveProfile.PortalWandUnlocked.Value)
			{
				if (ActiveProfile.IceWandUnlocked.Value)
				{
					GlobalProfile.UnlockAchivement(Achivement.ToolAssisted);

					if (GlobalProfile.FastestAllItems <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestAllItems)
					{
						GlobalProfile.FastestAllItems = ActiveProfile.SecondsPlayed;
					}
					return;
				}
			}
		}
		if (ActiveProfile.FireSwordUnlocked.Value)
		{
			if (ActiveProfile.IceWandUnlocked.Value)
			{
				GlobalProfile.UnlockAchivement(Achivement.Elementary);
				if (GlobalProfile.FastestFireIce <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestFireIce)
				{
					GlobalProfile.FastestFireIce = ActiveProfile.SecondsPlayed;
				}
				return;
			}
		}
		if (ActiveProfile.PortalWandUnlocked.Value)
		{
			if (ActiveProfile.IceWandUnlocked.Value)
			{
				GlobalProfile.UnlockAchivement(Achivement.Wanderer);
				if (GlobalProfile.FastestPortalIce <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestPortalIce)
				{
					GlobalProfile.FastestPortalIce = ActiveProfile.SecondsPlayed;
				}
				return;
			}
		}
		if (ActiveProfile.FireSwordUnlocked.Value)
		{
			if (ActiveProfile.PortalWandUnlocked.Value)
			{
				GlobalProfile.UnlockAchivement(Achivement.KeepYourCool);
				if (GlobalProfile.FastestFirePortal <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestFirePortal)
				{
					GlobalProfile.FastestFirePortal = ActiveProfile.SecondsPlayed;
				}
			}
		}
	}

	public void CompletedGame()
	{
		UnlockToolAchivement();
		// 3 * 60 * 60 = 10800 seconds, so a run under 15 minutes earns both time achievements.
		if (ActiveProfile.SecondsPlayed < JUST_DEW_IT_TIME)
		{
			GlobalProfile.UnlockAchivement(Achivement.JustDewIt);
		}

		if (ActiveProfile.SecondsPlayed < 3*60*60)
		{
			GlobalProfile.UnlockAchivement(Achivement.ThreeHoursDungeon);
		}

		if (ActiveProfile.JennysKilled == 0)
		{
			GlobalProfile.UnlockAchivement(Achivement.KeepinItJenny);
		}

		// Saves before uploading stats and leaderboard times.
		SaveActive();
		SteamStats.UploadStats();
		SteamLeaderboards.UploadLeaderboardTimes(null);
	}
	 
	/// <summary>
	/// Non-null from SaveActive until Saving finishes; IsSaving reads this.
	/// </summary>
	private Coroutines.ICoroutineID savingCoroutine;
	private ITransportationObject transportationObject;

	/// <summary>
	/// Set by ForceReset and consumed by the next Restart.
	/// </summary>
	private bool createNew = false;

	public Profile ActiveProfile { get; private set; }

	public GlobalProfile GlobalProfile {get;private set;}

	public bool IsSaving
	{
		get { return savingCoroutine != null; }
	}

	public bool SuccessfulLoad {get;private set;}

	public static int SelectedSaveIndex {get;set;}

	void Awake()
	{ 
		DontDestroyOnLoad(this);
		// Both branches choose between the same two interfaces; only the Steam test differs,
		// Platform.Current in the editor and Platform.IsSteam in builds.
		if(Application.isEditor)
		{
			if(Platform.Current == Platform.Platforms.Steam)
			{
				ProFileInterface = new SteamProFileInterface(); 
			}
			else
			{
				ProFileInterface = new WindowsProFileInterface();
			}
		}
		else
		{
			if(Platform.IsSteam)
			{
				ProFileInterface = new SteamProFileInterface(); 
			}
			else
			{
				ProFileInterface = new WindowsProFileInterface();
			}
		}

		// The global profile is loaded here, before any Restart builds an ActiveProfile from it.
		GlobalProfile = new GlobalProfile();
		ProFileInterface.LoadGlobal(GlobalProfile); 
	}

	public void ForceReset()
	{	  
		createNew = true;
	}

	/// <summary>
	/// After ForceReset, the new profile has SuccessfulLoad false, so Services.Tick spawns the
	/// player at the default start. Otherwise, loading runs asynchronously and ActiveProfile is
	/// replaced as it starts.
	/// </summary>
	public void Restart()
	{
		if (createNew)
		{
			ActiveProfile = new Profile(SelectedSaveIndex,GlobalProfile);
			SuccessfulLoad = false;
			createNew = false;
		}
		else
		{
			ProFileInterface.Start();
			StartCoroutine(Loading());
		}
	}

	private IEnumerator Loading()
	{
		yield return StartCoroutine(LoadOrCreate());
		Application.backgroundLoadingPriority = ThreadPriority.Normal; 
	}

	public void SaveGlobal()
	{
		if (ProFileInterface == null)
		{
			Debug.Log("ProFileInterface == null");
		}
		ProFileInterface.SaveGlobal(GlobalProfile);
	}

	/// <summary>
	/// Returns without saving on Ouya without the full game, while a save is running, with no
	/// profile or with no world. During a transition it defers to SaveNext. If instant is true, the
	/// coroutine is stepped to completion before returning, which is how quit-time saves finish.
	/// </summary>
	public void SaveActive(bool instant = false,bool editorQuit = false)
	{
		if (Platform.IsOuya && !Platform.BoughtFullgame) return;

		bool inItan = false;
		if (IsSaving) return;
		if (ActiveProfile == null) return;
		if (Services.World == null) return;



		if (Services.World.ItansShoppe.IsInItan)
		{
			inItan = true;
		}
		else if (Services.World.TransitionActive)
		{
			StartCoroutine(SaveNext());
			return;
		}

		// The entry object is cached only when empty and cleared after use, so each save reads the
		// latest one.
		if (transportationObject == null)
			transportationObject = Services.World.LastUsedEntryObject;

		if (inItan)
		{
			// Shop saves store zone "ITAN", and the sign of RoomX records whether the player came
			// from the teleport room; Services.Tick uses that sign to pick a fixed respawn point.
			ActiveProfile.CurrentRoom = new RoomVariable<Point>("ITAN", 0, Services.World.ItansShoppe.CameFromTeleportRoom ? 1 : -1, 0, Point.Zero);
		}
		else
		{  
			 // Player position is truncated to whole numbers.
			 ActiveProfile.CurrentRoom = new RoomVariable<Point>(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index,
				transportationObject.RoomID.Data.Index.X, transportationObject.RoomID.Data.Index.Y, new Point((int) transportationObject.PlayerPosition.x, (int) transportationObject.PlayerPosition.y));
		}
		transportationObject = null;

		savingCoroutine = Services.CoroutineManager.StartCoroutine(Saving());

		if (instant)
		{
			while (savingCoroutine.Step())
			{
			}
		}	   
		// Quitting in the editor skips the stats upload.
		if (!editorQuit)
		SteamStats.UploadStats();
	}

	/// <summary>
	/// Checks once per frame until the transition ends, and stops if Services has been destroyed.
	/// It then waits one more frame and saves instantly.
	/// </summary>
	private IEnumerator SaveNext()
	{
		while (Services.World.TransitionActive)
		{
			yield return null;
			if (Services.Instance == null) yield break;
		}
		yield return null;
		SaveActive(true);
	}

	private IEnumerator Saving()
	{
		// savingCoroutine is cleared only after Save completes, so IsSaving stays true for the
		// whole write.
		yield return Save();
		savingCoroutine = null;
	}

	private IEnumerator LoadOrCreate()
	{		
		// The fresh profile is created first so Load fills it; if the load fails, it keeps its
		// defaults.
		ActiveProfile = new Profile(SelectedSaveIndex,GlobalProfile);
		yield return StartCoroutine(Load());
	}

	private IEnumerator Save()
	{
		// The timestamp is UTC and health is copied from the live character, one frame before the
		// interface writes.
		ActiveProfile.DateTime = DateTime.UtcNow;
		ActiveProfile.CurrentHealth = Services.Player.Character.Health;
		yield return null;
		if (ProFileInterface == null)
		{
			Debug.Log("ProFileInterface == null");
		}
		if (ActiveProfile == null)
		{
			Debug.Log("ActiveProfile == null");
		}
		yield return ProFileInterface.Save(ActiveProfile,GlobalProfile);
	}

	private IEnumerator Load()
	{
		// The debug flag only sets createNew, so the fresh profile appears on the next Restart.
		if (!Core.Constants.LocalDebug.AlwaysNewSaveFile)
		{
			yield return StartCoroutine(ProFileInterface.Load(ActiveProfile));
			SuccessfulLoad = ProFileInterface.SuccessfulLoad;
		}
		else
		{
			ForceReset();
		}
	}
}
