/*
 * Runs the main menu: one layer is active at a time and ticks every frame unless the controller is
 * busy. The static RunCommand acts on the single instance set in Awake. goto pushes the current
 * layer onto a stack and back pops it, so back retraces the path taken. While busy (the card
 * screen is showing or a game is starting), no layer ticks and commands are ignored. PlaySlot
 * loads or resets a save slot and then loads the World scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core.Utility;

public class MainMenuController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points here; RunCommand goes through
	/// it.
	/// </summary>
	private static MainMenuController instance;

	// The first layer is the one the menu opens on.
	[SerializeField] private MainMenuLayer[] _layers;
	[SerializeField] private MainMenuCardScreen _cardScreen;

	private ProfileManager profileManager;
	private MainMenuLayer currentLayer;
	/// <summary>
	/// Layers left by goto; back pops the last one.
	/// </summary>
	private readonly List<MainMenuLayer> previousLayers = new List<MainMenuLayer>();
	/// <summary>
	/// True while the card screen shows or a game starts; Update then skips the layer tick and
	/// RunCommand returns at once.
	/// </summary>
	private bool busy;

	/// <summary>
	/// Ends and hides the old layer before showing and beginning the new one. Assigning the current
	/// layer again restarts it, which reruns its selectables' disable checks.
	/// </summary>
	private MainMenuLayer Layer
	{
		set
		{
			if (currentLayer != null)
			{
				currentLayer.End();
				Misc.SetActiveRecursively(currentLayer.gameObject, false);
			}
			currentLayer = value;
			Misc.SetActiveRecursively(currentLayer.gameObject, true);
			currentLayer.Begin(this);
		}
	}

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Needs a GameObject named Profile Manager to exist already. Hides every layer and the card
	/// screen, then opens the first layer.
	/// </summary>
	private void Start()
	{
		profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		foreach (MainMenuLayer layer in _layers)
		{
			Misc.SetActiveRecursively(layer.gameObject, false);
		}
		Misc.SetActiveRecursively(_cardScreen.gameObject, false);
		Layer = _layers[0];
		GetComponent<ClickObjectOwner>().Enable();
	}

	/// <summary>
	/// Ending the layer pops its back action.
	/// </summary>
	private void OnDestroy()
	{
		if (currentLayer != null)
		{
			currentLayer.End();
		}
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		if (!busy && currentLayer != null)
		{
			currentLayer.Tick();
		}
	}

	public GlobalProfile GetCurrentGlobalProfile()
	{
		return profileManager.GlobalProfile;
	}

	/// <summary>
	/// True means hide: the mode's condition, flipped when ReverseDisable is set. For example, Sign
	/// Out uses IfAndroidSignedIn reversed, so when signed in, true != true gives false and it
	/// shows. IfNoTouchControl hides when the touch mode is not Off, and IfTouchControl when it is
	/// Off. Modes not listed leave disable false.
	/// </summary>
	public bool CheckSelectableForDisable(MainMenuSelectable selectable)
	{
		GlobalProfile profile = GetCurrentGlobalProfile();
		bool android = Application.platform == RuntimePlatform.Android;
		bool iPad = Application.platform == RuntimePlatform.IPhonePlayer;
		bool disable = false;
		switch (selectable.Disable)
		{
		case MainMenuSelectable.DisableMode.IfNoCards:
			disable = profile.OwnedCards.Count == 0;
			break;
		case MainMenuSelectable.DisableMode.IfNoGallery:
			disable = !profile.UnlockedGallery;
			break;
		case MainMenuSelectable.DisableMode.IfNoTimes:
			disable = !profile.HasTimes;
			break;
		case MainMenuSelectable.DisableMode.IfOuya:
			disable = Platform.IsOuya;
			break;
		case MainMenuSelectable.DisableMode.IfNoLeaderboards:
			disable = !SteamLeaderboards.HasLeaderboards;
			break;
		case MainMenuSelectable.DisableMode.IfNoTouchControl:
			disable = profile.TouchControlMode != GlobalProfile.TouchMode.Off;
			break;
		case MainMenuSelectable.DisableMode.IfTouch:
			disable = Platform.HasTouch;
			break;
		case MainMenuSelectable.DisableMode.IfNotAndroid:
			disable = !android;
			break;
		case MainMenuSelectable.DisableMode.IfAndroidSignedIn:
			disable = android && AndroidGPGPluginGet.IsSignedIn;
			break;
		case MainMenuSelectable.DisableMode.IfIPadSignedIn:
			disable = iPad && GameCenterLoggerInner.IsSignedIn;
			break;
		case MainMenuSelectable.DisableMode.IfAnySignedIn:
			disable = (android && AndroidGPGPluginGet.IsSignedIn) || (iPad && GameCenterLoggerInner.IsSignedIn);
			break;
		case MainMenuSelectable.DisableMode.IfTouchControl:
			disable = profile.TouchControlMode == GlobalProfile.TouchMode.Off;
			break;
		case MainMenuSelectable.DisableMode.IfNoDebug:
			disable = !profile.EnableDebug;
			break;
		}
		return disable != selectable.ReverseDisable;
	}

	/// <summary>
	/// The first space-separated word picks the action; goto, play and delete read a second word, a
	/// layer name or a slot number. The progress sound plays for every command accepted, including
	/// unknown ones, which then do nothing. A missing second word throws from parts[1], and a
	/// non-number throws from int.Parse.
	/// </summary>
	public static void RunCommand(string command, GameObject sender)
	{
		if (instance.busy)
		{
			return;
		}
		MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);

		string[] parts = command.Split(' ');
		switch (parts[0].Trim())
		{
		case "goto":
			MainMenuLayer next = instance.FindLayer(parts[1].Trim());
			// Pushed before switching so back returns here.
			instance.previousLayers.Add(instance.currentLayer);
			instance.Layer = next;
			break;
		case "back":
			// Leaving a layer keeps the options set on it.
			instance.profileManager.SaveGlobal();
			// With an empty stack, back only saves.
			if (instance.previousLayers.Count > 0)
			{
				MainMenuLayer previous = instance.previousLayers[instance.previousLayers.Count - 1];
				instance.previousLayers.RemoveAt(instance.previousLayers.Count - 1);
				instance.Layer = previous;
			}
			break;
		case "play":
			instance.StartCoroutine(instance.Play(int.Parse(parts[1].Trim())));
			break;
		case "delete":
			// After deleting, the current layer is cast to SelectSaveLayer to refresh its slots;
			// on any other layer the cast throws.
			instance.profileManager.ProFileInterface.Delete(new Profile(int.Parse(parts[1].Trim()), instance.GetCurrentGlobalProfile()));
			((SelectSaveLayer)instance.currentLayer).CheckSaves();
			break;
		case "cards":
			instance.ShowCards();
			break;
		case "time":
			instance.GetCurrentGlobalProfile().DisplayTime = !instance.GetCurrentGlobalProfile().DisplayTime;
			break;
		case "leaderboards":
			SteamLeaderboards.ShowLeaderboards();
			break;
		case "achievements":
			SteamLeaderboards.ShowAchievements();
			break;
		// The rows that depend on the sign-in show anew.
		case "signin":
			AndroidGPGPluginGet.Plugin.signIn();
			instance.Layer = instance.currentLayer;
			break;
		case "signout":
			AndroidGPGPluginGet.Plugin.signOut();
			instance.Layer = instance.currentLayer;
			break;
		case "quit":
			instance.profileManager.SaveGlobal();
			Application.Quit();
			break;
		}
	}

	/// <summary>
	/// Absolute values are rounded to one decimal: 0.46 becomes 4.6, rounds to 5, and gives 0.5.
	/// Relative steps are added as given, with no rounding or clamping here. Unknown first words do
	/// nothing.
	/// </summary>
	static void ChangeValue(string command, float value, bool absolute)
	{
		string[] parts = command.Split(' ');

		if (absolute)
		{
			value = Mathf.Round(value * 10f) / 10f;
		}

		switch (parts[0].Trim())
		{
		case "sound":
			AudioManager.SoundMultiplier = absolute ? value : AudioManager.SoundMultiplier + value;
			break;
		case "music":
			MusicPlayer.MusicMultiplier = absolute ? value : MusicPlayer.MusicMultiplier + value;
			break;
		}
	}

	public static void Increase(string command)
	{
		ChangeValue(command, 0.1f, false);
	}

	public static void Decrease(string command)
	{
		ChangeValue(command, -0.1f, false);
	}

	public static void SetPercent(string command, float percent)
	{
		ChangeValue(command, percent, true);
	}

	/// <summary>
	/// Matches on GameObject name and returns the first hit; an unknown name throws, so a goto
	/// target must be in _layers.
	/// </summary>
	private MainMenuLayer FindLayer(string name)
	{
		foreach (MainMenuLayer layer in _layers)
		{
			if (layer.gameObject.name == name)
			{
				return layer;
			}
		}
		throw new System.ArgumentException("No main menu layer named " + name);
	}

	/// <summary>
	/// Does nothing when no cards are owned. Otherwise it hides the layer without using the Layer
	/// setter, so currentLayer stays the same and CardsDone, the card screen's callback, can show
	/// it again.
	/// </summary>
	private void ShowCards()
	{
		List<int> cards = new List<int>(GetCurrentGlobalProfile().OwnedCards);
		if (cards.Count == 0)
		{
			return;
		}
		busy = true;
		currentLayer.End();
		Misc.SetActiveRecursively(currentLayer.gameObject, false);
		_cardScreen.Activate(cards, CardsDone);
	}

	private void CardsDone()
	{
		busy = false;
		Misc.SetActiveRecursively(currentLayer.gameObject, true);
		currentLayer.Begin(this);
	}

	/// <summary>
	/// The layer is not restarted and busy stays set, because PlaySlot ends by loading another
	/// scene.
	/// </summary>
	private IEnumerator Play(int slot)
	{
		busy = true;
		currentLayer.End();
		yield return PlaySlot(profileManager, slot);
	}

	// A slot that holds a save that loads is loaded, any other starts a new game; then the World scene loads.
	public static IEnumerator PlaySlot(ProfileManager profileManager, int slot)
	{
		ProfileManager.SelectedSaveIndex = slot;

		Profile check = new Profile(slot, profileManager.GlobalProfile);
		SelectSaveLayer.SaveFileCheck result;
		profileManager.ProFileInterface.FastCheck(check, out result);
		// Loads only if a save exists, the checked profile's current room has a zone ID, and the
		// debug constant does not force a new save file.
		bool load = result.Exists && check.CurrentRoom.ZoneID != null && !Core.Constants.LocalDebug.AlwaysNewSaveFile;
		if (!load)
		{
			profileManager.ForceReset();
		}
		profileManager.Restart();
		// When loading, waits one frame at a time until the active profile's room has a zone ID.
		while (load && profileManager.ActiveProfile.CurrentRoom.ZoneID == null)
		{
			yield return null;
		}
		Application.LoadLevel("World");
	}
}
