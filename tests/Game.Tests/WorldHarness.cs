using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

namespace Game.Tests
{
	// The World scene for tests, built by the game's own start (Scenes, Prefabs) from Resources/World.txt.
	public static class WorldHarness
	{
		// Starts the World scene on its own, as the example does, with an empty data folder (a new game on slot 1) or
		// the saves left by the last start, and runs frames until Ittle is set up; or another scene ("Start": the main menu).
		public static void Start(bool keepSaves = false, string scene = "World")
		{
			string data = Path.Combine(AppContext.BaseDirectory, "World Data");
			// Without keepSaves the whole data folder is wiped, so each start is a new game.
			if (!keepSaves && Directory.Exists(data))
				Directory.Delete(data, true);
			// Recreated afterwards, so the folder exists whether or not it was deleted.
			Directory.CreateDirectory(data);
			// Must be set before the scene loads, or the scene would read saves from elsewhere.
			EngineHost.PersistentDataPath = data;

			Scenes.Register();
			EngineHost.LoadScene(scene);
			// At most 60 frames, and only for "World". If Ittle is still not set up by then, the
			// loop ends without error and the test's own asserts fail.
			for (int i = 0; i < 60 && scene == "World" && (Services.Player == null || Services.Player.Character.Data == null); i++)
				Harness.Frames();
		}

		// Takes Ittle into room X,Y of the active floor onto that tile, as a drop into the room would (no door: Ittle's
		// progress is not checked), and runs frames until the transition has ended.
		public static void Enter(int roomX, int roomY, int tileX, int tileY)
		{
			Enter(((World.Implementations.Floor)Services.World.ActiveFloor).GetRoom(roomX, roomY), tileX, tileY);
		}

		// The same into a room of another zone or floor (a zone change).
		public static void Enter(string zone, int floor, int roomX, int roomY, int tileX, int tileY)
		{
			Enter(((World.Implementations.World)Services.World).GetZone(zone).GetFloor(floor).GetRoom(roomX, roomY), tileX, tileY);
		}

		private static void Enter(World.Implementations.Room room, int tileX, int tileY)
		{
			// The exit starts from the active room at Ittle's feet, as a real drop port would.
			World.Implementations.TransportationObjectHolder exit = new World.Implementations.TransportationObjectHolder(
				TransportationObjectType.DropPort, Services.World.ActiveRoomID, Services.Player.Character.FeetPosition);
			exit.Target = new World.Implementations.TransportationObjectHolder(TransportationObjectType.DropPort,
				room, new Vector2(tileX + 0.5f, tileY + 0.5f));
			Services.World.ChangeRoom(exit);
			// Gives up after 200 frames even if the transition is still active.
			for (int i = 0; i < 200 && Services.World.TransitionActive; i++)
				Harness.Frames();
		}

		// The fire sword, ice wand and portal wand unlocked in the profile, as a save that has them gives them.
		public static void UnlockTools()
		{
			Profile profile = Services.ProfileManager.ActiveProfile;
			profile.FireSwordUnlocked = profile.IceWandUnlocked = profile.PortalWandUnlocked = new Profile.Progress(true, 0f);
			Services.Player.LostTools("FIRE", false);
		}

		// Starts the World scene from a save on slot 1 (plain XML, which every build reads) that puts Ittle on that tile of
		// MAINPATH floor 0, past the tutorial, with the stick only and no map.
		public static void StartAt(int roomX, int roomY, int tileX, int tileY)
		{
			// Only the save folder is cleared; the next Start keeps the rest of the data folder.
			string folder = Path.Combine(AppContext.BaseDirectory, "World Data", "IttleDew");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			// Fills {0}..{3} with room X, room Y and tile X,Y. Any literal brace added to Save
			// must be doubled, or string.Format throws.
			File.WriteAllText(Path.Combine(folder, "save1.ittlesave"), string.Format(Save, roomX, roomY, tileX, tileY));
			// keepSaves must be true, or Start would delete the save just written.
			Start(keepSaves: true);
		}

		private const string Save = "<IttleSave><Profile><Number>1</Number><Version>Version19</Version><DateTime>01/01/2015 00:00:00</DateTime>" +
			"<SecondsPlayed>600</SecondsPlayed></Profile><Timers /><Ittle><PaperPieces>0</PaperPieces><Gold>0</Gold><CurrentHealth>4</CurrentHealth>" +
			"<CurrentRoom><Zone>MAINPATH</Zone><Floor>0</Floor><X>{0}</X><Y>{1}</Y><Tile>{2},{3}</Tile></CurrentRoom><JennysKilled>0</JennysKilled><Progression>" +
			"<EnteredTutorial>True:0</EnteredTutorial><CompletedTutorial>True:0</CompletedTutorial><EnteredCastle>False:0</EnteredCastle>" +
			"<VisitedItan>False:0</VisitedItan><UsedWarp>False:0</UsedWarp><ClearedFireTemple>False:0</ClearedFireTemple>" +
			"<ClearedPortalTemple>False:0</ClearedPortalTemple><ClearedIceTemple>False:0</ClearedIceTemple><ReturnedFromFireTemple>False:0</ReturnedFromFireTemple>" +
			"<ReturnedFromPortalTemple>False:0</ReturnedFromPortalTemple><ReturnedFromIceTemple>False:0</ReturnedFromIceTemple>" +
			"<DefeatedCastleBoss>False:0</DefeatedCastleBoss><GotArtifact>False:0</GotArtifact><CompletedMaster>False:0</CompletedMaster><NumMaps>0</NumMaps>" +
			"<WesternGateOpen>False:0</WesternGateOpen><EasternGateOpen>False:0</EasternGateOpen><SwampGateOpen>False:0</SwampGateOpen></Progression><Tools>" +
			"<FireSwordBought>False:0</FireSwordBought><IceWandBought>False:0</IceWandBought><PortalWandBought>False:0</PortalWandBought>" +
			"<FireSwordUnlocked>False:0</FireSwordUnlocked><IceWandUnlocked>False:0</IceWandUnlocked><PortalWandUnlocked>False:0</PortalWandUnlocked>" +
			"<LostFireSword>False</LostFireSword><LostPortalWand>False</LostPortalWand><LostIceWand>False</LostIceWand></Tools></Ittle>" +
			"<Chests /><Triggers /><Rooms /><Warps /></IttleSave>";

		// What WorldFactory builds from Resources/World.txt with the start's prefabs, with these trigger groups unlocked.
		public static World.Implementations.World Build(params ITriggerUnlocked[] unlocked)
		{
			WorldFactorySettings settings = new GameObject("World Factory Settings").AddComponent<WorldFactorySettings>();
			// The settings' fields are set by name before the factory reads them.
			EngineHost.SetField(settings, "_worldData", Resources.Load("World", typeof(TextAsset)));
			EngineHost.SetField(settings, "_prefabs", Prefabs.RoomObjects());
			return (World.Implementations.World)new WorldFactory(settings).Build(new List<ITriggerUnlocked>(unlocked), null, null);
		}
	}
}
