using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The save slots and the global profile through ProfileManager and the profile interface it picks: the Steam build
	// (a desktop player) writes them encrypted, other platforms as plain XML.
	public class SaveTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own folder under the temp path, so no test reads another's
		/// saves; Dispose deletes it.
		/// </summary>
		private readonly string data = Path.Combine(Path.GetTempPath(), "ittle-saves-" + Guid.NewGuid().ToString("N"));
		private readonly List<string> log = new List<string>();
		private Coroutines.Manager coroutines;
		private ProfileManager manager;

		public SaveTests()
		{
			// Clears what SteamStandIn recorded, so the achievement and leaderboard checks see
			// only this test's calls.
			SteamStandIn.Clear();
			Start(RuntimePlatform.WindowsPlayer);
		}

		public void Dispose()
		{
			if (Directory.Exists(data))
				Directory.Delete(data, true);
		}

		// Starts the game (again) on that platform with the same save folder: a new ProfileManager reads global.ittlesave.
		private void Start(RuntimePlatform platform)
		{
			// Harness.Reset comes first, so the path and platform set below are the ones the new
			// ProfileManager reads.
			Harness.Reset();
			EngineHost.PersistentDataPath = data;
			EngineHost.Platform = platform;
			// Registered on every Start; the version test looks in this log for the old-format
			// message.
			Application.RegisterLogCallback((text, stack, type) => log.Add(type + ": " + text));
			coroutines = Harness.World().GetComponent<CoroutineManager>().Manager;
			manager = new GameObject("Profile Manager").AddComponent<ProfileManager>();
			// Slot 1 is the file the tests read back, save1.ittlesave.
			ProfileManager.SelectedSaveIndex = 1;
		}

		private void NewGame()
		{
			manager.ForceReset();
			manager.Restart();
			Profile profile = manager.ActiveProfile;
			profile.CurrentRoom = new RoomVariable<Point>("MAINPATH", 0, 2, 1, new Point(57, 33));
			profile.Gold = 42;
			// 100 seconds is the played time the Steam round trip expects back.
			typeof(Profile).GetProperty("SecondsPlayed").SetValue(profile, 100f);
		}

		// What ProfileManager's save coroutine hands to the profile interface.
		private void Save()
		{
			Coroutines.ICoroutineID id = coroutines.StartCoroutine(manager.ProFileInterface.Save(manager.ActiveProfile, manager.GlobalProfile));
			// Stepping until the coroutine reports done runs the whole save at once, so the files
			// exist before the test reads them.
			while (id.Step())
			{
			}
		}

		private string File(string name)
		{
			return Path.Combine(data, "IttleDew", name);
		}

		// A run that leaves a time, a killed Jenny, the secret card and an achievement in global.ittlesave.
		private void PlayAndSave()
		{
			NewGame();
			GlobalProfile global = manager.GlobalProfile;
			global.FastestAllItems = 500f;
			global.FastestFireIce = 2000f;
			global.JennysKilled = 3;
			global.UnlockCard(25);
			global.UnlockAchivement(Achivement.JustDewIt);
			Save();
		}

		[Fact]
		public void TheSteamBuildWritesTheSavesEncryptedAndReadsThemBack()
		{
			PlayAndSave();

			byte[] bytes = System.IO.File.ReadAllBytes(File("save1.ittlesave"));
			// A plain XML save would begin with '<'; decrypting the same bytes must give the XML.
			Assert.NotEqual((byte)'<', bytes[0]);
			Assert.Contains("<Gold>42</Gold>", Encoding.UTF8.GetString(new SimpleEncryptor().Decrypt(bytes)));

			Start(RuntimePlatform.WindowsPlayer);
			// Restart, then three frames, gives the load time to finish before SuccessfulLoad is
			// read.
			manager.Restart();
			Harness.Frames(3);
			Assert.True(manager.SuccessfulLoad);
			Profile profile = manager.ActiveProfile;
			Assert.Equal(new RoomVariable<Point>("MAINPATH", 0, 2, 1, new Point(57, 33)), profile.CurrentRoom);
			Assert.Equal(new object[] { 42, 100f }, new object[] { profile.Gold, profile.SecondsPlayed });
			GlobalProfile global = manager.GlobalProfile;
			Assert.Equal(new object[] { 500f, 2000f, 3 }, new object[] { global.FastestAllItems, global.FastestFireIce, global.JennysKilled });
			Assert.Contains(25, global.OwnedCards);
			Assert.Equal(new[] { Achivement.JustDewIt }, global.Achivements);
		}

		[Fact]
		public void TheSteamBuildDistrustsUnencryptedSaves()
		{
			// Android writes plain XML, which the Windows player then reads.
			Start(RuntimePlatform.Android);
			PlayAndSave();
			Assert.StartsWith("<?xml", System.IO.File.ReadAllText(File("global.ittlesave")));

			Start(RuntimePlatform.WindowsPlayer);
			manager.Restart();
			Harness.Frames(3);
			Assert.True(manager.SuccessfulLoad);
			// The slot's played time comes back as lowestUnencryptedTime rather than the 100
			// seconds saved.
			Assert.Equal(GlobalProfile.lowestUnencryptedTime, manager.ActiveProfile.SecondsPlayed);
			GlobalProfile global = manager.GlobalProfile;
			// The 500 second time and the kills come back as zero, while the 2000 second time
			// stays.
			Assert.Equal(new object[] { 0f, 2000f, 0 }, new object[] { global.FastestAllItems, global.FastestFireIce, global.JennysKilled });
			Assert.DoesNotContain(25, global.OwnedCards);
			Assert.Empty(global.Achivements);
		}

		// The slot is played from the main menu: a save of another version, readable or not, is not loaded, and the
		// slot starts a new game.
		[Theory]
		[InlineData("Version20")]
		[InlineData("18")]
		public void ASaveOfAnotherVersionStartsANewGame(string version)
		{
			Start(RuntimePlatform.Android);
			NewGame();
			Save();
			string save = System.IO.File.ReadAllText(File("save1.ittlesave"));
			// Version19 is the version every save is written with; only this element is changed.
			System.IO.File.WriteAllText(File("save1.ittlesave"), save.Replace("<Version>Version19</Version>", "<Version>" + version + "</Version>"));

			// PlaySlot loads the World scene, so it has to be registered.
			EngineHost.RegisterScene("World", () => { });
			manager.StartCoroutine(MainMenuController.PlaySlot(manager, 1));
			Harness.Frames(3);
			Assert.Equal("World", Application.loadedLevelName);
			Assert.False(manager.SuccessfulLoad);
			Assert.Equal(0, manager.ActiveProfile.Gold);
			// Only the numeric "18" logs the old-format message; "Version20" is dropped without
			// it.
			Assert.Equal(version == "18", log.Contains("Log: Tried to load old save file format. This isn't allowed during development."));
		}

		[Fact]
		public void ATypeNameOfAnotherVersionOfTheAssemblyBindsToThisAssemblysType()
		{
			// Only the name differs from this assembly: the version in it is ignored, and
			// "Profile+Timer" is the runtime name of the nested Profile.Timer.
			Type type = new VersionDeserializationBinder().BindToType("Assembly-CSharp, Version=0.9.0.0, Culture=neutral, PublicKeyToken=null", "Profile+Timer");
			Assert.Same(typeof(Profile.Timer), type);
		}
	}
}
