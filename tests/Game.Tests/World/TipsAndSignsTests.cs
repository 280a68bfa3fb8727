using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Utility;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// Who speaks to Ittle: Tippsie, asked with the Tippsie button; the sign at 56,67 of room 2,4 (MAINPATH floor 0);
	// the remarkable spot at 39,71 of room 1,4, on her way west along row 71.
	public class TipsAndSignsTests
	{
		public TipsAndSignsTests()
		{
			Harness.Reset();
		}

		private static Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

		// Asks Tippsie: the tip she gives, which the next press puts away.
		private static string Ask()
		{
			// The first press shows a tip; the second puts it away, so the next Ask starts with
			// none shown.
			Hold(1, "Tippsie");
			Frames(2);
			string tip = Shown("Tip Text");
			Hold(1, "Tippsie");
			Frames(2);
			Assert.Null(Shown("Tip Text"));
			return tip;
		}

		private static string Bubble { get { return Shown("Text"); } }

		[Fact]
		public void TippsieGivesTheTipOfTheMainPathThenInTheCaveTheTipOfTheCave()
		{
			WorldHarness.StartAt(3, 2, 71, 44);
			Assert.Equal(Says("TippsieAfterTutorial"), Ask());

			// Up is held through the CAVE's zone door until the transition is over.
			Until(() => Services.World.ActiveZone.Name == "CAVE" && !Services.World.TransitionActive, 300, "UpArrow");
			Frames(20);
			Assert.Equal(Says("TippsieCave"), Ask());
			Assert.Empty(Exceptions);
		}

		// What Ittle has done so far comes before where she is.
		[Fact]
		public void TheTipFollowsTheProgressBeforeThePlace()
		{
			WorldHarness.Start();
			List<string> tips = new List<string> { Ask() };
			// The zone alone doesn't change the tip before the tutorial; the progress flags decide
			// first.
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
				"TippsieGetBackInCastle", "TippsieDefeatedCastleBossBeforeArtifact" }.Select(Says), tips);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheSignSpeaksToIttleBelowItFacingItButNotBesideIt()
		{
			WorldHarness.StartAt(2, 4, 56, 72);
			// She walks up from 56,72 until the sign stops her on the tile below it.
			Hold(60, "UpArrow");
			Assert.Equal(Says("SignChests"), Bubble);

			// This goes around the sign to 57,67 beside it, facing left toward it.
			Hold(12, "DownArrow");
			Hold(15, "RightArrow");
			Hold(24, "UpArrow");
			Hold(12, "LeftArrow");
			Frames(15);
			Assert.Equal(new Point(57, 67), Services.Player.Character.FeetPosition.ToTilePosition());
			Assert.Null(Bubble);
			Assert.Empty(Exceptions);
		}

		// It speaks within a tile and a half below it, to Ittle facing up and not too far to the side.
		[Fact]
		public void TheSignSpeaksOnlyToIttleCloseBelowItAndFacingUp()
		{
			WorldHarness.StartAt(2, 4, 56, 72);
			string[] heard = new string[4];
			// These cases are: below and facing up; below and facing down; 0.7 to the side; and
			// one tile lower.
			Vector2[] feet = { new Vector2(56.5f, 68.5f), new Vector2(56.5f, 68.5f), new Vector2(57.2f, 68.5f), new Vector2(56.5f, 69.5f) };
			Direction[] facing = { Direction.Up, Direction.Down, Direction.Up, Direction.Up };
			for (int i = 0; i < heard.Length; i++)
			{
				// Between the cases she is moved away so the previous bubble closes and the sign
				// is approached anew.
				Services.Player.Character.SetFeetPosition(new Vector2(62.5f, 73.5f));
				Frames(15);
				Services.Player.Character.SetFeetPosition(feet[i]);
				Services.Player.Animator.LookDirection = facing[i];
				Frames(15);
				heard[i] = Bubble;
			}

			string says = Says("SignChests");
			Assert.Equal(new[] { says, null, says, null }, heard);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void PassingTheRemarkableSpotIttleRemarksOnItThenLetsItBe()
		{
			WorldHarness.StartAt(1, 4, 44, 71);
			string remark = null;
			EngineHost.SetHeld(new[] { "LeftArrow" });
			// She walks west until her feet pass x 37 with the spot at 39, for at most two
			// seconds.
			for (int i = 0; i < 120 && Services.Player.Character.FeetPosition.x > 37; i++)
			{
				Frames();
				// Only the first bubble seen is kept.
				remark = remark ?? Bubble;
			}
			EngineHost.SetHeld(new string[0]);
			Frames(15);

			Assert.Equal(Says("RemarkOddTile"), remark);
			// Once she has passed the spot, nothing is left shown.
			Assert.Null(Bubble);
			Assert.Empty(Exceptions);
		}
	}
}
