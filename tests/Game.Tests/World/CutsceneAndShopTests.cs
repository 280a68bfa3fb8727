using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The cutscenes of Resources/Cutscenes.txt over the World scene, and Itan's shop behind the door at 79,51 of room 3,2
	// (MAINPATH floor 0): the fire sword, portal wand and ice wand on their stands at x -0.5, 1.5 and 3.5.
	public class CutsceneAndShopTests
	{
		public CutsceneAndShopTests()
		{
			Harness.Reset();
			SteamStandIn.Clear();
		}

		private static Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

		private static ItansShoppe Shop { get { return (ItansShoppe)Services.World.ItansShoppe; } }

		private static bool InCutscene { get { return GameObject.Find("Cutscene Camera") != null; } }

		// Waits for the cutscene, then pages through its steps with Attack: the texts it showed, until the game goes on.
		private static List<string> PageThroughCutscene()
		{
			// The first text can take up to 200 frames to appear.
			Until(() => !string.IsNullOrEmpty(Shown("Cutscene Text")), 200);
			List<string> texts = new List<string>();
			while (InCutscene)
			{
				string text = Shown("Cutscene Text");
				// A text shown across several pages is counted once.
				if (!string.IsNullOrEmpty(text) && !texts.Contains(text))
					texts.Add(text);
				Hold(1, "Attack");
				// Each Attack gets 40 frames, so the next step is on screen before it is read.
				Frames(40);
			}
			Until(() => Input.Manager.CurrentLayer == Input.Layer.World, 200);
			return texts;
		}

		// A heart that Ittle meets when she walks two tiles left.
		private static void DropHeart()
		{
			Heart heart = UnityEngine.Object.Instantiate(Prefabs.Heart());
			// The heart lies 1.5 units left of Ittle.
			heart.Create(Services.Player.transform.position + new Vector3(-1.5f, 0f, 0f), 0f);
			Frames(90);
		}

		// Walks into the shop from a save above its door, with these coins and what the profile is given.
		private static void EnterShop(int coins, Action<Profile> profile = null)
		{
			WorldHarness.StartAt(3, 2, 79, 45);
			// Coins and profile changes are applied after the world starts and before Ittle
			// reaches the door at 79,51.
			Services.Player.Coins = coins;
			if (profile != null)
				profile(Profile);
			Until(() => Shop.IsInItan, 120, "DownArrow");
			// These 120 frames let the walk into the shop finish before the welcome cutscene is
			// paged.
			Frames(120);
		}

		private static void WalkTo(ItansShoppe.EItemSelected item)
		{
			Until(() => Shop.SelectedItem == item, 150, "RightArrow");
			Frames(30);
		}

		[Fact]
		public void PickingUpTheFirstHeartPlaysItsCutsceneStepByStepAndTheNextHeartDoesNot()
		{
			WorldHarness.Start();
			DropHeart();
			Hold(20, "LeftArrow");

			Assert.Equal(new[] { "A heart! It fills up your health.", "Hearts are the best." }, PageThroughCutscene());
			Assert.True(Profile.IsCutsceneWatched(15));
			// No "Steps" object is left once the cutscene is over.
			Assert.Null(GameObject.Find("Steps"));
			Hold(10, "RightArrow");
			Assert.Equal("Walking Right", Services.Player.Animator.State + " " + Services.Player.Facing);

			DropHeart();
			Hold(20, "LeftArrow");
			Frames(60);
			Assert.False(InCutscene);
			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.Empty(Exceptions);
		}

		// CutsceneManager.Trigger plays a cutscene unless it was watched, Ittle is dying, or its spot is within 3 tiles
		// of her (then it may play later).
		[Fact]
		public void ACutsceneIsSkippedWhenWatchedWhenTooCloseAndWhileIttleDies()
		{
			WorldHarness.Start();
			Vector2 ittle = Services.Player.Position;
			// Trigger 7 is checked through profile index 6. At 2 tiles she is within 3, so it does
			// not play and is not marked.
			Services.CutsceneManager.Trigger(7, ittle + new Vector2(2f, 0f));
			Frames(60);
			Assert.False(InCutscene);
			Assert.False(Profile.IsCutsceneWatched(6));

			Services.CutsceneManager.Trigger(7, ittle + new Vector2(4f, 0f));
			// At 4 tiles it is marked watched as soon as it is triggered.
			Assert.True(Profile.IsCutsceneWatched(6));
			Assert.Equal(3, PageThroughCutscene().Count);

			Services.CutsceneManager.Trigger(7, ittle + new Vector2(4f, 0f));
			Frames(60);
			Assert.False(InCutscene);

			// With a spike box at 76,73 and one health left, walking down kills her.
			Harness.Box(76, 73, 1, 1, Core.Collision.CollisionTags.Spikes);
			Services.Player.SetHealth(1);
			Hold(18, "DownArrow");
			Assert.True(Services.Player.IsDying);
			Services.CutsceneManager.Trigger(8, ittle + new Vector2(4f, 0f));
			Assert.False(Profile.IsCutsceneWatched(7));
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void BuyingTheFireSwordTakesItsCoinsAndLaunchesIttleToTheVolcano()
		{
			EnterShop(250);
			// The shop's welcome cutscene has four texts.
			Assert.Equal(4, PageThroughCutscene().Count);
			Assert.Equal(Tracks.Base.State.Playing, Services.AudioManager.MusicPlayer.Tracks["ITAN"].CurrentState);

			WalkTo(ItansShoppe.EItemSelected.Fire);
			Assert.Equal(Says("ItanTriesToSellTheSword0"), Shown("Itan Text"));
			Hold(1, "Attack");
			Until(() => Shop.Ittle.transform.parent.Find("AcceptRoot").gameObject.activeInHierarchy, 200);
			Frames(5);
			Hold(1, "Attack");
			Until(() => !Services.World.TransitionActive, 1500);

			// 250 − 200 = 50.
			Assert.Equal(50, Services.Player.Coins);
			Assert.True(Profile.FireSwordBought.Value);
			Assert.False(Shop.IsInItan);
			Assert.Equal("FIRE", Services.World.ActiveZone.Name);
			Assert.Equal(new Core.Point(25, 19), Core.Utility.Position.ToTilePosition(Services.Player.Character.FeetPosition));
			Assert.True(Services.Player.enabled && Services.HUDCamera.gameObject.activeSelf);
			Assert.Empty(Exceptions);
		}

		// Too few coins: Itan says so and sells nothing; out of the shop Ittle is in front of its door with the main path's
		// music, and in again the welcome cutscene does not play again.
		[Fact]
		public void WithTooFewCoinsNothingIsSoldAndLeavingTheShopLeadsBackToItsDoor()
		{
			// One coin short of the fire sword's 200.
			EnterShop(199);
			PageThroughCutscene();
			WalkTo(ItansShoppe.EItemSelected.Fire);
			Hold(1, "Attack");
			Frames(60);
			Assert.Equal(Says("ItanNotEnoughMoney"), Shown("Itan Text"));
			Assert.False(Shop.IsDecidingToBuy);
			Assert.Equal(199, Services.Player.Coins);
			Assert.False(Profile.FireSwordBought.Value);

			Until(() => !Services.World.TransitionActive, 300, "LeftArrow");
			// She comes out one row above the door at 79,51.
			Assert.Equal(new Core.Point(79, 50), Core.Utility.Position.ToTilePosition(Services.Player.Character.FeetPosition));
			Assert.NotEqual(Tracks.Base.State.Waiting, Services.AudioManager.MusicPlayer.Tracks["MAINPATH"].CurrentState);

			Until(() => Shop.IsInItan, 60, "DownArrow");
			Frames(200);
			Assert.False(InCutscene);
			Assert.Empty(Exceptions);
		}

		// Each tool has its price; the raft stands on the first stand emptied and is sold for the artifact, whatever the coins.
		[Fact]
		public void ThePricesAreTwoThreeAndFourHundredCoinsAndTheRaftWantsTheArtifact()
		{
			// With the portal wand bought, its stand at x 1.5 is the one emptied.
			EnterShop(0, p => p.PortalWandBought = new Profile.Progress(true));
			PageThroughCutscene();
			foreach (var price in new[] { (ItansShoppe.EItemSelected.Fire, 200), (ItansShoppe.EItemSelected.Portal, 300), (ItansShoppe.EItemSelected.Ice, 400) })
			{
				Shop.SelectedItem = price.Item1;
				// One coin below the price is too few; the exact price is enough.
				Services.Player.Coins = price.Item2 - 1;
				Assert.False(Shop.Itan.HasEnoughMoneyToBuySelectedItem);
				Services.Player.Coins = price.Item2;
				Assert.True(Shop.Itan.HasEnoughMoneyToBuySelectedItem);
			}
			Transform layers = Shop.Ittle.transform.parent.Find("LayersScaler/Layers");
			Assert.Equal(1.5f, layers.Find("Layer2-Raft").position.x);
			Assert.False(layers.Find("Layer2-Portal").gameObject.activeSelf);

			// 1000 coins still do not buy the raft without the artifact.
			Services.Player.Coins = 1000;
			WalkTo(ItansShoppe.EItemSelected.Raft);
			Assert.Equal(Says("ItanTalksAboutTheRaft"), Shown("Itan Text"));
			Hold(1, "Attack");
			Frames(60);
			Assert.Equal(Says("ItanTriesToSellTheRaftWithoutArtifact0"), Shown("Itan Text"));
			Assert.False(Shop.IsDecidingToBuy);

			Profile.GotArtifact = new Profile.Progress(true);
			Assert.True(Shop.Itan.HasEnoughMoneyToBuySelectedItem);
			Assert.Empty(Exceptions);
		}

		// The raft completes the game: its times and achievements go into global.ittlesave, Outro01 plays through and
		// Restart brings back the start screen, with one Profile Manager that has read the times.
		[Fact]
		public void BuyingTheRaftCompletesTheGamePlaysTheOutroAndReturnsToTheStart()
		{
			EnterShop(0, p =>
			{
				p.FireSwordBought = p.PortalWandBought = p.IceWandBought = p.GotArtifact = new Profile.Progress(true);
				p.FireSwordUnlocked = p.PortalWandUnlocked = p.IceWandUnlocked = new Profile.Progress(true);
			});
			PageThroughCutscene();
			WalkTo(ItansShoppe.EItemSelected.Raft);
			Hold(1, "Attack");
			Until(() => Shop.IsDecidingToBuy && Shop.Ittle.transform.parent.Find("AcceptRoot").gameObject.activeInHierarchy, 200);
			Frames(5);
			Hold(1, "Attack");

			Until(() => Application.loadedLevelName == "Outro01", 300);
			// By the time Outro01 loads, the achievement has been sent and global.ittlesave
			// written.
			Assert.Contains("ToolAssisted", SteamStandIn.Achievements);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "IttleDew", "global.ittlesave")));
			Frames(60);
			Assert.Equal("Outro01", Application.loadedLevelName);

			Until(() => Application.loadedLevelName == "Start", 600);
			Frames(5);
			UnityEngine.Object[] managers = UnityEngine.Object.FindObjectsOfType(typeof(ProfileManager));
			// A second ProfileManager left over from the world or made by Start would fail this.
			Assert.Single(managers);
			Assert.True(((ProfileManager)managers[0]).GlobalProfile.FastestAllItems > 0f);
			Assert.Empty(Exceptions);
		}
	}
}
