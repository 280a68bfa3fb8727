using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Who speaks to Ittle: Tippsie, asked with the Tippsie button; the sign at 56,67 of room 2,4 (MAINPATH floor 0);
	// the remarkable spot at 39,71 of room 1,4, on her way west along row 71.
	public class TipsAndSignsTests
	{
		private readonly List<string> exceptions = new List<string>();

		public TipsAndSignsTests()
		{
			Harness.Reset();
			Application.RegisterLogCallback((text, stack, type) =>
			{
				// The music's own faults on a zone change are issue 13's.
				if (type == LogType.Exception && !stack.Contains("at Tracks."))
					exceptions.Add(text + "\n" + stack);
			});
		}

		private static Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

		private static void Hold(int frames, params string[] keys)
		{
			EngineHost.SetHeld(keys);
			Harness.Frames(frames);
			EngineHost.SetHeld(new string[0]);
		}

		// Asks Tippsie: the tip she gives, which the next press puts away.
		private static string Ask()
		{
			Hold(1, "Tippsie");
			Harness.Frames(2);
			string tip = ChestAndMapTests.Shown("Tip Text");
			Hold(1, "Tippsie");
			Harness.Frames(2);
			Assert.Null(ChestAndMapTests.Shown("Tip Text"));
			return tip;
		}

		private static string Bubble { get { return ChestAndMapTests.Shown("Text"); } }

		[Fact]
		public void TippsieGivesTheTipOfTheMainPathThenInTheCaveTheTipOfTheCave()
		{
			WorldHarness.StartAt(3, 2, 71, 44);
			Assert.Equal(ChestAndMapTests.Says("TippsieAfterTutorial"), Ask());

			EngineHost.SetHeld(new[] { "UpArrow" });
			for (int i = 0; i < 300 && (Services.World.ActiveZone.Name != "CAVE" || Services.World.TransitionActive); i++)
				Harness.Frames();
			EngineHost.SetHeld(new string[0]);
			Harness.Frames(20);
			Assert.Equal(ChestAndMapTests.Says("TippsieCave"), Ask());
			Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
		}

		// What Ittle has done so far comes before where she is.
		[Fact]
		public void TheTipFollowsTheProgressBeforeThePlace()
		{
			WorldHarness.Start();
			List<string> tips = new List<string> { Ask() };
			ProgressionTracker.ForceSetCurrentZone("CAVE");
			tips.Add(Ask());
			Profile.EnteredTutorial = new Profile.Progress(true);
			tips.Add(Ask());
			Profile.CompletedTutorial = new Profile.Progress(true);
			tips.Add(Ask());
			ProgressionTracker.ForceSetCurrentZone("MAINPATH");
			tips.Add(Ask());
			Profile.EnteredCastle = new Profile.Progress(true);
			tips.Add(Ask());
			Profile.DefeatedCastleBoss = new Profile.Progress(true);
			tips.Add(Ask());

			Assert.Equal(new[] { "TippsieBeforeTutorial", "TippsieBeforeTutorial", "TippsieDuringTutorial", "TippsieCave", "TippsieAfterTutorial",
				"TippsieGetBackInCastle", "TippsieDefeatedCastleBossBeforeArtifact" }.Select(ChestAndMapTests.Says), tips);
			Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
		}

		[Fact]
		public void TheSignSpeaksToIttleBelowItFacingItButNotBesideIt()
		{
			WorldHarness.StartAt(2, 4, 56, 72);
			Hold(60, "UpArrow");
			Assert.Equal(ChestAndMapTests.Says("SignChests"), Bubble);

			Hold(12, "DownArrow");
			Hold(15, "RightArrow");
			Hold(24, "UpArrow");
			Hold(12, "LeftArrow");
			Harness.Frames(15);
			Assert.Equal(new Point(57, 67), Services.Player.Character.FeetPosition.ToTilePosition());
			Assert.Null(Bubble);
			Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
		}

		// It speaks within a tile and a half below it, to Ittle facing up and not too far to the side.
		[Fact]
		public void TheSignSpeaksOnlyToIttleCloseBelowItAndFacingUp()
		{
			WorldHarness.StartAt(2, 4, 56, 72);
			string[] heard = new string[4];
			Vector2[] feet = { new Vector2(56.5f, 68.5f), new Vector2(56.5f, 68.5f), new Vector2(57.2f, 68.5f), new Vector2(56.5f, 69.5f) };
			Direction[] facing = { Direction.Up, Direction.Down, Direction.Up, Direction.Up };
			for (int i = 0; i < heard.Length; i++)
			{
				Services.Player.Character.SetFeetPosition(new Vector2(62.5f, 73.5f));
				Harness.Frames(15);
				Services.Player.Character.SetFeetPosition(feet[i]);
				Services.Player.Animator.LookDirection = facing[i];
				Harness.Frames(15);
				heard[i] = Bubble;
			}

			string says = ChestAndMapTests.Says("SignChests");
			Assert.Equal(new[] { says, null, says, null }, heard);
			Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
		}

		[Fact]
		public void PassingTheRemarkableSpotIttleRemarksOnItThenLetsItBe()
		{
			WorldHarness.StartAt(1, 4, 44, 71);
			string remark = null;
			EngineHost.SetHeld(new[] { "LeftArrow" });
			for (int i = 0; i < 120 && Services.Player.Character.FeetPosition.x > 37; i++)
			{
				Harness.Frames();
				remark = remark ?? Bubble;
			}
			EngineHost.SetHeld(new string[0]);
			Harness.Frames(15);

			Assert.Equal(ChestAndMapTests.Says("RemarkOddTile"), remark);
			Assert.Null(Bubble);
			Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
		}
	}
}
