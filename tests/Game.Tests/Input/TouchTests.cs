using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The touch controls on a phone (screen 1280 x 720): the HUD's pad (middle 160,160, 240 wide), weapon button
	// (1180,100) and pause chord (60,660 and 1220,660); the pause menu's rows at x 560 from y 540 down by 72, its
	// volume bars from x 560 to 800; the main menu's rows at x 280 from y 522 down by 108.
	public class TouchTests
	{
		/// <summary>
		/// Android makes the touch controls active; the music multiplier starts at full so the
		/// volume bar tests begin from a known value.
		/// </summary>
		public TouchTests()
		{
			Harness.Reset();
			EngineHost.Platform = RuntimePlatform.Android;
			MusicPlayer.MusicMultiplier = 1f;
		}

		private static Vector2 Feet { get { return Services.Player.Character.FeetPosition; } }

		// Fingers (Mouse0, Mouse1) held at a screen point for some frames; then let go unless more follows.
		private static void Press(float x, float y, int frames = 3, bool letGo = true, params string[] fingers)
		{
			EngineHost.SetPointer(new Vector2(x, y));
			// With no finger named, one finger (Mouse0) is held. The pause chord names both so
			// that the first corner stays held.
			EngineHost.SetHeld(fingers.Length == 0 ? new[] { "Mouse0" } : fingers);
			Frames(frames);
			if (letGo)
			{
				// Letting go clears every held key at once, and the three frames let the release
				// be seen before the next press.
				EngineHost.SetHeld(new string[0]);
				Frames(3);
			}
		}

		private static void Start(string scene)
		{
			WorldHarness.Start(scene: scene);
			Frames(15);
		}

		// The World with the move controls TouchIcons (Move Controls unchecked): the pad is drawn.
		private static void StartWithPad()
		{
			Start("World");
			// The mode is set after the scene has started, and the two frames let the HUD show the
			// pad.
			GlobalProfile.Instance.TouchControlMode = GlobalProfile.TouchMode.TouchIcons;
			Frames(2);
		}

		// The pause chord, then the pause menu's Options.
		private static void OpenOptions()
		{
			// The first corner is held without letting go, so the second press adds a finger while
			// the first is still down.
			Press(60, 660, 3, false);
			Press(1220, 660, 3, true, "Mouse0", "Mouse1");
			// The pause menu's second row (540 - 72 = 468) opens Options.
			Press(560, 468);
		}

		private static Vector2 Walked(float x, float y)
		{
			Vector2 start = Feet;
			Press(x, y, 30);
			return Feet - start;
		}

		[Fact]
		public void ThePadWalksIttleTheWayItIsPressedUntilLetGo()
		{
			StartWithPad();
			Vector2 start = Feet;
			// This is 100 right of the pad's middle, inside its 120 half width, so Ittle walks
			// right only.
			Press(260, 160, 30, false);
			Assert.True(Feet.x > start.x + 1f);
			Assert.Equal(start.y, Feet.y);
			Assert.Equal(PlayerAnimation.Walking, Services.Player.Animator.State);
			EngineHost.SetHeld(new string[0]);
			Frames(3);
			Vector2 stopped = Feet;
			Frames(20);
			Assert.Equal(stopped, Feet);
			Assert.Empty(Exceptions);
		}

		// A press on the pad's middle moves nothing; a finger slid onto it keeps the way it went, one slid off the pad
		// stops; a press as far up as right goes both ways.
		[Fact]
		public void ThePadsMiddleIsADeadZone()
		{
			StartWithPad();
			Vector2 start = Feet;
			Press(160, 160, 20);
			Assert.Equal(start, Feet);

			// A press 100 off the middle along y starts the walk; the finger then slides to the
			// middle without being lifted.
			Press(160, 60, 10, false);
			Press(160, 160, 20, false);
			Vector2 slid = Feet;
			Assert.True(slid.y > start.y + 1f);
			// The screen's middle lies off the pad; the two frames let the stop take effect before
			// the position is read.
			Press(640, 360, 2, false);
			Vector2 off = Feet;
			Press(640, 360, 20);
			Assert.Equal(off, Feet);

			// This is 90 off the middle along both axes, so Ittle walks along both.
			Press(250, 250, 20);
			Assert.True(Feet.x > slid.x + 0.5f && Feet.y < slid.y - 0.5f);
			Assert.Empty(Exceptions);
		}

		// The move controls TouchScreen (the default): no pad; a finger held anywhere walks Ittle the way it lies from the
		// screen's middle, but not one held on a button.
		[Fact]
		public void WithoutThePadAFingerOnTheScreenWalksIttleFromItsMiddle()
		{
			Start("World");
			Assert.False(GameObject.Find("HUD").transform.Find("Pad").gameObject.activeInHierarchy);
			// This point is on the screen middle's row, so only x may change.
			Vector2 walked = Walked(1100, 360);
			Assert.True(walked.x > 1f && walked.y == 0f);
			Assert.True(Walked(640, 100).y > 1f);
			// 1180,100 is the weapon button, so a finger there walks nothing.
			Assert.Equal(Vector2.zero, Walked(1180, 100));
			Assert.Empty(Exceptions);
		}

		// Unchecking Move Controls in the pause menu brings the pad, and its D-Pad Size row; at size 1 a press far right
		// of the small pad's middle lies inside the larger pad and walks Ittle right.
		[Fact]
		public void MoveControlsUncheckedBringThePadWhichDPadSizeGrows()
		{
			Start("World");
			OpenOptions();
			Assert.Null(GameObject.Find("D-Pad Size"));
			// Fourth row (540 - 3 * 72 = 324) is Move Controls.
			Press(560, 324, 1);
			Assert.Equal(GlobalProfile.TouchMode.TouchIcons, GlobalProfile.Instance.TouchControlMode);
			Assert.NotNull(GameObject.Find("D-Pad Size"));
			Assert.True(GameObject.Find("HUD").transform.Find("Pad").gameObject.activeInHierarchy);
			// 800 is the bars' right end, so D-Pad Size becomes 1.
			Press(800, 252, 1);
			Assert.Equal(1f, GlobalProfile.Instance.DPadScale);
			// The sixth row (180) and then the top row (540) leave the menu, as the next assert
			// shows.
			Press(560, 180, 1);
			Press(560, 540, 1);
			Assert.False(PauseMenuController.IsShowing);

			// This is 400 right of the small pad's middle, a point reached only by the larger pad.
			Assert.True(Walked(560, 340).x > 1f);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheWeaponButtonSwingsTheStickAndTheLockedIceWandDoesNothing()
		{
			Start("World");
			// This is 130 left of the weapon button; the locked tool there leaves Ittle standing.
			Press(1050, 100, 1);
			Assert.Equal(PlayerAnimation.Standing, Services.Player.Animator.State);
			Press(1180, 100, 1, false);
			Assert.Equal(PlayerAnimation.StickUse, Services.Player.Animator.State);
			Assert.Empty(Exceptions);
		}

		// The pause chord fires only while both corners are held; a release lets go of both, also when the chord took
		// the game to the pause menu.
		[Fact]
		public void ThePauseChordNeedsBothCornersAtOnce()
		{
			Start("World");
			// Each corner is pressed and let go alone, so they are never held together.
			Press(60, 660);
			Press(1220, 660);
			Assert.False(PauseMenuController.IsShowing);
			Press(60, 660, 3, false);
			Press(1220, 660, 3, true, "Mouse0", "Mouse1");
			Assert.True(PauseMenuController.IsShowing);

			// The top row (540) closes the menu.
			Press(560, 540);
			Assert.False(PauseMenuController.IsShowing);
			// One corner alone must not reopen it: the chord's release let go of both fingers.
			Press(1220, 660);
			Assert.False(PauseMenuController.IsShowing);
			Assert.Empty(Exceptions);
		}

		// A volume bar sets the percent where it is pressed (rounded to a tenth); a press elsewhere in the menu changes nothing.
		[Fact]
		public void APauseMenuVolumeBarSetsThePercentWhereItIsPressed()
		{
			Start("World");
			OpenOptions();
			Assert.Equal(PauseMenuLayer.Layer.Options, ((PauseMenuController)Object.FindObjectOfType(typeof(PauseMenuController))).Layer);
			// On a bar from 560 to 800, (728 - 560) / 240 = 0.7.
			Press(728, 540);
			Assert.Equal(0.7f, MusicPlayer.MusicMultiplier, 3);
			// (570 - 560) / 240 is about 0.04, which rounds to 0.
			Press(570, 540);
			Assert.Equal(0f, MusicPlayer.MusicMultiplier, 3);
			// 1000 is past the bar's end, so the value stays at 0.
			Press(1000, 540);
			Assert.Equal(0f, MusicPlayer.MusicMultiplier, 3);
			Assert.Empty(Exceptions);
			PauseMenuController.Hide();
		}

		// A main menu item runs its command where it is pressed, and only on a touch platform; a press outside every
		// item runs none.
		[Fact]
		public void AMainMenuItemRunsItsCommandWhenPressed()
		{
			// On a desktop platform a press on the second row (522 - 108 = 414) runs nothing, and
			// the main layer stays open.
			EngineHost.Platform = RuntimePlatform.WindowsPlayer;
			Start("Start");
			Press(280, 414);
			Assert.True(GameObject.Find("Start Game").activeInHierarchy);
			Assert.Empty(Exceptions);

			Harness.Reset();
			EngineHost.Platform = RuntimePlatform.IPhonePlayer;
			Start("Start");
			// 640,650 is above every row.
			Press(640, 650);
			// 470 falls between the first row (522) and the second (414), on no item.
			Press(280, 470);
			Assert.True(GameObject.Find("Start Game").activeInHierarchy);
			// The second row's command opens the layer that holds Music.
			Press(280, 414);
			Assert.NotNull(GameObject.Find("Music"));
			Assert.Empty(Exceptions);
		}
	}
}
