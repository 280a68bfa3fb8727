/*
 * Tests saving and loading with the World scene running on the Steam build, where saves are
 * encrypted. Each test plays through WorldHarness, quits or saves, then decrypts save1.ittlesave
 * or global.ittlesave and reads nodes from the XML; some tests reset and start again with the
 * saves kept to check what the load restores. Achievements and leaderboard scores sent to Steam
 * are read back from SteamStandIn.
 */
using System.IO;
using System.Text;
using System.Xml;
using Core;
using Core.Utility;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// Saving and loading as the World scene joins ProfileManager, on the Steam build (the saves are encrypted).
	public class WorldSaveTests
	{
		public WorldSaveTests()
		{
			Harness.Reset();
			SteamStandIn.Clear();
		}

		private static string File(string name)
		{
			return Path.Combine(Application.persistentDataPath, "IttleDew", name);
		}

		private static XmlDocument Saved(string name)
		{
			XmlDocument document = new XmlDocument();
			// The whole file is decrypted, decoded as UTF-8 and parsed as XML; a missing file
			// throws.
			document.LoadXml(Encoding.UTF8.GetString(new SimpleEncryptor().Decrypt(System.IO.File.ReadAllBytes(File(name)))));
			return document;
		}

		private static string Text(XmlDocument document, string path)
		{
			// SelectSingleNode returns null for a path with no match, so a missing node fails the
			// test with an exception.
			return document.SelectSingleNode(path).InnerText;
		}

		[Fact]
		public void QuittingSavesTheRoomHealthAndTimeAndStartingAgainLoadsThem()
		{
			WorldHarness.Start();
			Services.Player.Character.Health = 3;
			// Walks up until room row 3 is active and its transition has ended, so the save
			// records the settled room.
			Until(() => Services.World.ActiveRoomID.Data.Index.Y == 3 && !Services.World.TransitionActive, 200, "UpArrow");
			EngineHost.Quit();
			// One frame after quitting lets the save on quit finish writing.
			Frames();

			XmlDocument save = Saved("save1.ittlesave");
			Assert.Equal(new[] { "MAINPATH", "0", "3", "3", "3" }, new[] { Text(save, "//CurrentRoom/Zone"), Text(save, "//CurrentRoom/Floor"),
				Text(save, "//CurrentRoom/X"), Text(save, "//CurrentRoom/Y"), Text(save, "//CurrentHealth") });
			// Parsed with the same culture the game uses, so the decimal separator matches.
			float played = float.Parse(Text(save, "//SecondsPlayed"), Parsing.Culture);
			Assert.True(played > 1f);
			Assert.Equal("Version19", Text(Saved("global.ittlesave"), "//GlobalProfile/Version"));

			Assert.Empty(Exceptions);
			Harness.Reset();
			WorldHarness.Start(keepSaves: true);
			Assert.True(Services.ProfileManager.SuccessfulLoad);
			Assert.Equal(new Point(3, 3), Services.World.ActiveRoomID.Data.Index);
			Assert.Equal(Point.Parse(Text(save, "//CurrentRoom/Tile")), Services.Player.Character.FeetPosition.ToTilePosition());
			Assert.Equal(3, Services.Player.Health);
			// The loaded time goes on counting up from the saved value.
			Assert.True(Services.ProfileManager.ActiveProfile.SecondsPlayed > played);
			Assert.Empty(Exceptions);
		}

		// A save in a room whose warp is open (its money chest opened): the load sets Ittle going before the warp ticks,
		// and she takes the warp back to the main path.
		[Fact]
		public void ASaveInARoomWithAnOpenWarpLoadsAndIttleTakesTheWarp()
		{
			WorldHarness.Start();
			WorldHarness.Enter("CASTLE", 0, 6, 4, 127, 72);
			Services.ProfileManager.ActiveProfile.OpenChest("CASTLE", 0, 6, 4);
			// Opening the money chest and activating warp 2 makes the warp in this room open in
			// the save.
			Services.ProfileManager.ActiveProfile.ActivateWarp(2);
			EngineHost.Quit();
			Frames();

			Harness.Reset();
			WorldHarness.Start(keepSaves: true);
			Assert.Empty(Exceptions);
			// She walks left into the warp; the test then waits for the main path zone to be
			// active.
			Hold(48, "LeftArrow");
			Until(() => Services.World.ActiveZone.Name == "MAINPATH" && !Services.World.TransitionActive, 200, "DownArrow");
			Assert.Equal(new Point(79, 44), Services.Player.Character.FeetPosition.ToTilePosition());
			Assert.Empty(Exceptions);
		}

		// What the profile gains while a save is being written waits in its buffer, and goes in once the save is done.
		[Fact]
		public void WhatChangesWhileSavingIsKeptUntilTheSaveIsDone()
		{
			WorldHarness.Start();
			ProfileManager manager = Services.ProfileManager;
			Profile profile = manager.ActiveProfile;
			// The save runs over several frames; IsSaving stays true until it is done.
			manager.SaveActive();
			Assert.True(manager.IsSaving);

			profile.OpenChest("MAINPATH", 0, 3, 2);
			profile.ActivateWarp(2);
			// Changes made mid-save are buffered, so the profile does not report them yet.
			Assert.False(profile.IsChestOpen("MAINPATH", 0, new Point(3, 2)));
			Assert.False(profile.IsWarpActive(2));

			for (int i = 0; i < 20 && manager.IsSaving; i++)
				Frames();
			Assert.False(manager.IsSaving);
			// The save written had no open chest: the buffered change was kept out of it.
			Assert.Null(Saved("save1.ittlesave").SelectSingleNode("//Chests/Open"));
			// One more frame applies the buffer to the profile.
			Frames();
			Assert.True(profile.IsChestOpen("MAINPATH", 0, new Point(3, 2)));
			Assert.True(profile.IsWarpActive(2));
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void CompletingTheGameUnlocksTheAchievementsOfItsToolsAndTimesAndSavesThem()
		{
			WorldHarness.Start();
			ProfileManager manager = Services.ProfileManager;
			Profile profile = manager.ActiveProfile;
			GlobalProfile global = manager.GlobalProfile;
			// First completion with the fire sword, the portal wand and one Jenny killed earns
			// these three achievements and sets the fire sword and portal wand best time.
			profile.FireSwordUnlocked = profile.PortalWandUnlocked = new Profile.Progress(true);
			profile.JennysKilled = 1;
			manager.CompletedGame();
			Assert.Equal(new[] { Achivement.KeepYourCool, Achivement.JustDewIt, Achivement.ThreeHoursDungeon }, global.Achivements);
			Assert.Equal(profile.SecondsPlayed, global.FastestFirePortal);
			Frames(10);

			profile.IceWandUnlocked = new Profile.Progress(true);
			// Second completion adds the ice wand with no Jennys killed, earning ToolAssisted and
			// KeepinItJenny.
			profile.JennysKilled = 0;
			manager.CompletedGame();
			float best = profile.SecondsPlayed;
			Frames(10);
			// A later, slower completion does not replace the best all-tools time.
			manager.CompletedGame();
			Frames(10);

			Assert.Equal(new[] { Achivement.KeepYourCool, Achivement.JustDewIt, Achivement.ThreeHoursDungeon, Achivement.ToolAssisted, Achivement.KeepinItJenny }, global.Achivements);
			Assert.Equal(best, global.FastestAllItems);
			Assert.True(global.FastestFirePortal < best);
			XmlDocument saved = Saved("global.ittlesave");
			Assert.Equal(best.ToString(Parsing.Culture), Text(saved, "//FastestAllItems"));
			// Five achievements in the file, the same five held by the global profile.
			Assert.Equal(5, saved.SelectNodes("//Achivements/Achivement").Count);
			Assert.Contains("ToolAssisted", SteamStandIn.Achievements);
			// Steam's leaderboard gets the best time in thousandths of a second.
			Assert.Equal((int)(best * 1000), SteamStandIn.LeaderboardScores["AllItems"]);
			Assert.Empty(Exceptions);
		}
	}
}
