/*
 * Runs the in-game pause menu. It opens from the Pause button, the Ouya menu key or the Steam
 * overlay flag, and each frame it passes input to the current PauseMenuLayer, which is picked by
 * indexing `layers` with the Layer enum. Switching layers ends and hides the old layer before it
 * shows and begins the new one, and `_NUM` means no layer is showing. Menu items send text
 * commands through RunCommand and value steps through Increase, Decrease and SetPercent. A static
 * list of lock ids blocks opening while any id is held. The static members reach the scene object
 * through `instance`, so Awake must run before Show, Hide or Reset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Coroutines;
using Core.Utility;
using World;


public class PauseMenuController : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake. Every static member that touches the scene dereferences it.
	/// </summary>
	static PauseMenuController instance = null;

	/// <summary>
	/// Ids that currently block pausing. LockPausing ignores duplicates, so a single UnlockPausing
	/// call releases an id.
	/// </summary>
	static List<string> deactivatePause = new List<string>();

	
	
	[SerializeField]
	private PauseMenuLayer[] layers;
	
	[SerializeField]
	private CardInfoScreen _cardScreen;
	
	[SerializeField]
	private ControlHelpScreen _controlHelpScreen;
	
	[SerializeField]
	private TextMesh _textMesh;
	
	/// <summary>
	/// `_NUM` doubles as "no layer shown". It is never used to index `layers`, because the setter
	/// checks for it first.
	/// </summary>
	PauseMenuLayer.Layer currentLayer = PauseMenuLayer.Layer._NUM;
	public PauseMenuLayer.Layer Layer
	{
		get
		{
			return currentLayer;
		}
		// The old layer is ended before `currentLayer` changes, because ActualLayer reads
		// `currentLayer`; swapping the order would end the new layer instead of the old one.
		set
		{
			if (currentLayer != PauseMenuLayer.Layer._NUM)
			{
				// Shutdown current layer.
				ActualLayer.End();
				Misc.SetActiveRecursively(ActualLayer.gameObject, false);
			}
			
			currentLayer = value;
			
			if (currentLayer != PauseMenuLayer.Layer._NUM)
			{
				// Start new layer.
				Misc.SetActiveRecursively(ActualLayer.gameObject, true);
				ActualLayer.Begin(this);
			}
		}
	}


	public PauseMenuLayer ActualLayer
	{
		get
		{
			// Relies on `layers` being ordered like the enum, e.g. Options (1) maps to layers[1].
			return layers[(int)currentLayer];
		}
	}

	/// <summary>
	/// Seconds left in the grace window after closing. Hide and Reset set it to 0.1 and Update
	/// counts it down.
	/// </summary>
	float leftCounter;
	/// <summary>
	/// Stays true for about 0.1 s after Hide or Reset.
	/// </summary>
	public static bool JustLeftPauseMenu
	{
		get
		{
			return instance.leftCounter > 0f;
		}
	}

	#region Lock & Open

	public static bool IsShowing
	{
		get;
		private set;
	}

	static bool CanPause
	{
		get
		{
			return deactivatePause.Count == 0;
		}
	}

	/// <summary>
	/// Cleared at the end of every Update, so one true value can cause at most one Show.
	/// </summary>
	bool SteamOverlayPause
	{
		get; set;
	}
	
	public static void LockPausing(string id)
	{
		if (deactivatePause.Contains(id) == true)
		{
			return;
		}
		
		deactivatePause.Add(id);
	}
	
	public static void UnlockPausing(string id)
	{
		if (deactivatePause.Contains(id) == true)
		{
			deactivatePause.Remove(id);
		}
	}
	
	/// <summary>
	/// The setter call runs while `currentLayer` is already `_NUM`, so it does nothing and does not
	/// need `instance`. The lock list is static and survives scene loads, so it is emptied here.
	/// </summary>
	void Awake()
	{
		// Start with an empty layer.
		Layer = PauseMenuLayer.Layer._NUM;
		
		instance = this;
		
		_cardScreen.Deactivate();
		
		deactivatePause.Clear();
		
		// The back button opens the menu. Show then pushes OnBack on top of this, and Hide pops it
		// again.
		BackButton.PushBackAction(Show);
	}
	
	void OnDestroy()
	{
		BackButton.PopBackAction(Show);
		BackButton.PopBackAction(OnBack);
	}
	
	public static void Show()
	{
		// Already paused on the menu update layer, so the menu is not opened a second time.
		if (Core.UpdateManager.GetPause(Core.UpdateLayer.Menu) == true)
		{
			return;
		}
		
		Services.Player.StopFingMoving();
		
		IsShowing = true;
		Pauser.PauseMenu();
		
		instance.Layer = PauseMenuLayer.Layer.Start;
		
		instance._cardScreen.Deactivate();
		
		Services.HUD.ShowCoinPause();

		BackButton.PushBackAction(instance.OnBack);
	}
	
	public static void Hide()
	{
		IsShowing = false;
		instance.Layer = PauseMenuLayer.Layer._NUM;
		// Starts the grace window that JustLeftPauseMenu reports.
		instance.leftCounter = 0.1f;
		
		Pauser.Game();
		
		Services.HUD.HideCoinPause();
		
		BackButton.PopBackAction(instance.OnBack);
	}

	/// <summary>
	/// Does nothing at all while the player ignores room restarts. Otherwise it closes the menu the
	/// way Hide does and then schedules the room restart.
	/// </summary>
	public static void Reset()
	{
		if (Services.Player.IgnoreRestartRoom == true)
		{
			return;
		}

		IsShowing = false;
		instance.Layer = PauseMenuLayer.Layer._NUM;
		instance.leftCounter = 0.1f;
		
		Pauser.Game();

		Services.HUD.HideCoinPause();
		
		BackButton.PopBackAction(instance.OnBack);
		
		Services.CoroutineManager.StartCoroutine(instance.ResetSoon());
	}

	/// <summary>
	/// Waits two frames, so RestartRoom runs after the menu has closed and the game has been
	/// unpaused.
	/// </summary>
	IEnumerator ResetSoon()
	{
		yield return null;
		yield return null;

		Services.World.RestartRoom();
	}
	
	/// <summary>
	/// Copies the owned card indices, sorts them ascending and maps each to a CardItem, then opens
	/// the card screen on the first one. The layer is ended and hidden, but `currentLayer` is kept
	/// so CardsDone can begin it again. With no cards, nothing happens.
	/// </summary>
	void ShowCards()
	{
		List<int> cards = new List<int>(Services.ProfileManager.ActiveProfile.OwnedCards);

		if (cards.Count > 0)
		{
			ActualLayer.End();
			Misc.SetActiveRecursively(ActualLayer.gameObject, false);

			List <CardItem> itemCards = new List<CardItem>();

			cards.Sort();

			foreach (int index in cards)
			{
				itemCards.Add(Services.CardHolder.GetCardForIndex(index));
			}

			_cardScreen.Activate(Services.CardHolder, itemCards[0], itemCards, CardsDone);
		}
	}

	void CardsDone()
	{
		Misc.SetActiveRecursively(ActualLayer.gameObject, true);
		ActualLayer.Begin(this);
	}

	/// <summary>
	/// Like ShowCards, the current layer is suspended rather than switched, so ControlHelpDone can
	/// restore it.
	/// </summary>
	void ShowControlHelp()
	{
		ActualLayer.End();
		Misc.SetActiveRecursively(ActualLayer.gameObject, false);

		_controlHelpScreen.Show(ControlHelpDone);
	}
	
	void ControlHelpDone()
	{
		Misc.SetActiveRecursively(ActualLayer.gameObject, true);
		ActualLayer.Begin(this);
	}
	#endregion

	#region Update

	/// <summary>
	/// Opens the menu under the same conditions as the opening branch in Update.
	/// </summary>
	public void OuyaOnPause()
	{
		Debug.Log("PAAAAAUUUUUSSEEEE!");

		if (_cardScreen.Active == false &&
		    currentLayer == PauseMenuLayer.Layer._NUM &&
		    CanPause == true &&
		    Input.Manager.CurrentLayer == Input.Layer.Menu)
		{
			Show();
		}
	}

	/// <summary>
	/// While the card screen is active, the menu neither opens nor ticks. When a layer is showing,
	/// a Pause press runs that layer's escape instead of ticking it for that frame.
	/// </summary>
	void Update()
	{
		if (leftCounter > 0f)
		{
			leftCounter -= Time.deltaTime;
		}
		
		// Enter pause menu.
		if (_cardScreen.Active == false)
		{
			if (currentLayer == PauseMenuLayer.Layer._NUM)
			{
				if (CanPause == true && Input.Manager.CurrentLayer == Input.Layer.Menu)
				{
					// Special case for Ouya.
					if (Platform.IsOuya == true && Application.isEditor == false)
					{
						if (UnityEngine.Input.GetKeyDown(KeyCode.Menu) == true)
						{
							Show();
						}
					}
					else if (UnityEngine.Input.GetButtonDown("Pause") == true || (SteamOverlayPause == true))
					{
						Show();
					}
				}
			}
			else
			{
				if (Input.Manager.CurrentLayer == Input.Layer.Menu && UnityEngine.Input.GetButtonDown("Pause") == true)
				{
					layers[(int)currentLayer].Escape();
				}
				else
				{
					layers[(int)currentLayer].Tick();
				}
			}
		}
		
		// The Hours component wraps at a day, e.g. 90061 seconds (1 day, 1:01:01) is shown as
		// "01:01:01".
		TimeSpan playedTime = TimeSpan.FromSeconds(Services.ProfileManager.ActiveProfile.SecondsPlayed);
		
		_textMesh.text = string.Format("{0}:{1}:{2}", playedTime.Hours.ToString("00"), playedTime.Minutes.ToString("00"), playedTime.Seconds.ToString("00"));
		
		SteamOverlayPause = false;
	}
	
	void OnBack()
	{
		if (currentLayer != PauseMenuLayer.Layer._NUM)
		{
			layers[(int)currentLayer].Escape();
		}
	}

	#endregion

	#region Command

	/// <summary>
	/// Returns true when the item should be hidden. IfNoTouchControl items hide while any touch
	/// mode is on, and IfTouchControl items hide while touch is Off.
	/// </summary>
	public bool CheckSelectableForDisable(PauseMenuSelectable selectable)
	{
		MainMenuSelectable.DisableMode mode = selectable.DisableMode;
		
		if (mode == MainMenuSelectable.DisableMode.IfNoTouchControl &&
		    Services.ProfileManager.GlobalProfile.TouchControlMode != GlobalProfile.TouchMode.Off)
		{
			return true;
		}
		
		if (mode == MainMenuSelectable.DisableMode.IfTouchControl &&
		    Services.ProfileManager.GlobalProfile.TouchControlMode == GlobalProfile.TouchMode.Off)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The first space-separated word picks the action, and an unknown word only plays the progress
	/// sound. "goto" reads its second word as a Layer name, e.g. "goto Options". Enum.Parse throws
	/// on a name that is not in the enum, and the array index throws when the second word is
	/// absent.
	/// </summary>
	public static void RunCommand(string command)
	{
		MenuSounds.Play(MenuSounds.ProgressSound, AudioManager.Listener.GetComponent<Camera>());
		
		string[] parts = command.Split(' ');
		
		switch (parts[0].Trim())
		{
		case "buy":
			Hide();
			Pauser.Game();
			break;
		case "goto":
			instance.Layer = (PauseMenuLayer.Layer)Enum.Parse(typeof(PauseMenuLayer.Layer), parts[1].Trim());
			break;
		case "resume":
			Hide();
			break;
		case "showcards":
			instance.ShowCards();
			break;
		case "controlhelp":
			instance.ShowControlHelp();
			break;
		// Saves the profile, destroys the named persistent objects, then loads the intro scene.
		case "quit":
			// Force hide.
			IsShowing = false;
			Pauser.Game();
			
			Services.ProfileManager.SaveActive(true, false);
			
			MechaItan.ResetPhase();


			GameObject.Destroy(GameObject.Find("Services"));
			GameObject.Destroy(GameObject.Find("Rendering"));
			GameObject.Destroy(GameObject.Find("Player(Clone)"));

			Application.LoadLevel("Intro05");
			break;
		case "reset":
			Reset();
			break;
		case "time":
			GlobalProfile.Instance.DisplayTime = !GlobalProfile.Instance.DisplayTime;
			Services.HUDCamera.TimeDisplayer = GlobalProfile.Instance.DisplayTime;
			break;
		// Off becomes TouchIcons and any other mode becomes TouchScreen, so this command never
		// turns touch off. The current layer is then restarted so that Begin re-runs
		// CheckSelectableForDisable with the new mode.
		case "touchmove":
			if (GlobalProfile.Instance.TouchControlMode == GlobalProfile.TouchMode.Off)
			{
				GlobalProfile.Instance.TouchControlMode = GlobalProfile.TouchMode.TouchIcons;
			}
			else
			{
				GlobalProfile.Instance.TouchControlMode = GlobalProfile.TouchMode.TouchScreen;
			}
			
			instance.ActualLayer.End();
			Misc.SetActiveRecursively(instance.ActualLayer.gameObject, true);
			instance.ActualLayer.Begin(instance);
			break;
		}
	}
	
	/// <summary>
	/// Absolute values are rounded to the nearest tenth, e.g. 0.47 becomes 0.5. Relative steps are
	/// added unrounded, and nothing here clamps the result. A command that matches none of the
	/// cases changes nothing.
	/// </summary>
	static void ChangeValue(string command, float value, bool absolute)
	{
		string[] parts = command.Split(' ');
		
		if (absolute == true)
		{
			value = Mathf.Round(value * 10f) / 10f;
		}
		
		switch (parts[0].Trim())
		{
		case "sound":
			if (absolute == true)
			{
				AudioManager.SoundMultiplier = value;
			}
			else
			{
				AudioManager.SoundMultiplier += value;
			}
			break;
		case "music":
			if (absolute == true)
			{
				MusicPlayer.MusicMultiplier = value;
			}
			else
			{
				MusicPlayer.MusicMultiplier += value;
			}
			break;
		case "dpadscale":
			if (absolute == true)
			{
				Services.ProfileManager.GlobalProfile.DPadScale = value;
			}
			else
			{
				Services.ProfileManager.GlobalProfile.DPadScale += value;
			}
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
	#endregion
}
