/*
 * Holds one save slot's game state and moves it to and from an XML save document. The constructor
 * sets defaults and caches the scene's ProfileManager. Gameplay code records progress through the
 * mutators (OpenChest, ActivateWarp, UnlockTriggerInRoom, ExploreRoomPart, SetTimer) and reads it
 * back through the Is... queries. CompileXML is a coroutine that builds the document in steps.
 * While IsSaving is true, the mutators send new entries to a ProfileBuffer instead of the lists
 * being enumerated, and the static Tick later appends that buffer to the active profile. Load
 * reads the same element layout back, and Progress stores each flag with the SecondsPlayed at
 * which it was set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Core;
using UnityEngine;
using World.Interfaces;
using Utility = Core.Utility;
using World;
public class Profile : IProfile {
	/// <summary>
	/// Rebuilt by every CompileXML call and exposed through XML; it gets its root element only at
	/// the very end of that coroutine.
	/// </summary>
	private XmlDocument document;
	private XmlDeclaration declaration;
	private GlobalProfile globalProfile;
	/// <summary>
	/// Collects chests, triggers, rooms, warps and timers added while a save is compiling; Tick
	/// appends them to the profile once IsSaving is false again.
	/// </summary>
	private ProfileBuffer buffer = new ProfileBuffer();
	/// <summary>
	/// Watched state keyed by cutscene index; an index that was never set reads as not watched.
	/// </summary>
	private Dictionary<int, Progress> Cutscenes = new Dictionary<int, Progress>();
	/// <summary>
	/// Shared by the writing and reading code so both sides format and parse numbers and Progress
	/// text with the same culture.
	/// </summary>
	CultureInfo saveFileCultureInfo = Utility.Parsing.Culture;
	/// <summary>
	/// Starts with empty lists, 4 health and no paper pieces. Every Progress stays at its default
	/// (false at 0 seconds) until it is set or loaded. The static ProfileManager is looked up by
	/// GameObject name and replaced on every construction.
	/// </summary>
	public Profile (int index, GlobalProfile globalProfile) {
		this.globalProfile = globalProfile;
		Number = index;
		ProfileManager = UnityEngine.GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		Chests = new List<RoomVariable<bool>>();
		TriggersUnlocked = new List<RoomVariable<int>>();
		RoomsEntered = new List<RoomVariable<bool>>();
		ActiveWarps = new List<int>();
		Timers = new List<Timer>();
		CurrentHealth = 4;
		PaperPieces = 0;
	}
	public int Number { get; private set; }
	/// <summary>
	/// For example, Number 2 gives "save2.ittlesave".
	/// </summary>
	public string File { get { return "save" + Number + ".ittlesave"; } }
	/// <summary>
	/// Load rejects any file whose Version text parses to something other than this value.
	/// </summary>
	public SaveVersion Version { get { return SaveVersion.Version19; } }
	public DateTime DateTime { get; set; }
	/// <summary>
	/// Advanced only by Tick and overwritten by Load; Progress(bool) stamps new flags with it.
	/// </summary>
	public float SecondsPlayed { get; private set; }
	public List<Timer> Timers { get; private set; }
	int _paperPieces = 0;
	public int PaperPieces {
		get { return _paperPieces; }
		// Every assignment of 12 or more asks the global profile to unlock the achievement again,
		// including the assignment made by Load.
		set {
			_paperPieces = value;
			if (_paperPieces >= 12) {
				globalProfile.UnlockAchivement(Achivement.CrayonPumping);
			}
		}
	}
	public int Gold { get; set; }
	public int CurrentHealth { get; set; }
	public ItemSetups FirstSetup { get; set; }
	public RoomVariable<Core.Point> CurrentRoom { get; set; }
	public bool LostFireSword { get; set; }
	public bool LostPortalWand { get; set; }
	public bool LostIceWand { get; set; }

	/// <summary>
	/// Each flag holds whether the event happened and the SecondsPlayed at which it was set, and is
	/// saved as "Value:Seconds".
	/// </summary>
	public Progress EnteredTutorial { get; set; }
	public Progress CompletedTutorial { get; set; }
	public Progress EnteredCastle { get; set; }
	public Progress VisitedItan { get; set; }
	public Progress UsedWarp { get; set; }
	public Progress ClearedFireTemple { get; set; }
	public Progress ClearedPortalTemple { get; set; }
	public Progress ClearedIceTemple { get; set; }
	public Progress ReturnedFromFireTemple { get; set; }
	public Progress ReturnedFromPortalTemple { get; set; }
	public Progress ReturnedFromIceTemple { get; set; }
	public Progress DefeatedCastleBoss { get; set; }
	public Progress GotArtifact { get; set; }
	public Progress CompletedMaster { get; set; }
	public Progress FireSwordBought { get; set; }
	public Progress IceWandBought { get; set; }
	public Progress PortalWandBought { get; set; }
	public Progress FireSwordUnlocked { get; set; }
	public Progress IceWandUnlocked { get; set; }
	public Progress PortalWandUnlocked { get; set; }
	public Progress WesternGateOpen { get; set; }
	public Progress EasternGateOpen { get; set; }
	public Progress SwampGateOpen { get; set; }
	public bool IsCutsceneWatched (int index) {
		Progress value;
		if (Cutscenes.TryGetValue(index, out value))
			return value.Value;
		else
			return false;
	}
	public void SetCutsceneWatched (int index, bool value) {
		// Goes through Progress(bool), which reads the active profile's play time, so an active
		// profile must exist when this is called.
		Cutscenes[index] = new Progress(value);
	}
	public bool UnlockedGallery {
		get { return globalProfile.UnlockedGallery; }
	}
	public int NumMaps { get; set; }
	public int JennysKilled { get; set; }

	public List<RoomVariable<bool>> Chests { get; private set; }
	public List<RoomVariable<int>> TriggersUnlocked { get; private set; }
	public List<RoomVariable<bool>> RoomsEntered { get; private set; }
	public List<int> ActiveWarps { get; private set; }
	public List<int> OwnedCards { get { return globalProfile.OwnedCards; } }
	/// <summary>
	/// Only the Value of the bought flags counts here; their timestamps are ignored.
	/// </summary>
	public bool AnyWeaponBought { get { return FireSwordBought.Value || IceWandBought.Value || PortalWandBought.Value; } }
	public bool AllWeaponsBought { get { return FireSwordBought.Value && IceWandBought.Value && PortalWandBought.Value; } }
	public bool AnyActiveWarp {
		// Warp ids of 0 or below can be stored but are not counted as active here.
		get {
			foreach (int warp in ActiveWarps)
				if (warp > 0)
					return true;
			return false;
		}
	}
	/// <summary>
	/// OpenChest and Load only ever add opened chests, so any entry means a chest was opened.
	/// </summary>
	public bool AnyChestOpen { get { return Chests.Count > 0; } }

	/// <summary>
	/// Counts the unlocked flags, not the bought ones; for example, fire and ice unlocked gives 2.
	/// </summary>
	public int NumWeapons {
		get {
			int got = 0;
			if (FireSwordUnlocked.Value)
				got++;
			if (PortalWandUnlocked.Value)
				got++;
			if (IceWandUnlocked.Value)
				got++;
			return got;
		}
	}
	/// <summary>
	/// True if any weapon not yet bought is affordable at its price of 200, 300 or 400 gold. For
	/// example, 250 gold with only the fire sword bought gives false, because the other two cost
	/// more.
	/// </summary>
	public bool MoneyForAnotherWeapon {
		get {
			return !FireSwordBought.Value && Gold >= 200 ||
					!PortalWandBought.Value && Gold >= 300 ||
					!IceWandBought.Value && Gold >= 400;
		}
	}
	/// <summary>
	/// Picks the bought flag with the largest timestamp. Because the comparisons are strict, a tie
	/// keeps the earlier check (fire, then ice, then portal), and all timestamps at 0 give "NONE".
	/// For example, fire at 50s, ice at 120s and portal at 0 gives "ICE".
	/// </summary>
	public string LatestBoughtTool {
		get {
			float max = 0;
			string latestTool = "NONE";
			if (FireSwordBought.Seconds > max) {
				max = FireSwordBought.Seconds;
				latestTool = "FIRE";
			}
			if (IceWandBought.Seconds > max) {
				max = IceWandBought.Seconds;
				latestTool = "ICE";
			}
			if (PortalWandBought.Seconds > max) {
				max = PortalWandBought.Seconds;
				latestTool = "PORTAL";
			}
			return latestTool;
		}
	}
	public void UnlockCard (int card) {
		globalProfile.UnlockCard(card);
	}

	/// <value>The profile manager.</value>
	public static ProfileManager ProfileManager { get; private set; }
	/// <summary>
	/// Resolved through Services.ProfileManager, not through the static ProfileManager property
	/// that the constructor caches.
	/// </summary>
	public static Profile ActiveProfile { get { return Services.ProfileManager.ActiveProfile; } }

	/// <summary>
	/// Play time does not advance while the pause menu shows or the world camera is detached. The
	/// buffer is appended only when no save is running, so entries added mid-save reach the lists
	/// after CompileXML has finished enumerating them.
	/// </summary>
	public static void Tick() {
		// Update seconds played.
		if (!PauseMenuController.IsShowing && !Services.WorldCamera.IsDetached)
			Services.ProfileManager.ActiveProfile.SecondsPlayed += Constants.Elapsed;
		// Save buffer if not saving.
		if (!ActiveProfile.IsSaving && !ActiveProfile.buffer.IsEmpty)
			ActiveProfile.buffer.Append(ActiveProfile);
	}

	/// <summary>
	/// Reads the static ProfileManager, so every Profile instance reports the same saving state.
	/// </summary>
	public bool IsSaving { get { return ProfileManager.IsSaving; } }
	public XmlDocument XML { get { return document; } }
	public XmlDeclaration XMLDeclaration { get { return declaration; } }

	/// <summary>
	/// Runs as a coroutine: each yield suspends it until the caller resumes it, and a List throws
	/// if it changes while a foreach is enumerating it. That is why the mutators divert to the
	/// buffer while IsSaving is true. The caller must drive the enumerator to completion before the
	/// document is complete.
	/// </summary>
	public IEnumerator CompileXML () {
		document = new XmlDocument();
		// Version "1.0", with no encoding or standalone attribute.
		declaration = document.CreateXmlDeclaration("1.0", null, null);
		document.AppendChild(declaration);

		XmlElement root = document.CreateElement("IttleSave");
		{
			XmlElement profile = document.CreateElement("Profile");
			CreateElement(profile, "Number", Number.ToString(saveFileCultureInfo));
			CreateElement(profile, "Version", Version.ToString());
			CreateElement(profile, "DateTime", DateTime.ToString(saveFileCultureInfo));
			CreateElement(profile, "SecondsPlayed", SecondsPlayed.ToString(saveFileCultureInfo));
			root.AppendChild(profile);
		}
		{
			XmlElement timersRoot = document.CreateElement("Timers");
			foreach (Timer timer in Timers)
				CreateElement(timersRoot, timer.Zone, timer.Seconds.ToString(saveFileCultureInfo));
			root.AppendChild(timersRoot);
		}
		yield return null;

		{
			XmlElement ittle = document.CreateElement("Ittle");
			CreateElement(ittle, "PaperPieces", PaperPieces.ToString(saveFileCultureInfo));
			CreateElement(ittle, "Gold", Gold.ToString(saveFileCultureInfo));
			CreateElement(ittle, "CurrentHealth", CurrentHealth.ToString(saveFileCultureInfo));
			{
				XmlElement currentRoom = document.CreateElement("CurrentRoom");
				XmlElement zone = document.CreateElement("Zone");
					zone.InnerText = CurrentRoom.ZoneID.ToString(saveFileCultureInfo);
					currentRoom.AppendChild(zone);
				XmlElement floor = document.CreateElement("Floor");
					floor.InnerText = CurrentRoom.FloorIndex.ToString(saveFileCultureInfo);
					currentRoom.AppendChild(floor);
				XmlElement x = document.CreateElement("X");
					x.InnerText = CurrentRoom.RoomX.ToString(saveFileCultureInfo);
					currentRoom.AppendChild(x);
				XmlElement y = document.CreateElement("Y");
					y.InnerText = CurrentRoom.RoomY.ToString(saveFileCultureInfo);
					currentRoom.AppendChild(y);
				XmlElement tile = document.CreateElement("Tile");
					// Tile is written with its own ToString and read back by Core.Point.Parse, not
					// through saveFileCultureInfo.
					tile.InnerText = CurrentRoom.Value.ToString();
					currentRoom.AppendChild(tile);
				ittle.AppendChild(currentRoom);
			}
			CreateElement(ittle, "JennysKilled", JennysKilled.ToString(saveFileCultureInfo));
			{
				XmlElement progression = document.CreateElement("Progression");
				// Progress values are written as "Value:Seconds"; for example, "True:95.5" in a
				// culture that uses '.' for decimals.
				CreateElement(progression, "EnteredTutorial", EnteredTutorial.ToString(saveFileCultureInfo));
				CreateElement(progression, "CompletedTutorial", CompletedTutorial.ToString(saveFileCultureInfo));
				CreateElement(progression, "EnteredCastle", EnteredCastle.ToString(saveFileCultureInfo));
				CreateElement(progression, "VisitedItan", VisitedItan.ToString(saveFileCultureInfo));
				CreateElement(progression, "UsedWarp", UsedWarp.ToString(saveFileCultureInfo));
				CreateElement(progression, "ClearedFireTemple", ClearedFireTemple.ToString(saveFileCultureInfo));
				CreateElement(progression, "ClearedPortalTemple", ClearedPortalTemple.ToString(saveFileCultureInfo));
				CreateElement(progression, "ClearedIceTemple", ClearedIceTemple.ToString(saveFileCultureInfo));
				CreateElement(progression, "ReturnedFromFireTemple", ReturnedFromFireTemple.ToString(saveFileCultureInfo));
				CreateElement(progression, "ReturnedFromPortalTemple", ReturnedFromPortalTemple.ToString(saveFileCultureInfo));
				CreateElement(progression, "ReturnedFromIceTemple", ReturnedFromIceTemple.ToString(saveFileCultureInfo));
				CreateElement(progression, "DefeatedCastleBoss", DefeatedCastleBoss.ToString(saveFileCultureInfo));
				CreateElement(progression, "GotArtifact", GotArtifact.ToString(saveFileCultureInfo));
				CreateElement(progression, "CompletedMaster", CompletedMaster.ToString(saveFileCultureInfo));
				CreateElement(progression, "NumMaps", NumMaps.ToString(saveFileCultureInfo));
				CreateElement(progression, "WesternGateOpen", WesternGateOpen.ToString(saveFileCultureInfo));
				CreateElement(progression, "EasternGateOpen", EasternGateOpen.ToString(saveFileCultureInfo));
				CreateElement(progression, "SwampGateOpen", SwampGateOpen.ToString(saveFileCultureInfo));
				// Writes one Cut element per dictionary entry and stores the key in its index
				// attribute; the order follows dictionary enumeration.
				foreach (var pair in Cutscenes) {
					XmlElement cut = CreateElement(progression, "Cut", pair.Value.ToString(saveFileCultureInfo));
					cut.SetAttribute("index", pair.Key.ToString(saveFileCultureInfo));
				}
				ittle.AppendChild(progression);
			}
			{
				XmlElement tool = document.CreateElement("Tools");
				CreateElement(tool, "FireSwordBought", FireSwordBought.ToString(saveFileCultureInfo));
				CreateElement(tool, "IceWandBought", IceWandBought.ToString(saveFileCultureInfo));
				CreateElement(tool, "PortalWandBought", PortalWandBought.ToString(saveFileCultureInfo));
				CreateElement(tool, "FireSwordUnlocked", FireSwordUnlocked.ToString(saveFileCultureInfo));
				CreateElement(tool, "IceWandUnlocked", IceWandUnlocked.ToString(saveFileCultureInfo));
				CreateElement(tool, "PortalWandUnlocked", PortalWandUnlocked.ToString(saveFileCultureInfo));
				CreateElement(tool, "LostFireSword", LostFireSword.ToString(saveFileCultureInfo));
				CreateElement(tool, "LostPortalWand", LostPortalWand.ToString(saveFileCultureInfo));
				CreateElement(tool, "LostIceWand", LostIceWand.ToString(saveFileCultureInfo));
				ittle.AppendChild(tool);
			}
			root.AppendChild(ittle);
		}
		yield return null;

		{
			XmlElement chestsRoot = document.CreateElement("Chests");
			// Chest, trigger and room entries save only their location. Load restores chests and
			// rooms with Value true, while triggers also keep their id in Tag.
			foreach (RoomVariable<bool> room in Chests) {
				XmlElement element = document.CreateElement("Open");

				XmlElement zone = document.CreateElement("Zone");
				zone.InnerText = room.ZoneID.ToString(saveFileCultureInfo);
				element.AppendChild(zone);

				XmlElement floor = document.CreateElement("Floor");
				floor.InnerText = room.FloorIndex.ToString(saveFileCultureInfo);
				element.AppendChild(floor);

				XmlElement roomX = document.CreateElement("X");
				roomX.InnerText = room.RoomX.ToString(saveFileCultureInfo);
				element.AppendChild(roomX);

				XmlElement roomY = document.CreateElement("Y");
				roomY.InnerText = room.RoomY.ToString(saveFileCultureInfo);
				element.AppendChild(roomY);

				chestsRoot.AppendChild(element);
			}
			root.AppendChild(chestsRoot);
		}
		yield return null;

		{
			XmlElement triggersRoot = document.CreateElement("Triggers");
			int loopCounter = 0;
			foreach (RoomVariable<int> variable in TriggersUnlocked) {
				// The pre-increment makes the loop yield before the 40th, 80th and later entries,
				// so 100 triggers add two extra pauses inside this loop.
				if (++loopCounter % 40 == 0)
					yield return null;
				XmlElement element = document.CreateElement("Unlocked");

				XmlElement zone = document.CreateElement("Zone");
				zone.InnerText = variable.ZoneID.ToString(saveFileCultureInfo);
				element.AppendChild(zone);

				XmlElement floor = document.CreateElement("Floor");
				floor.InnerText = variable.FloorIndex.ToString(saveFileCultureInfo);
				element.AppendChild(floor);

				XmlElement roomX = document.CreateElement("X");
				roomX.InnerText = variable.RoomX.ToString(saveFileCultureInfo);
				element.AppendChild(roomX);

				XmlElement roomY = document.CreateElement("Y");
				roomY.InnerText = variable.RoomY.ToString(saveFileCultureInfo);
				element.AppendChild(roomY);

				XmlElement tag = document.CreateElement("Tag");
				tag.InnerText = variable.Value.ToString(saveFileCultureInfo);
				element.AppendChild(tag);

				triggersRoot.AppendChild(element);
			}
			root.AppendChild(triggersRoot);
		}
		yield return null;

		{
			XmlElement roomsRoot = document.CreateElement("Rooms");
			foreach (RoomVariable<bool> room in RoomsEntered) {
				XmlElement element = document.CreateElement("Explored");

				XmlElement zone = document.CreateElement("Zone");
				zone.InnerText = room.ZoneID.ToString(saveFileCultureInfo);
				element.AppendChild(zone);

				XmlElement floor = document.CreateElement("Floor");
				floor.InnerText = room.FloorIndex.ToString(saveFileCultureInfo);
				element.AppendChild(floor);

				XmlElement roomX = document.CreateElement("X");
				roomX.InnerText = room.RoomX.ToString(saveFileCultureInfo);
				element.AppendChild(roomX);

				XmlElement roomY = document.CreateElement("Y");
				roomY.InnerText = room.RoomY.ToString(saveFileCultureInfo);
				element.AppendChild(roomY);

				roomsRoot.AppendChild(element);
			}
			root.AppendChild(roomsRoot);
		}
		yield return null;

		{
			XmlElement warpsRoot = document.CreateElement("Warps");
			foreach (int warpID in ActiveWarps)
				CreateElement(warpsRoot, "Active", warpID.ToString());
			root.AppendChild(warpsRoot);
		}
		// Attaching the root last means XML holds only the declaration until every section has
		// been built.
		document.AppendChild(root);
	}
	/// <summary>
	/// Creates the tag under parent with the given text and returns it, so callers can add
	/// attributes, as the Cut entries do.
	/// </summary>
	private XmlElement CreateElement(XmlElement parent, string tag, string value) {
		XmlElement newElement = document.CreateElement(tag);
		newElement.InnerText = value;
		parent.AppendChild(newElement);
		return newElement;
	}

	/// <summary>
	/// Takes the first matching descendant for each section, so every element that CompileXML
	/// writes must be present. A missing element makes the lookup return null, and the following
	/// InnerText access throws. Chests, triggers, rooms and warps are added to the existing lists,
	/// and timers are merged by zone through SetTimer.
	/// </summary>
	public void Load (XmlDocument document, bool wasEncrypted = false) {
		XmlElement root = document.GetElementsByTagName("IttleSave")[0] as XmlElement;
		XmlElement profile = root.GetElementsByTagName("Profile")[0] as XmlElement;
		// Enum.Parse ignores case here; a different version logs a message and returns before any
		// field is assigned.
		if ((SaveVersion)Enum.Parse(typeof(SaveVersion), profile.GetElementsByTagName("Version")[0].InnerText, true) != Version) {
			UnityEngine.Debug.Log("Tried to load old save file format. This isn't allowed during development.");
			return;
		}
		Number = int.Parse(profile.GetElementsByTagName("Number")[0].InnerText, saveFileCultureInfo);
		DateTime = DateTime.Parse(profile.GetElementsByTagName("DateTime")[0].InnerText, saveFileCultureInfo);
		SecondsPlayed = float.Parse(profile.GetElementsByTagName("SecondsPlayed")[0].InnerText, saveFileCultureInfo);
		// When the platform flag is set and the file was not encrypted, the loaded play time is
		// raised to at least GlobalProfile.lowestUnencryptedTime.
		if (Platform.IsSteam && !wasEncrypted) {
			if (SecondsPlayed < GlobalProfile.lowestUnencryptedTime)
				SecondsPlayed = GlobalProfile.lowestUnencryptedTime;
		}
		XmlElement timersRoot = root.GetElementsByTagName("Timers")[0] as XmlElement;
		foreach (XmlNode timerNode in timersRoot.ChildNodes)
			SetTimer(timerNode.Name, float.Parse(timerNode.InnerText, saveFileCultureInfo));
		XmlElement ittle = root.GetElementsByTagName("Ittle")[0] as XmlElement;
		// Assigned through the setter, so a loaded total of 12 or more repeats the achievement
		// request.
		PaperPieces = int.Parse(ittle.GetElementsByTagName("PaperPieces")[0].InnerText, saveFileCultureInfo);
		Gold = int.Parse(ittle.GetElementsByTagName("Gold")[0].InnerText, saveFileCultureInfo);
		CurrentHealth = int.Parse(ittle.GetElementsByTagName("CurrentHealth")[0].InnerText, saveFileCultureInfo);
		JennysKilled = int.Parse(ittle.GetElementsByTagName("JennysKilled")[0].InnerText, saveFileCultureInfo);
		{
			XmlElement currentRoom = ittle.GetElementsByTagName("CurrentRoom")[0] as XmlElement;
			string zone = currentRoom.GetElementsByTagName("Zone")[0].InnerText;
			int floor = int.Parse(currentRoom.GetElementsByTagName("Floor")[0].InnerText, saveFileCultureInfo);
			int x = int.Parse(currentRoom.GetElementsByTagName("X")[0].InnerText, saveFileCultureInfo);
			int y = int.Parse(currentRoom.GetElementsByTagName("Y")[0].InnerText, saveFileCultureInfo);
			Core.Point tile = Core.Point.Parse(currentRoom.GetElementsByTagName("Tile")[0].InnerText);
			CurrentRoom = new RoomVariable<Core.Point>(zone, floor, x, y, tile);
		}
		{
			XmlElement progression = ittle.GetElementsByTagName("Progression")[0] as XmlElement;
			EnteredTutorial = Progress.Parse(progression.GetElementsByTagName("EnteredTutorial")[0].InnerText, saveFileCultureInfo);
			CompletedTutorial = Progress.Parse(progression.GetElementsByTagName("CompletedTutorial")[0].InnerText, saveFileCultureInfo);
			EnteredCastle = Progress.Parse(progression.GetElementsByTagName("EnteredCastle")[0].InnerText, saveFileCultureInfo);
			VisitedItan = Progress.Parse(progression.GetElementsByTagName("VisitedItan")[0].InnerText, saveFileCultureInfo);
			UsedWarp = Progress.Parse(progression.GetElementsByTagName("UsedWarp")[0].InnerText, saveFileCultureInfo);
			ClearedFireTemple = Progress.Parse(progression.GetElementsByTagName("ClearedFireTemple")[0].InnerText, saveFileCultureInfo);
			ClearedPortalTemple = Progress.Parse(progression.GetElementsByTagName("ClearedPortalTemple")[0].InnerText, saveFileCultureInfo);
			ClearedIceTemple = Progress.Parse(progression.GetElementsByTagName("ClearedIceTemple")[0].InnerText, saveFileCultureInfo);
			ReturnedFromFireTemple = Progress.Parse(progression.GetElementsByTagName("ReturnedFromFireTemple")[0].InnerText, saveFileCultureInfo);
			ReturnedFromPortalTemple = Progress.Parse(progression.GetElementsByTagName("ReturnedFromPortalTemple")[0].InnerText, saveFileCultureInfo);
			ReturnedFromIceTemple = Progress.Parse(progression.GetElementsByTagName("ReturnedFromIceTemple")[0].InnerText, saveFileCultureInfo);
			DefeatedCastleBoss = Progress.Parse(progression.GetElementsByTagName("DefeatedCastleBoss")[0].InnerText, saveFileCultureInfo);
			GotArtifact = Progress.Parse(progression.GetElementsByTagName("GotArtifact")[0].InnerText, saveFileCultureInfo);
			CompletedMaster = Progress.Parse(progression.GetElementsByTagName("CompletedMaster")[0].InnerText, saveFileCultureInfo);
			WesternGateOpen = Progress.Parse(progression.GetElementsByTagName("WesternGateOpen")[0].InnerText, saveFileCultureInfo);
			EasternGateOpen = Progress.Parse(progression.GetElementsByTagName("EasternGateOpen")[0].InnerText, saveFileCultureInfo);
			SwampGateOpen = Progress.Parse(progression.GetElementsByTagName("SwampGateOpen")[0].InnerText, saveFileCultureInfo);
			NumMaps = int.Parse(progression.GetElementsByTagName("NumMaps")[0].InnerText, saveFileCultureInfo);
			XmlNodeList cutsceneList = progression.GetElementsByTagName("Cut");
			// Cleared first so the saved set replaces the current one; if an index repeats, the
			// last value read wins.
			Cutscenes.Clear();
			foreach (XmlElement cut in cutsceneList) {
				int index = int.Parse(cut.GetAttribute("index"), saveFileCultureInfo);
				Cutscenes[index] = Progress.Parse(cut.InnerText, saveFileCultureInfo);
			}
		}
		{
			XmlElement tool = ittle.GetElementsByTagName("Tools")[0] as XmlElement;
			FireSwordBought = Progress.Parse(tool.GetElementsByTagName("FireSwordBought")[0].InnerText, saveFileCultureInfo);
			IceWandBought = Progress.Parse(tool.GetElementsByTagName("IceWandBought")[0].InnerText, saveFileCultureInfo);
			PortalWandBought = Progress.Parse(tool.GetElementsByTagName("PortalWandBought")[0].InnerText, saveFileCultureInfo);
			FireSwordUnlocked = Progress.Parse(tool.GetElementsByTagName("FireSwordUnlocked")[0].InnerText, saveFileCultureInfo);
			IceWandUnlocked = Progress.Parse(tool.GetElementsByTagName("IceWandUnlocked")[0].InnerText, saveFileCultureInfo);
			PortalWandUnlocked = Progress.Parse(tool.GetElementsByTagName("PortalWandUnlocked")[0].InnerText, saveFileCultureInfo);
			// bool.Parse accepts the "True"/"False" text that bool.ToString writes whatever the
			// culture.
			LostFireSword = bool.Parse(tool.GetElementsByTagName("LostFireSword")[0].InnerText);
			LostPortalWand = bool.Parse(tool.GetElementsByTagName("LostPortalWand")[0].InnerText);
			LostIceWand = bool.Parse(tool.GetElementsByTagName("LostIceWand")[0].InnerText);
		}
		XmlElement chests = root.GetElementsByTagName("Chests")[0] as XmlElement;
		// GetElementsByTagName searches all descendants, but in what CompileXML writes, Open
		// elements appear only directly under Chests.
		XmlNodeList chestList = chests.GetElementsByTagName("Open");
		foreach (XmlElement openChest in chestList) {
			string zone = openChest.GetElementsByTagName("Zone")[0].InnerText;
			int floor = int.Parse(openChest.GetElementsByTagName("Floor")[0].InnerText, saveFileCultureInfo);
			int x = int.Parse(openChest.GetElementsByTagName("X")[0].InnerText, saveFileCultureInfo);
			int y = int.Parse(openChest.GetElementsByTagName("Y")[0].InnerText, saveFileCultureInfo);
			Chests.Add(new RoomVariable<bool>(zone, floor, x, y, true));
		}
		XmlElement triggers = root.GetElementsByTagName("Triggers")[0] as XmlElement;
		XmlNodeList triggerList = triggers.GetElementsByTagName("Unlocked");
		foreach (XmlElement unlockedTrigger in triggerList) {
			string zone = unlockedTrigger.GetElementsByTagName("Zone")[0].InnerText;
			int floor = int.Parse(unlockedTrigger.GetElementsByTagName("Floor")[0].InnerText, saveFileCultureInfo);
			int x = int.Parse(unlockedTrigger.GetElementsByTagName("X")[0].InnerText, saveFileCultureInfo);
			int y = int.Parse(unlockedTrigger.GetElementsByTagName("Y")[0].InnerText, saveFileCultureInfo);
			int id = int.Parse(unlockedTrigger.GetElementsByTagName("Tag")[0].InnerText, saveFileCultureInfo);
			TriggersUnlocked.Add(new RoomVariable<int>(zone, floor, x, y, id));
		}
		XmlElement rooms = root.GetElementsByTagName("Rooms")[0] as XmlElement;
		XmlNodeList roomList = rooms.GetElementsByTagName("Explored");
		foreach (XmlElement explored in roomList) {
			string zone = explored.GetElementsByTagName("Zone")[0].InnerText;
			int floor = int.Parse(explored.GetElementsByTagName("Floor")[0].InnerText, saveFileCultureInfo);
			int x = int.Parse(explored.GetElementsByTagName("X")[0].InnerText, saveFileCultureInfo);
			int y = int.Parse(explored.GetElementsByTagName("Y")[0].InnerText, saveFileCultureInfo);
			RoomsEntered.Add(new RoomVariable<bool>(zone, floor, x, y, true));
		}
		XmlElement warps = root.GetElementsByTagName("Warps")[0] as XmlElement;
		XmlNodeList warpList = warps.GetElementsByTagName("Active");
		foreach (XmlElement warp in warpList) {
			int warpID = int.Parse(warp.InnerText);
			ActiveWarps.Add(warpID);
		}
	}

	/// <summary>
	/// Updates the first timer whose zone matches. Timer is a struct, so the changed copy must be
	/// written back into the list. An unknown zone is added at the end, or to the buffer during a
	/// save.
	/// </summary>
	public void SetTimer (string zone, float seconds) {
		for (int t = 0; t < Timers.Count; t++) {
			if (Timers[t].Zone == zone) {
				Timer timer = Timers[t];
				timer.Seconds = seconds;
				Timers[t] = timer;
				return;
			}
		}
		// Add to list at the end. Can't add while we're iterating over the list, also must adapt to ring buffer technology.
		if (IsSaving)
			buffer.AddTimer(new Timer(zone, seconds));
		else
			Timers.Add(new Timer(zone, seconds));
	}
	/// <summary>
	/// Adds to an existing total through SetTimer, or starts a new timer at secondsToAdd; for
	/// example, adding 30 and then 15 for the same zone leaves 45.
	/// </summary>
	public void AddTimer (string zone, float secondsToAdd) {
		for (int t = 0; t < Timers.Count; t++) {
			if (Timers[t].Zone == zone) {
				SetTimer(zone, Timers[t].Seconds + secondsToAdd);
				return;
			}
		}
		SetTimer(zone, secondsToAdd);
	}

	/// <summary>
	/// An id already in ActiveWarps is ignored.
	/// </summary>
	public void ActivateWarp (int warpID) {
		foreach (int warp in ActiveWarps)
			if (warp == warpID)
				return;
		// Add to list at the end. Can't add while we're iterating over the list, also must adapt to ring buffer technology.
		if (IsSaving)
			buffer.AddWarp(warpID);
		else
			ActiveWarps.Add(warpID);
	}

	/// <summary>
	/// A chest already recorded for the same room, as judged by SameRoom, is ignored, so only one
	/// chest is kept per room cell.
	/// </summary>
	public void OpenChest (string zone, int floor, int x, int y) {
		for (int c = 0; c < Chests.Count; c++)
			if (Chests[c].SameRoom(new RoomVariable<bool>(zone, floor, x, y, false)))
				return;
		// Add to list at the end. Can't add while we're iterating over the list, also must adapt to ring buffer technology.
		if (IsSaving)
			buffer.AddChest(new RoomVariable<bool>(zone, floor, x, y, true));
		else
			Chests.Add(new RoomVariable<bool>(zone, floor, x, y, true));
	}
	/// <summary>
	/// Marks a chest in every cell the active room covers; for example, a room 34 wide and 13 high
	/// at index (2,1) records (2,1) and (3,1).
	/// </summary>
	public void OpenChestInCurrentRoom () {
		for (int x = 0; x < Services.World.ActiveRoomID.Data.Width / 17; x++) {
			for (int y = 0; y < Services.World.ActiveRoomID.Data.Height / 13; y++) {
				OpenChest(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index, Services.World.ActiveRoomID.Data.Index.X + x, Services.World.ActiveRoomID.Data.Index.Y + y);
			}
		}
	}
	/// <summary>
	/// Records the trigger only against the active room's index, not against every cell the room
	/// spans.
	/// </summary>
	public void UnlockTriggerInCurrentRoom (int triggerID) {
		UnlockTriggerInRoom(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index, Services.World.ActiveRoomID.Data.Index.X, Services.World.ActiveRoomID.Data.Index.Y, triggerID);
	}
	/// <summary>
	/// A room may hold several triggers; only an entry with the same room and the same id is
	/// skipped.
	/// </summary>
	public void UnlockTriggerInRoom (string zoneName, int floorIndex, int roomX, int roomY, int triggerID) {
		for (int c = 0; c < TriggersUnlocked.Count; c++) {
			if (TriggersUnlocked[c].SameRoom(new RoomVariable<int>(zoneName, floorIndex, roomX, roomY, 0))) {
				if (TriggersUnlocked[c].Value == triggerID)
					return;
			}
		}
		// Add to list at the end. Can't add while we're iterating over the list, also must adapt to ring buffer technology.
		if (IsSaving)
			buffer.AddTrigger(new RoomVariable<int>(zoneName, floorIndex, roomX, roomY, triggerID));
		else
			TriggersUnlocked.Add(new RoomVariable<int>(zoneName, floorIndex, roomX, roomY, triggerID));
	}
	public void ExploreRoomPart (string zone, int floor, int x, int y) {
		foreach (RoomVariable<bool> room in RoomsEntered)
			if (room.SameRoom(new RoomVariable<bool>(zone, floor, x, y, false)))
				return;
		// Add to list at the end. Can't add while we're iterating over the list, also must adapt to ring buffer technology.
		if (IsSaving)
			buffer.AddRooms(new RoomVariable<bool>(zone, floor, x, y, true));
		else
			RoomsEntered.Add(new RoomVariable<bool>(zone, floor, x, y, true));
	}
	/// <summary>
	/// Matches the zone name, floor index and room index exactly.
	/// </summary>
	private bool IsRoom(World.RoomSetupData roomData, string zone, int floor, int x, int y) {
		return roomData.Floor.Zone.Name == zone && roomData.Floor.Index == floor && roomData.Index == new Core.Point(x, y);
	}
	/// <summary>
	/// A few fixed rooms set a progression flag or unlock an achievement on entry, and only the
	/// first matching branch runs. Then every cell the room spans is marked explored; for example,
	/// width 34 and height 26 at (3,5) marks (3,5), (3,6), (4,5) and (4,6).
	/// </summary>
	public void ExploreRoom (World.RoomSetupData roomData) {
		if (IsRoom(roomData, "MASTER", 1, 3, 3)) {
			globalProfile.UnlockAchivement(Achivement.MyBrainIsLarge);
			CompletedMaster = new Progress(true);
		}
		else if (IsRoom(roomData, "FIRE", 0, 3, 5))
			ClearedFireTemple = new Progress(true);
		else if (IsRoom(roomData, "ICE", 1, 3, 6))
			ClearedIceTemple = new Progress(true);
		else if (IsRoom(roomData, "PORTAL", 1, 3, 5))
			ClearedPortalTemple = new Progress(true);
		else if (IsRoom(roomData, "FIRE", 1, 4, 2) || IsRoom(roomData, "ICE", 1, 4, 2) || IsRoom(roomData, "PORTAL", 0, 4, 3))
			globalProfile.UnlockAchivement(Achivement.TheHardWay);
		string zone = roomData.Floor.Zone.Name;
		int floor = roomData.Floor.Index;
		// Integer division rounds down, so a width below 17 or a height below 13 gives 0 and marks
		// no cells.
		int width = roomData.Width / 17;
		int height = roomData.Height / 13;
		for (int x = roomData.Index.X; x < roomData.Index.X + width; x++)
			for (int y = roomData.Index.Y; y < roomData.Index.Y + height; y++)
				ExploreRoomPart(zone, floor, x, y);
	}
	/// <summary>
	/// Calls ExploreRoom for each room with Fill above 0 on every floor of every zone. It requires
	/// Services.World to be the concrete World implementation. Calling it again adds no duplicate
	/// cells, because ExploreRoomPart skips known ones.
	/// </summary>
	public void ExploreFillRooms () {
		foreach (World.Implementations.Zone zone in (Services.World as World.Implementations.World).Zones) {
			foreach (World.Implementations.Floor floor in zone.Floors) {
				World.Implementations.Room room;
				World.Implementations.Room[,] rooms = floor.Rooms;
				int width = rooms.GetLength(0);
				int height = rooms.GetLength(1);
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++) {
						room = rooms[x, y];
						// Skips empty grid slots and rooms without data.
						if (room == null || room.Data == null)
							continue;
						if (room.Data.Fill > 0)
							ExploreRoom(room.Data);
					}
			}
		}
	}

	public bool IsChestOpen (IRoom room) {
		return IsChestOpen(room.RoomID.Data.Floor.Zone.Name, room.RoomID.Data.Floor.Index, room.RoomID.Data.Index);
	}
	public bool IsChestOpen (RoomVariable<bool> room) {
		return IsChestOpen(room.ZoneID, room.FloorIndex, new Core.Point(room.RoomX, room.RoomY));
	}
	/// <summary>
	/// Chests are matched by room cell, not by chest, so one recorded chest marks the whole cell as
	/// opened.
	/// </summary>
	public bool IsChestOpen (string zoneName, int floorIndex, Core.Point roomIndex) {
		foreach (RoomVariable<bool> room in Chests) {
			if (room.SameRoom(new RoomVariable<bool>(zoneName, floorIndex, roomIndex.X, roomIndex.Y, false))) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// True only when an entry matches both the room and the trigger id; entries in the same room
	/// with other ids are passed over.
	/// </summary>
	public bool IsTriggerUnlocked (int triggerID, string zoneName, int floorIndex, int roomX, int roomY) {
		foreach (RoomVariable<int> unlock in TriggersUnlocked) {
			if (unlock.SameRoom(new RoomVariable<int>(zoneName, floorIndex, roomX, roomY, triggerID))) {
				if (unlock.Value == triggerID) {
					return true;
				}
				continue;
			}
		}
		return false;
	}
	public bool IsTriggerUnlocked (int triggerGroup, IRoomID roomID) {
		return IsTriggerUnlocked(triggerGroup, roomID.Data.Floor.Zone.Name, roomID.Data.Floor.Index, roomID.Data.Index.X, roomID.Data.Index.Y);
	}
	public bool IsWarpActive (int warpID) {
		foreach (int warp in ActiveWarps)
			if (warp == warpID)
				return true;
		return false;
	}
	/// <summary>
	/// Compares the stored fields directly rather than calling SameRoom.
	/// </summary>
	public bool IsRoomExplored (string zone, int floor, int x, int y) {
		foreach (RoomVariable<bool> explored in RoomsEntered)
			if (explored.ZoneID == zone && explored.FloorIndex == floor && explored.RoomX == x && explored.RoomY == y)
				return true;
		return false;
	}

	/// <summary>
	/// Wraps each stored trigger in a new TriggerUnlocked; the returned list is new, so adding to
	/// or removing from it does not change TriggersUnlocked.
	/// </summary>
	public List<ITriggerUnlocked> CreateListOfUnlockedTriggers() {
		List<ITriggerUnlocked> list = new List<ITriggerUnlocked>();
		foreach (RoomVariable<int> variable in TriggersUnlocked) {
			list.Add(new TriggerUnlocked(variable));
		}
		return list;
	}

	/// <summary>
	/// Accumulated seconds for a zone, identified by the zone name.
	/// </summary>
	public struct Timer {
		public string Zone;
		public float Seconds;
		public Timer (string zone, float seconds) {
			Zone = zone;
			Seconds = seconds;
		}
	}
	/// <summary>
	/// A flag paired with the SecondsPlayed at which it was recorded; the default value is false at
	/// 0 seconds.
	/// </summary>
	public struct Progress {
		public bool Value;
		public float Seconds;
		/// <summary>
		/// Reads the active profile's play time, so an active profile must already exist.
		/// </summary>
		public Progress (bool value) {
			Value = value;
			Seconds = Services.ProfileManager.ActiveProfile.SecondsPlayed;
		}
		public Progress (bool value, float seconds) {
			Value = value;
			Seconds = seconds;
		}

		/// <summary>
		/// For example, Value true and Seconds 95.5 give "True:95.5" when the culture uses '.' as
		/// its decimal separator.
		/// </summary>
		public string ToString (System.Globalization.CultureInfo cultureInfo) {
			return string.Format(cultureInfo, "{0}:{1}", Value, Seconds);
		}
		/// <summary>
		/// Splits on ':' and expects the two parts that ToString writes; bool.Parse ignores case,
		/// and the seconds must parse in the given culture.
		/// </summary>
		public static Progress Parse(string text, System.Globalization.CultureInfo cultureInfo) {
			string[] parts = text.Split(':');
			return new Progress(bool.Parse(parts[0]), float.Parse(parts[1], cultureInfo));
		}
	}

	public enum ItemSetups {
		FirePortal,
		FireIce,
		PortalIce,
		FirePortalIce
	}
}
