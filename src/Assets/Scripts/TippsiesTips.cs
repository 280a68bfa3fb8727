using UnityEngine;

using Core;
using Input;
using World;
using World.Interfaces;

/// <summary>
/// Context tip overlay. Begin and End must be called in pairs: End undoes the pause lock, map lock,
/// input bindings, hidden HUD elements, pause and back action that Begin set up.
/// </summary>
public class TippsiesTips : MonoBehaviour, IWorldObject
{
	[SerializeField]
	private PackedSprite _screen;
	[SerializeField]
	private PackedSprite _tippsie;
	[SerializeField]
	private PackedSprite _title;
	[SerializeField]
	private TextMesh _textMesh;
	[SerializeField]
	private ConfigText _text;

	private Vector3 startPosition;
	bool isInitialized;

	public bool Visible
	{
		// True only when all four parts are active, so a partly shown overlay counts as hidden and
		// the transition handlers will not call End for it.
		get { return _title.gameObject.active && _screen.gameObject.active && _tippsie.gameObject.active && _textMesh.gameObject.active; }
		set
		{
			_title.gameObject.active = value;
			_textMesh.gameObject.active = value;
			_tippsie.gameObject.active = value;
			_screen.gameObject.active = value;
		}
	}
	public Profile Profile
	{
		get { return Services.ProfileManager.ActiveProfile; }
	}
	public bool IsLocked
	{
		get;
		set;
	}

	public void Start()
	{
		Visible = false;
	}

	void Update()
	{
		// Registration waits until Services.World exists, retrying each frame. The flag stops the
		// object from being added twice.
		if (!isInitialized && Services.World != null)
		{
			Services.World.AddObject(this);
			isInitialized = true;
		}
	}

	public void Begin()
	{
		// Add lock pausing.
		PauseMenuController.LockPausing("tippsie");

		// Lock the map (only use one at a time)
		Services.HUD.Map.IsLocked = true;

		// Stop player from moving
		Services.Player.StopFingMoving();

		// Add bindings for desired input actions.
		Input.Manager.Bind("Tippsie", SkipInput, Layer.Menu);
		Input.Manager.BindMouse(MouseInput, Layer.Menu, 5);
		// Reset so that a left-button release is only honoured after a fresh press made while the
		// tip is open.
		mouseDown = false;

		// Hide other HUD elements.
		Services.HUD.HidePaper();
		Services.HUD.HideTools();
		Services.HUD.HideTippsie();
		Services.HUD.HideMapIcon();

		// Show drunk tip.
		Visible = true;
		_title.PlayAnim("Title");
		_screen.PlayAnim("Screen");
		_tippsie.PlayAnim("Drunk");

		// Set tip.
		_text.String = GetTip();
		_textMesh.font.material.color = Color.black;

		// Move textmesh up to be centered on the screen
		startPosition = _textMesh.transform.localPosition;
		_textMesh.transform.localPosition = startPosition + new Vector3(0.0f, 1.75f, 0.0f);

		// Stop blinking tippsie
		Services.HUD.BlinkTippsie = false;

		// PAUSE!
		Pauser.Tippsie();

		// Play sound.
		MenuSounds.Play(MenuSounds.BrowseSound, AudioManager.Listener.GetComponent<Camera>());

		// Push back action that will hide the tip when back is pressed.
		BackButton.PushBackAction(End);
	}

	/// <summary>
	/// Only valid after Begin. It pops the back action and removes the bindings that Begin pushed.
	/// </summary>
	public void End()
	{
		// Pop back button function.
		BackButton.PopBackAction(End);

		// Play sound.
		MenuSounds.Play(MenuSounds.BackSound, AudioManager.Listener.GetComponent<Camera>());

		// Unpause all of the things.
		Pauser.Game();

		// Restore text message position
		_textMesh.transform.localPosition = startPosition;

		// Hide drunk tip.
		Visible = false;

		// Remove bindings

		Input.Manager.Unbind("Tippsie", SkipInput);
		Input.Manager.UnbindMouse(MouseInput);

		// Show other HUD elements.
		Services.HUD.ShowPaper();
		Services.HUD.ShowTools();
		Services.HUD.ShowTippsie();
		Services.HUD.ShowMapIcon();

		Services.HUD.Map.IsLocked = false;

		// Remove pause lock.
		PauseMenuController.UnlockPausing("tippsie");
	}

	// Input handling.
	private void SkipInput(InputAction action)
	{
		// Only the press closes the tip. Other actions on the binding are ignored.
		switch (action)
		{
			case InputAction.Pressed:
				End();
				break;
		}
	}

	bool mouseDown;
	private bool MouseInput(MouseMode mode, Vector2 position)
	{
		if (mode == MouseMode.Left)
		{
			// Record mouse down event.
			mouseDown = true;
		}
		else if (mode == MouseMode.LeftUp && mouseDown)
		{
			End();
		}

		// Returns true for every mode, including the ones it ignores.
		return true;
	}

	// Tip for a boss that is alive.
	string GetAliveBossString(Enemy boss)
	{
		if (boss is TheRuby)
			return "TippsieFireBoss";

		if (boss is TheLichousTurnip)
			return "TippsieIceBoss";

		if (boss is DeerJenny)
			return "TippsiePortalBoss";

		if (boss is Fishbunjin)
			return "TippsieFishbunjin";

		if (boss is MechaItan)
		{
			var phase = (boss as MechaItan).CurrentPhase;
			if (phase != MechaItan.Phases.Num)
				return "TippsieCastleBossPhase" + phase;
		}

		// Null lets GetTip fall through to the zone and progress tips.
		return null;
	}

	// Tip for a boss that is dead.
	string GetDeadBossString(Enemy boss)
	{
		if (boss is TheRuby)
			return "TippsieInFireTempleCompleted";

		if (boss is TheLichousTurnip)
			return "TippsieInIceTempleCompleted";

		if (boss is DeerJenny)
			return "TippsieInPortalTempleCompleted";

		// Fishbunjin gives the same key whether it is alive or dead.
		if (boss is Fishbunjin)
			return "TippsieFishbunjin";

		if (boss is MechaItan)
		{
			// A dead MechaItan gives a tip only until the artifact is collected. After that GetTip
			// falls through.
			if (!Services.ProfileManager.ActiveProfile.GotArtifact.Value)
				return "TippsieJustBeforeArtifact";
		}
		return null;
	}

	// Check whether the boss in the room is still alive -- we know there can only be max
	// one boss in the room at a time.
	string GetBossString()
	{
		Enemy boss = CurrentBoss;
		if (boss == null)
			return null;

		if (boss.IsAlive)
			return GetAliveBossString(boss);
		else
			return GetDeadBossString(boss);
	}

	// Check for any boss in the room.  Should only ever be one, and so
	// return the first one now.
	private Enemy CurrentBoss
	{
		get
		{
			// Scans every loaded, active Enemy on each call. If there were several bosses, which
			// one is found first is not defined.
			var bosses = FindObjectsOfType(typeof(Enemy));
			foreach (var boss in bosses)
			{
				if (boss is IBoss)
					return boss as Enemy;
			}
			return null;
		}
	}

	// Points to skip on the spooky cave type.
	private static Core.Point[] notSpookyRooms = {
		new Core.Point(4,4), // Spooky cave in WEST with no enemies.
		new Core.Point(4,2), // Spooky cave in WEST with no enemies.
		new Core.Point(2,3), // Doorway between SPOOKYCAVE and SPOOKYCAVE2
		new Core.Point(0,2), // Doorway between SWAMP and SWAMP_NECRO
		new Core.Point(6,4), // Invisible doorway between CAVE and SPOOKYCAVE2
	};

	// Return false if not valid in this room.
	private static bool GetSpookyCaveString(Core.Point room, out string result)
	{
		// Check for points in the skip list.
		foreach (var p in notSpookyRooms)
		{
			if (room == p)
			{
				result = null;
				return false;
			}
		}

		// Check for the room in SPOOKYCAVE that has a door below.
		if (room.X == 4 && room.Y == 3)
			result = "TippsieCrypt2";
		else
			result = "TippsieCrypt";

		return true;
	}


	// Pick a tip that is appropriate for where we are in the game progression
	private string GetTip()
	{
		// Boss check...
		var bossTip = GetBossString();
		// Boss tips take priority over every zone and progress tip.
		if (!string.IsNullOrEmpty(bossTip))
			return bossTip;

		string zone = ProgressionTracker.CurrentZone;
		if (zone == "CASTLE" || zone == "MAINPATH" || zone == "EASTERN" || zone == "WESTERN" || zone == "SWAMP")
		{
			// In these zones, artifact progress outranks all of the later checks, including the
			// tutorial ones.
			if (Profile.DefeatedCastleBoss.Value && !Profile.GotArtifact.Value)
				return "TippsieDefeatedCastleBossBeforeArtifact";

			if (Profile.GotArtifact.Value)
				return "TippsieAfterGettingArtifactNotInMaster";
		}

		// Where we are...
		string result;
		// Rooms in the skip list fall through and reach TippsieHiddenSwamp only if no tutorial
		// check below matches first.
		if (zone == "HIDDENSWAMP" && GetSpookyCaveString(ProgressionTracker.CurrentRoom, out result))
			return result;

		// The tutorial checks apply to every zone that was not already handled above.
		if (!Profile.EnteredTutorial.Value)
			return "TippsieBeforeTutorial";

		if (!Profile.CompletedTutorial.Value)
			return "TippsieDuringTutorial";

		if (zone == "TUTORIAL")
		{
			if (!Profile.EnteredCastle.Value)
				return "TippsieDuringTutorial";
		}

		if (zone == "MAINPATH")
		{
			//so you never get this tip after you are in the castle for the first time
			if (!Profile.EnteredCastle.Value)
				return "TippsieAfterTutorial";
		}

		if (zone == "MAINPATH" && Profile.EnteredCastle.Value && !Profile.AnyChestOpen)
			return "TippsieGetBackInCastle";

		if (zone == "CAVE")
			return "TippsieCave";

		if (zone == "HIDDENWEST")
			return "TippsieHiddenWest";

		if (zone == "HIDDENEAST")
			return "TippsieHiddenEast";

		if (zone == "HIDDENSWAMP")
			return "TippsieHiddenSwamp";

		// The 200 gold threshold splits the two Itan tips. 199 gold gives this one, while 200 gold
		// reaches the can-buy check below unless a check in between matches first.
		if (!Profile.AnyWeaponBought && Profile.VisitedItan.Value && Profile.Gold < 200)
			return "TippsieVisitedItanCantBuy";

		if (zone == "CASTLE" && !Profile.AnyActiveWarp && Profile.EnteredCastle.Value)
			return "TippsieEnteredCastleNoPortal";

		if (!Profile.UsedWarp.Value && Profile.AnyChestOpen)
			return "TippsieOpenedPortalNotUsedYet";

		if (zone == "MAINPATH" && Profile.UsedWarp.Value && Profile.AnyChestOpen && !Profile.AnyWeaponBought)
			return "TippsieFirstPortalUsed";

		if (zone == "CASTLE" && Profile.UsedWarp.Value && Profile.AnyChestOpen && !Profile.AnyWeaponBought)
			return "TippsieOpenedPortalNotUsedYet";

		if (!Profile.AnyWeaponBought && Profile.VisitedItan.Value && Profile.Gold >= 200)
			return "TippsieVisitedItanCanBuy";

		if (zone == "MAINPATH" && Profile.AnyWeaponBought && !Profile.AllWeaponsBought && !Profile.MoneyForAnotherWeapon)
			return "Tippsie1or2ItemsNoMoneyForAnother";

		if (zone == "MAINPATH" && Profile.AnyWeaponBought && !Profile.AllWeaponsBought && Profile.MoneyForAnotherWeapon)
			return "Tippsie1or2ItemsMoneyForAnother";

		if (zone == "MAINPATH" && Profile.AllWeaponsBought)
			return "TippsieAllItemsOnMainPath";

		// Order matters here. Having money for another weapon is checked before the single-tool
		// and tool-pair tips, which all require not having enough money.
		if (zone == "CASTLE")
		{
			if (Profile.NumWeapons == 1 && Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithOneItemAndEnoughMoney";

			if (Profile.NumWeapons == 2 && Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithTwoItemsAndEnoughMoney";

			// With one weapon, LatestBoughtTool picks the tip. Any value other than FIRE, PORTAL
			// or ICE matches none of these.
			if (Profile.NumWeapons == 1 && Profile.LatestBoughtTool == "FIRE" && !Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithFireSwordNotEnoughMoney";

			if (Profile.NumWeapons == 1 && Profile.LatestBoughtTool == "PORTAL" && !Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithPortalWandNotEnoughMoney";

			if (Profile.NumWeapons == 1 && Profile.LatestBoughtTool == "ICE" && !Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithIceWandNotEnoughMoney";

			if (!Profile.AllWeaponsBought && Profile.FireSwordBought.Value && Profile.PortalWandBought.Value && !Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithFireAndPortalNotEnoughMoney";

			if (!Profile.AllWeaponsBought && Profile.FireSwordBought.Value && Profile.IceWandBought.Value && !Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithFireAndIceNotEnoughMoney";

			if (!Profile.AllWeaponsBought && Profile.PortalWandBought.Value && Profile.IceWandBought.Value && !Profile.MoneyForAnotherWeapon)
				return "TippsieInCastleWithPortalAndIceNotEnoughMoney";

			if (Profile.AllWeaponsBought)
				return "TippsieInCastleWithAllItems";
		}

		if (zone == "FIRE")
		{
			// A temple that is cleared while its item is still locked matches none of the three
			// branches, and the method goes on to the later zone checks.
			if (!Profile.FireSwordUnlocked.Value && !Profile.ClearedFireTemple.Value)
				return "TippsieInFireTemple";

			if (Profile.FireSwordUnlocked.Value && !Profile.ClearedFireTemple.Value)
				return "TippsieInFireTempleAfterItem";

			if (Profile.FireSwordUnlocked.Value && Profile.ClearedFireTemple.Value)
				return "TippsieInFireTempleCompleted";
		}
		if (zone == "PORTAL")
		{
			if (!Profile.PortalWandUnlocked.Value && !Profile.ClearedPortalTemple.Value)
				return "TippsieInPortalTemple";

			if (Profile.PortalWandUnlocked.Value && !Profile.ClearedPortalTemple.Value)
				return "TippsieInPortalTempleAfterItem";

			if (Profile.PortalWandUnlocked.Value && Profile.ClearedPortalTemple.Value)
				return "TippsieInPortalTempleCompleted";
		}
		if (zone == "ICE")
		{
			if (!Profile.IceWandUnlocked.Value && !Profile.ClearedIceTemple.Value)
				return "TippsieInIceTemple";

			if (Profile.IceWandUnlocked.Value && !Profile.ClearedIceTemple.Value)
				return "TippsieInIceTempleAfterItem";

			if (Profile.IceWandUnlocked.Value && Profile.ClearedIceTemple.Value)
				return "TippsieInIceTempleCompleted";
		}

		if (zone == "MASTER")
		{
			if (!Profile.CompletedMaster.Value && !Profile.AllWeaponsBought)
				return "TippsieInMasterWithoutAllItems";

			// This must come before the next check, which matches the same state without looking
			// at lost tools.
			if (!Profile.CompletedMaster.Value && Profile.AllWeaponsBought && (Profile.LostFireSword || Profile.LostIceWand || Profile.LostPortalWand))
				return "TippsieInMasterWithAllItemsLocked";

			if (!Profile.CompletedMaster.Value && Profile.AllWeaponsBought)
				return "TippsieInMasterWithAllItemsBeforeCompletion";

			if (Profile.CompletedMaster.Value)
				return "TippsieInMasterAfterCompletion";
		}

		if (zone == "WESTERN")
		{
			if (!Profile.ReturnedFromFireTemple.Value)
				return "TippsieInWesternOnTheWayBack";

			if (Profile.ReturnedFromFireTemple.Value)
				return "TippsieInWesternAfterGettingBack";
		}

		if (zone == "EASTERN")
		{
			if (!Profile.ReturnedFromPortalTemple.Value)
				return "TippsieInEasternOnTheWayBack";

			if (Profile.ReturnedFromPortalTemple.Value)
				return "TippsieInEasternAfterGettingBack";
		}

		if (zone == "SWAMP")
		{
			if (!Profile.ReturnedFromIceTemple.Value)
				return "TippsieInSwampOnTheWayBack";

			if (Profile.ReturnedFromIceTemple.Value)
				return "TippsieInSwampAfterGettingBack";
		}

		// Fallback key when no rule matched.
		return "TippsieInvalid";

	}

	#region I_WORLD_OBJECT
	/// <summary>
	/// Any transition closes an open tip first, so the pause, bindings and HUD are restored.
	/// IsLocked then stays set until the matching end callback.
	/// </summary>
	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		if (Visible)
			End();

		IsLocked = true;
	}

	public void PreRoomTransitionTick(float f) { }

	public void PreRoomTransitionEnd()
	{
		IsLocked = false;
	}

	public void RoomTransitionBegin(ITransportationObject triggeredObject)
	{
		if (Visible)
			End();

		IsLocked = true;
	}

	public void RoomTransitionTick(float f) { }

	public void RoomTransitionEnd()
	{
		IsLocked = false;
	}

	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		if (Visible)
			End();

		IsLocked = true;
	}

	public void ZoneTransitionFadeOutTick(float f) { }

	public void ZoneTransitionFadeOutEnd() { }

	public void ZoneTransitionFadeInBegin() { }

	public void ZoneTransitionFadeInTick(float f) { }

	/// <summary>
	/// For zone transitions the lock is released here, not in the fade-in callbacks.
	/// </summary>
	public void ZoneTransitionEnd()
	{
		IsLocked = false;
	}
	#endregion
}
