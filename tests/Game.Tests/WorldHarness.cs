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
			if (!keepSaves && Directory.Exists(data))
				Directory.Delete(data, true);
			Directory.CreateDirectory(data);
			EngineHost.PersistentDataPath = data;

			Scenes.Register();
			EngineHost.LoadScene(scene);
			for (int i = 0; i < 60 && scene == "World" && (Services.Player == null || Services.Player.Character.Data == null); i++)
				Harness.Frames();
		}

		// Takes Ittle into room X,Y of the active floor onto that tile, as a zone door would (or a save placed there),
		// and runs frames until the transition has ended.
		public static void Enter(int roomX, int roomY, int tileX, int tileY)
		{
			World.Implementations.Floor floor = (World.Implementations.Floor)Services.World.ActiveFloor;
			World.Implementations.TransportationObjectHolder exit = new World.Implementations.TransportationObjectHolder(
				TransportationObjectType.AreaTransition, Services.World.ActiveRoomID, Services.Player.Character.FeetPosition);
			exit.Target = new World.Implementations.TransportationObjectHolder(TransportationObjectType.AreaTransition,
				floor.GetRoom(roomX, roomY), new Vector2(tileX + 0.5f, tileY + 0.5f));
			Services.World.ChangeRoom(exit);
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

		// What WorldFactory builds from Resources/World.txt with the start's prefabs, with these trigger groups unlocked.
		public static World.Implementations.World Build(params ITriggerUnlocked[] unlocked)
		{
			WorldFactorySettings settings = new GameObject("World Factory Settings").AddComponent<WorldFactorySettings>();
			EngineHost.SetField(settings, "_worldData", Resources.Load("World", typeof(TextAsset)));
			EngineHost.SetField(settings, "_prefabs", Prefabs.RoomObjects());
			return (World.Implementations.World)new WorldFactory(settings).Build(new List<ITriggerUnlocked>(unlocked), null, null);
		}
	}
}
