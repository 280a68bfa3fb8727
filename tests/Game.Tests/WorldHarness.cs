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
