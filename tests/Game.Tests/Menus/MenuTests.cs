using System;
using System.Collections.Generic;
using System.IO;
using Core;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The main menu (the Start scene) and the World scene's pause menu, as the game's start builds them.
	public class MenuTests
	{
		public MenuTests()
		{
			Harness.Reset();
			// Both volumes start at full so that each step counts down from 1.
			MusicPlayer.MusicMultiplier = AudioManager.SoundMultiplier = 1f;
		}

		private static void Start(string scene, bool keepSaves = false)
		{
			WorldHarness.Start(keepSaves, scene);
			Frames(2);
		}

		private static void Press(params string[] names)
		{
			// The keys are held three frames, then three frames pass released, so the menu sees
			// both the press and the release.
			Hold(3, names);
			Frames(3);
		}

		private static void PlayUntilIttleIsSet()
		{
			// This is capped at 200 frames, so a load that never sets Ittle ends in failed asserts
			// instead of running on.
			for (int i = 0; i < 200 && (Services.Player == null || Services.Player.Character.Data == null); i++)
				Frames();
		}

		// The open main menu layer and its selected item.
		private static string Menu()
		{
			foreach (MainMenuLayer layer in UnityEngine.Object.FindObjectsOfType(typeof(MainMenuLayer)))
			{
				if (layer.gameObject.activeInHierarchy)
					return layer.name + ": " + layer.Selected.name;
			}
			return "none";
		}

		private static PauseMenuController Pause()
		{
			return (PauseMenuController)UnityEngine.Object.FindObjectOfType(typeof(PauseMenuController));
		}

		// What a save slot shows: Ittle, the tools, the hearts and the time played.
		private static string Slot(int slot)
		{
			List<string> parts = new List<string>();
			foreach (Transform part in GameObject.Find("Slot " + slot).transform)
			{
				if (part.gameObject.activeInHierarchy)
					parts.Add(part.name == "Time" ? part.GetComponent<TextMesh>().text : part.name);
			}
			return string.Join(" ", parts);
		}

		[Fact]
		public void TheStartMenuPlaysTheSlotPickedOnTheSaveScreenWhichShowsWhatEachSaveHolds()
		{
			Start("Start");
			Assert.Equal("Main: Start Game", Menu());
			Press("MenuAccept");
			Assert.Equal("Save: Slot 1", Menu());
			// An empty slot has no active parts, so it shows "".
			Assert.Equal("", Slot(2));
			Press("DownArrow");
			Press("MenuAccept");
			PlayUntilIttleIsSet();
			Assert.Equal("World", Application.loadedLevelName);
			Assert.Equal(2, Services.ProfileManager.ActiveProfile.Number);
			Services.ProfileManager.ActiveProfile.FireSwordUnlocked = new Profile.Progress(true);
			Services.ProfileManager.ActiveProfile.PaperPieces = 4;
			// At 60 frames a second, 120 frames is 2 seconds, and the load frames add a little
			// more, so the slot shows 00:00:02 or 00:00:03.
			Frames(120);
			// Quitting writes the slot that is read after the reset.
			EngineHost.Quit();
			Frames();
			Assert.Empty(Exceptions);

			Harness.Reset();
			// keepSaves lets this second start read what the first run wrote.
			Start("Start", keepSaves: true);
			Press("MenuAccept");
			Assert.Equal("", Slot(1));
			Assert.Matches("^Ittle Fire Heart1 Heart2 00:00:0[2-3]$", Slot(2));
			Press("DownArrow");
			Press("MenuAccept");
			PlayUntilIttleIsSet();
			Assert.True(Services.ProfileManager.SuccessfulLoad);
			Assert.Equal(2, Services.ProfileManager.ActiveProfile.Number);
			Assert.True(Services.ProfileManager.ActiveProfile.FireSwordUnlocked.Value);
			Assert.Empty(Exceptions);
		}

		// The main menu's options are saved when their layer is left, and the next start reads them.
		[Fact]
		public void OptionsSetInTheMainMenuAreThereAfterARestart()
		{
			Start("Start");
			Press("DownArrow");
			Press("MenuAccept");
			Press("LeftArrow");
			Press("DownArrow");
			Press("DownArrow");
			Press("MenuAccept");
			Press("Escape");
			Assert.Empty(Exceptions);

			Harness.Reset();
			// The multiplier is reset to full, so 0.9 can only come from the saved options.
			MusicPlayer.MusicMultiplier = 1f;
			Start("Start", keepSaves: true);
			// One Left step took music from 1 to 0.9.
			Assert.Equal(0.9, MusicPlayer.MusicMultiplier, 3);
			Assert.True(GlobalProfile.Instance.DisplayTime);
		}

		// A slot deleted on the save screen shows empty, and playing it starts a new game.
		[Fact]
		public void ADeletedSlotShowsEmptyAndStartsANewGame()
		{
			// This run leaves a save in slot 1 that the next start keeps.
			WorldHarness.StartAt(3, 2, 79, 45);
			Harness.Reset();
			Start("Start", keepSaves: true);
			Press("MenuAccept");
			Assert.StartsWith("Ittle", Slot(1));
			Press("RightArrow");
			Press("MenuAccept");
			// Right of the slot, then accept, leaves it empty.
			Assert.Equal("", Slot(1));

			Press("LeftArrow");
			Press("MenuAccept");
			PlayUntilIttleIsSet();
			Assert.False(Services.ProfileManager.SuccessfulLoad);
			// Under a minute played shows a new game, not the old save.
			Assert.True(Services.ProfileManager.ActiveProfile.SecondsPlayed < 60f);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void ThePauseMenuSetsTheVolumesAndTheTimeDisplayShowsControlHelpResetsTheRoomAndQuitsToIntro05()
		{
			Start("World");
			Vector2 spawn = Services.Player.Character.FeetPosition;
			EngineHost.SetHeld(new[] { "RightArrow" });
			Frames(20);
			Press("Pause");
			Vector2 paused = Services.Player.Character.FeetPosition;
			Assert.True(PauseMenuController.IsShowing);
			Assert.Equal(0f, Time.timeScale);
			// While paused, the game buttons neither move Ittle nor use tools.
			Press("IceWand", "Map", "Tippsie");
			Assert.Equal(paused, Services.Player.Character.FeetPosition);
			Assert.Equal(Input.Layer.PauseMenu, Input.Manager.CurrentLayer);
			Assert.Equal(new[] { 0, 0 }, new[] { Pause().ActualLayer.X, Pause().ActualLayer.Y });

			Press("DownArrow");
			Press("MenuAccept");
			Assert.Equal(PauseMenuLayer.Layer.Options, Pause().Layer);
			// Music goes from 1 to 0.9 with one Left; sound goes from 1 to 0.8 with two.
			Press("LeftArrow");
			Press("DownArrow");
			Press("LeftArrow");
			Press("LeftArrow");
			Assert.Equal(0.9, MusicPlayer.MusicMultiplier, 3);
			Assert.Equal(0.8, AudioManager.SoundMultiplier, 3);
			// At 0.8 the sound slider sits at local x 1.6.
			Assert.Equal(1.6, GameObject.Find("Sound").transform.Find("Slider").localPosition.x, 3);
			Press("DownArrow");
			Press("MenuAccept");
			Assert.True(GlobalProfile.Instance.DisplayTime);
			Assert.True(Services.HUDCamera.TimeDisplayer);

			Press("DownArrow");
			Press("MenuAccept");
			Press("DownArrow");
			Press("DownArrow");
			Press("MenuAccept");
			Assert.NotNull(GameObject.Find("Controls"));
			Press("MenuAccept");
			Assert.Null(GameObject.Find("Controls"));

			Press("DownArrow");
			Press("MenuAccept");
			Assert.False(PauseMenuController.IsShowing);
			// Seventy frames let the room reset finish before Ittle's position is checked.
			Frames(70);
			Assert.Equal(spawn, Services.Player.Character.FeetPosition);

			Press("Pause");
			// Five steps down from the top row reach the quit row.
			for (int i = 0; i < 5; i++)
				Press("DownArrow");
			Press("MenuAccept");
			Assert.Equal("Intro05", Application.loadedLevelName);
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "IttleDew", "save1.ittlesave")));
			Press("Attack");
			Assert.Equal("Main: Start Game", Menu());
			Assert.Empty(Exceptions);
		}

		// A slider moves a tenth a step and stays between 0 and 1; a set percent is rounded to a tenth. The main menu's
		// sliders and the pause menu's do the same; a command that names no volume changes none.
		[Fact]
		public void SlidersStepByATenthAndStayBetweenNoneAndFull()
		{
			// Here 0.95 + 0.1 stops at 1 and 0.05 - 0.1 stops at 0.
			MusicPlayer.MusicMultiplier = 0.95f;
			PauseMenuController.Increase("music");
			AudioManager.SoundMultiplier = 0.05f;
			MainMenuController.Decrease("sound");
			Assert.Equal(new[] { 1f, 0f }, new[] { MusicPlayer.MusicMultiplier, AudioManager.SoundMultiplier });

			// 0.44 rounds to 0.4 and 0.46 to 0.5; "time" and "goto Options" name no volume, so
			// they leave both unchanged.
			MainMenuController.SetPercent("music", 0.44f);
			PauseMenuController.SetPercent("sound", 0.46f);
			PauseMenuController.Increase("time");
			MainMenuController.Decrease("goto Options");
			Assert.Equal(new[] { 0.4f, 0.5f }, new[] { MusicPlayer.MusicMultiplier, AudioManager.SoundMultiplier });
		}

		// Items hidden by their disable mode (Times without best times, Cards without cards) leave the grid; goto opens
		// a layer, back (or Escape) returns to the one before it, and with none before it stays.
		[Fact]
		public void MainMenuCommandsOpenLayersAndGoBackAndToggleTheTime()
		{
			Start("Start");
			// With Times and Cards hidden, Right finds no item, and Start Game stays selected.
			Press("RightArrow");
			Assert.Equal("Main: Start Game", Menu());
			// With no cards owned, "cards" opens nothing.
			MainMenuController.RunCommand("cards", null);
			Assert.Equal("Main: Start Game", Menu());
			MainMenuController.RunCommand("time", null);
			Assert.True(GlobalProfile.Instance.DisplayTime);

			// 70.5 seconds shows as 00:01:10.50.
			GlobalProfile.Instance.FastestFireIce = 70.5f;
			MainMenuController.RunCommand("goto Times", null);
			Assert.Equal("Times: Back", Menu());
			Assert.Equal("00:01:10.50", GameObject.Find("Fire Sword and Ice Wand").GetComponent<TextMesh>().text);
			Assert.Equal("--:--:--.--", GameObject.Find("All Tools").GetComponent<TextMesh>().text);
			Press("Escape");
			Press("RightArrow");
			Assert.Equal("Main: Times", Menu());
			// The main layer has none before it, so "back" stays where it is.
			MainMenuController.RunCommand("back", null);
			Assert.Equal("Main: Times", Menu());
			Assert.Throws<ArgumentException>(() => MainMenuController.RunCommand("goto Nowhere", null));
			Assert.Empty(Exceptions);
		}

		// The card screen shows the owned cards in order, pages to the next and the one before, stops at both ends, and
		// closes on the accept button's release.
		[Fact]
		public void TheCardScreenPagesThroughTheOwnedCardsInOrder()
		{
			Start("Start");
			// The cards are unlocked out of order; the screen still starts on the first in its own
			// order.
			GlobalProfile.Instance.UnlockCard(12);
			GlobalProfile.Instance.UnlockCard(3);
			MainMenuController.RunCommand("cards", null);
			Frames(2);
			Func<string> title = () => GameObject.Find("Card Title").GetComponent<TextMesh>().text;
			Assert.Equal("Fishbun", title());
			// Left on the first card stays there, and the second Right below stops at the last
			// card.
			Press("LeftArrow");
			Assert.Equal("Fishbun", title());
			Press("RightArrow");
			Press("RightArrow");
			Assert.Equal("Turdinacart", title());
			Press("MenuAccept");
			Assert.Null(GameObject.Find("Card Title"));
			Assert.Equal("Main: Start Game", Menu());
			Assert.Empty(Exceptions);
		}

		// Pausing waits for every lock to be lifted and for the world's input layer.
		[Fact]
		public void PauseLocksKeepThePauseMenuShut()
		{
			Start("World");
			// Locking by the same name twice does not count twice: one unlock of "map" lifts it,
			// as the last Pause shows.
			PauseMenuController.LockPausing("map");
			PauseMenuController.LockPausing("map");
			PauseMenuController.LockPausing("tippsie");
			PauseMenuController.UnlockPausing("map");
			Press("Pause");
			Assert.False(PauseMenuController.IsShowing);
			PauseMenuController.UnlockPausing("tippsie");
			// Any input layer but World keeps the pause menu shut, even with no locks.
			Input.Manager.CurrentLayer = Input.Layer.Map;
			Press("Pause");
			Assert.False(PauseMenuController.IsShowing);
			Input.Manager.CurrentLayer = Input.Layer.World;
			Press("Pause");
			Assert.True(PauseMenuController.IsShowing);
			Assert.True(UpdateManager.GetPause(UpdateLayer.Zero));
			Assert.Empty(Exceptions);
			PauseMenuController.Hide();
		}

		// Reset Room closes the pause menu as Resume does: Escape then opens it again.
		[Fact]
		public void AfterResetRoomEscapeOpensThePauseMenuAgain()
		{
			Start("World");
			Press("Escape");
			// Escape opens the menu; four rows down is Reset Room.
			for (int i = 0; i < 4; i++)
				Press("DownArrow");
			Press("MenuAccept");
			Assert.False(PauseMenuController.IsShowing);
			Frames(70);

			Press("Escape");
			Assert.True(PauseMenuController.IsShowing);
			Press("Escape");
			Assert.False(PauseMenuController.IsShowing);
			Assert.Empty(Exceptions);
		}

		// Escape runs the newest back action only: in play it opens the pause menu, then it leaves the control help, the
		// options layer and at last the pause menu, one at a time.
		[Fact]
		public void EscapeGoesBackOneScreenAtATime()
		{
			Start("World");
			Press("Escape");
			Assert.True(PauseMenuController.IsShowing);
			Press("DownArrow");
			Press("MenuAccept");
			Press("Escape");
			Assert.Equal(PauseMenuLayer.Layer.Start, Pause().Layer);
			Press("DownArrow");
			Press("DownArrow");
			Press("MenuAccept");
			Assert.NotNull(GameObject.Find("Controls"));
			Press("Escape");
			Assert.Null(GameObject.Find("Controls"));
			// After the control help closes, the cursor is back on its row, three below the top.
			Assert.Equal(new[] { 0, -3 }, new[] { Pause().ActualLayer.X, Pause().ActualLayer.Y });
			Press("Escape");
			Assert.False(PauseMenuController.IsShowing);
			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(Exceptions);
		}
	}
}
