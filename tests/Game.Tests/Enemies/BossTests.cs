using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Utility;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The bosses in their rooms of the World scene (World.txt: room 0,1 of FIRE, PORTAL and ICE floor 0, CASTLE 3,2, MAINPATH
	// 6,3): Ittle, with sixteen health and the cutscene of the first heart watched, comes in at the room's door, the middle of
	// its bottom wall.
	public class BossTests
	{
		public BossTests()
		{
			Harness.Reset();
			MechaItan.ResetPhase();
			WorldHarness.Start();
			Profile profile = Services.ProfileManager.ActiveProfile;
			profile.PaperPieces = 12;
			Ittle.SetHealth(16);
			profile.SetCutsceneWatched(15, true);
		}

		private static Player Ittle { get { return Services.Player; } }

		// Ittle, with the tools named ("FIRE", "ICE", "PORTAL"), comes in at the door of room x,y of the zone's floor;
		// the intro runs: the world camera goes to the boss, the screen flashes, its cutscene plays, the boss's music begins;
		// then it fights.
		private static T Enter<T>(string zone, int floor, int x, int y, params string[] tools) where T : Enemy
		{
			Profile profile = Services.ProfileManager.ActiveProfile;
			profile.FireSwordUnlocked = new Profile.Progress(tools.Contains("FIRE"), 0f);
			profile.IceWandUnlocked = new Profile.Progress(tools.Contains("ICE"), 0f);
			profile.PortalWandUnlocked = new Profile.Progress(tools.Contains("PORTAL"), 0f);
			Ittle.RefreshTools();
			Point origin = new Point(x, y).ToTilePositionFromRoom();
			WorldHarness.Enter(zone, floor, x, y, origin.X + 8, origin.Y + 11);
			T boss = ((Room)Services.World.ActiveRoom).Enemies.OfType<T>().Single();
			Until(() => Services.WorldCamera.IsDetached && Enemy.CurrentBoss == (IBoss)boss, 150);
			Until(() => Services.PostProcessCamera.Overlay.FlashStrength > 0f, 400);
			PagesThroughCutscene(600);
			Until(() => Enemy.CurrentBoss.IntroCutsceneDone, 900);
			Assert.Contains(Services.AudioManager.MusicPlayer.Tracks, t => t.Value is Tracks.Boss && t.Value.IsOngoing);
			Until(() => !Services.WorldCamera.IsDetached, 200);
			Frames(90);
			return boss;
		}

		// The boss dies: the world camera goes to it (Ittle pages through the cutscene MechaItan's death plays) and back,
		// confetti flies (not for MechaItan, who fades away), its music ends and the room's monster door opens.
		private static void Dies(Enemy boss)
		{
			Until(() => Services.WorldCamera.IsDetached, 60);
			for (int i = 0; i < 900 && Services.WorldCamera.IsDetached; i++)
			{
				if (Input.Manager.CurrentLayer == Input.Layer.Cutscene)
					PagesThroughCutscene(0);
				Frames();
			}
			Assert.False(boss.IsAlive);
			Assert.Equal(!(boss is MechaItan), Shows("BossConfetti"));
			Assert.DoesNotContain(Services.AudioManager.MusicPlayer.Tracks, t => t.Value is Tracks.Boss && t.Value.IsOngoing);
			Until(() => All<NewDoor>().Single().IsOpen, 600);
		}

		// A cutscene begins within the frames; Ittle pages through it.
		private static void PagesThroughCutscene(int within)
		{
			Until(() => Input.Manager.CurrentLayer == Input.Layer.Cutscene, within);
			for (int i = 0; i < 60 && Input.Manager.CurrentLayer == Input.Layer.Cutscene; i++)
			{
				Hold(1, "Attack");
				Frames(20);
			}
			Assert.NotEqual(Input.Layer.Cutscene, Input.Manager.CurrentLayer);
			Frames(30);
		}

		// Ittle walks to the middle of the tile, along the longer way or, for a while when she gets no nearer (a wall, a fire
		// that throws her back), the other.
		private static void WalkTo(int x, int y, int max = 900)
		{
			int detour = 0;
			System.Func<Vector2> to = () => new Vector2(x + 0.5f, y + 0.5f) - Ittle.Character.FeetPosition;
			for (int i = 0; i < max && (Mathf.Abs(to().x) > 0.045f || Mathf.Abs(to().y) > 0.045f); i++)
			{
				float before = to().magnitude;
				bool alongX = (Mathf.Abs(to().x) > Mathf.Abs(to().y) || Mathf.Abs(to().y) <= 0.045f) != detour > 0 && Mathf.Abs(to().x) > 0.045f;
				float way = alongX ? to().x : to().y;
				Hold(Mathf.Clamp((int)(Mathf.Abs(way) * 12f), 1, 6), Arrow(alongX ? new Vector2(way, 0f) : new Vector2(0f, way)));
				detour = to().magnitude >= before && detour == 0 ? 20 : Mathf.Max(0, detour - 1);
			}
			Assert.True(Mathf.Abs(to().x) <= 0.045f && Mathf.Abs(to().y) <= 0.045f);
		}

		// Ittle turns that way and uses the button.
		private static void Use(string arrow, string button)
		{
			Hold(1, arrow);
			Hold(1, button);
		}

		// Ittle goes up to the boss and uses the button on it.
		private static void Use(Enemy boss, string button)
		{
			System.Func<Vector2> to = () => boss.Character.Collider.Center - Ittle.Character.Center;
			for (int i = 0; i < 300 && to().magnitude > 1.6f; i++)
				Hold(1, Arrow(to()));
			Use(Arrow(to()), button);
		}

		// The shots in flight (with their shadow; a removed one may linger for its particles).
		private static T[] Flying<T>() where T : Projectile
		{
			return All<T>().Where(shot => shot.GetComponentInChildren<PackedSprite>() != null).ToArray();
		}

		[Fact]
		public void TheRubyChargesAndOnlyTheBombsItsPadDropsHurtIt()
		{
			TheRuby ruby = Enter<TheRuby>("FIRE", 0, 0, 1, "FIRE", "ICE");
			Use(ruby, "Attack");
			Until(() => Shows("BlockSpark"), 30);
			Frames(30);
			Use(ruby, "IceWand");
			Frames(60);
			Assert.Equal(4, ruby.Character.Health);

			for (int health = 4; health > 0; health--)
			{
				// The pad drops a bomb; Ittle, beside it, lights it when the boss begins its charge at her.
				WalkTo(20, 35);
				Until(() => All<Bomb>().Any(b => !b.IsDestroying), 60);
				WalkTo(24, 28);
				Until(() => Playing(ruby) == "TellUp", 3000);
				Use("RightArrow", "Attack");
				Until(() => ruby.Character.Health < health, 200);
				if (health == 1)
					break;

				// It jumps off, three enemies land in its place; when they are dead (as Ittle's sword kills them), it comes back.
				Until(() => All<Enemy>().Count(e => e.SpawnedByBoss && e.IsAlive) == 3, 300);
				Frames(120);
				foreach (Enemy enemy in All<Enemy>().Where(e => e.SpawnedByBoss && e.IsAlive))
					enemy.Character.Kill();
				Until(() => !ruby.IsJumping, 300);
			}

			Dies(ruby);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheRubyBlockingInTheMiddleOfItsChargeDoesNotHurtIttle()
		{
			TheRuby ruby = Enter<TheRuby>("FIRE", 0, 0, 1, "FIRE", "ICE");
			// Below it at the door, facing it, Ittle swings as it charges down at her: it blocks, and stands; she walks up to it.
			Until(() => Playing(ruby) == "TellDown", 600);
			Until(() => Playing(ruby) == "Down", 60);
			Use("UpArrow", "Attack");
			Until(() => Playing(ruby) == "DefenseDown", 30);
			Frames(40);
			Hold(20, "UpArrow");
			Frames(20);
			Assert.Equal(16, Ittle.Character.Health);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void DeerJennyIsHurtOnlyByHerOwnBallSentBack()
		{
			DeerJenny jenny = Enter<DeerJenny>("PORTAL", 0, 0, 1, "FIRE", "ICE");
			Use(jenny, "Attack");
			Until(() => Shows("BlockSpark"), 30);
			Until(() => All<MagicOrb>().Any(), 600);
			Until(() => All<MagicOrbBullet>().Count() == 8, 200);
			Assert.Equal(3, jenny.Character.Health);

			// She shows the way her ball will fly; Ittle waits in its way and, as it comes, turns to it and swings.
			Dictionary<string, Point> ways = new Dictionary<string, Point> { { "Right", new Point(29, 31) }, { "Left", new Point(21, 31) }, { "Up", new Point(25, 28) }, { "Down", new Point(25, 35) } };
			System.Func<bool> near = () => Flying<DeerJennyMagicBall>().Any(b => (b.Collider.Center - Ittle.Character.Center).magnitude < 1.7f);
			for (int round = 0; round < 6 && jenny.IsAlive; round++)
			{
				Until(() => Playing(jenny) == "Ultra", 1200);
				Until(() => Playing(jenny) != "Ultra", 120);
				Point way = ways[Playing(jenny)];
				int health = jenny.Character.Health;
				for (int i = 0; i < 300 && !near(); i++)
				{
					WalkTo(way.X, way.Y);
					Frames();
				}
				Use(Arrow(jenny.Character.Collider.Center - Ittle.Character.Center), "Attack");
				Until(() => jenny.Character.Health < health || !Flying<DeerJennyMagicBall>().Any(), 200);
			}

			Dies(jenny);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheLichousTurnipIsHurtByItsBallSentBackAndThenBurnsUntilIceHasPutOutItsOrbs()
		{
			TheLichousTurnip turnip = Enter<TheLichousTurnip>("ICE", 1, 0, 1, "FIRE", "ICE");
			System.Func<int> orbs = () => turnip.GetComponentsInChildren<UnityEngine.ParticleSystem>().Count(p => p.name.StartsWith("Orb") && p.isPlaying);
			Use(turnip, "Attack");
			Until(() => Shows("BlockSpark"), 30);
			Use(turnip, "IceWand");
			Frames(60);
			Assert.Equal(3, turnip.Character.Health);

			System.Func<bool> near = () => Flying<TheLichousMagicBall>().Any(b => (b.Collider.Center - Ittle.Character.Center).magnitude < 1.7f);
			for (int round = 0; round < 10 && turnip.IsAlive; round++)
			{
				// Ittle keeps below the turnip, in line with where its ball comes from, and sends the ball back.
				int health = turnip.Character.Health;
				for (int i = 0; i < 600 && !near(); i++)
				{
					WalkTo(Mathf.FloorToInt(turnip.Position2D.Position.x + 0.25f), 36);
					Frames();
				}
				Use(Arrow(Flying<TheLichousMagicBall>().First().Collider.Center - Ittle.Character.Center), "Attack");
				Until(() => turnip.Character.Health < health || !Flying<TheLichousMagicBall>().Any(), 200);
				if (turnip.Character.Health == health || !turnip.IsAlive)
					continue;

				// Hurt, it burns and chases her: in line with it, she puts out its three orbs with the ice wand.
				Until(() => orbs() == 3, 120);
				for (int i = 0; i < 900 && orbs() > 0; i++)
				{
					Vector2 to = turnip.Character.Collider.Center - Ittle.Character.Center;
					if (Mathf.Min(Mathf.Abs(to.x), Mathf.Abs(to.y)) < 0.6f)
						Use(Arrow(to), "IceWand");
					else
						Hold(2, Arrow(Mathf.Abs(to.x) < Mathf.Abs(to.y) ? new Vector2(to.x, 0f) : new Vector2(0f, to.y)));
				}
				Assert.Equal(0, orbs());
			}

			Dies(turnip);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheFishbunjinIsHurtOnlyByItsOwnDumbbellsSentBackAndTakesItsBellWithItWhenItDies()
		{
			// Its room, 6,3 of MAINPATH floor 0, has no intro: it fights as soon as Ittle comes in at its door.
			WorldHarness.Enter("MAINPATH", 0, 6, 3, 127, 63);
			Fishbunjin fishbunjin = ((Room)Services.World.ActiveRoom).Enemies.OfType<Fishbunjin>().Single();
			Use(fishbunjin, "Attack");
			Until(() => Shows("BlockSpark"), 30);
			Assert.Equal(3, fishbunjin.Character.Health);

			// As a dumbbell or the bell comes near, Ittle turns to it and swings.
			System.Func<FishbunjinDumbbell> near = () => Flying<FishbunjinDumbbell>().FirstOrDefault(d => (d.Collider.Center - Ittle.Character.Center).magnitude < 1.7f);
			for (int i = 0; i < 3000 && fishbunjin.IsAlive; i++)
			{
				if (near() != null)
					Use(Arrow(near().Collider.Center - Ittle.Character.Center), "Attack");
				Frames();
			}

			Assert.False(fishbunjin.IsAlive);
			Until(() => Flying<FishbunjinDumbbell>().Length == 0, 400);
			Until(() => All<NewDoor>().Single().IsOpen, 600);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void MechaItanWithoutIttlesToolsSkipsEveryPhaseDropsTheMoneyChestAndTheStairsAndStaysBeatenAcrossASave()
		{
			MechaItan itan = Enter<MechaItan>("CASTLE", 0, 3, 2);
			Use(itan, "Attack");
			Frames(30);
			Assert.Equal(Constants.MechaItan.PhaseHealths[0], itan.Character.Health);
			// She steps back: within 3 tiles of him his death's cutscene would not play.
			Hold(24, "DownArrow");
			Until(() => !itan.IsAlive, 600);
			Dies(itan);
			Assert.True(Services.ProfileManager.ActiveProfile.IsCutsceneWatched(20));

			// Once Ittle has opened the chest he drops, the stairs up come down.
			WalkTo(77, 47);
			Hold(10, "UpArrow");
			Until(() => Services.Player.HasOpenedMoneyChestRecently, 60);
			Until(() => MechaItan.Stairs.Sprite.Visible, 300);
			Frames(200);

			// Saved and started again from the save, he does not come back; his stairs stay.
			EngineHost.Quit();
			Frames();
			Harness.Reset();
			WorldHarness.Start(keepSaves: true);
			Frames(300);
			Assert.Null(Enemy.CurrentBoss);
			Assert.True(MechaItan.Stairs.Sprite.Visible);
			WalkTo(75, 47);
			Hold(20, "UpArrow");
			Until(() => Services.World.ActiveFloor.Index == 1, 200);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void MechaItanRunsThePhaseOfIttlesIceWandWhereHisOwnLitBombsHurtHim()
		{
			MechaItan itan = Enter<MechaItan>("CASTLE", 0, 3, 2, "ICE");
			Until(() => itan.CurrentPhase == MechaItan.Phases.Ice, 150);
			Until(() => All<Bomb>().Any(b => b.Sprite.PackedSprite.animations[b.Sprite.PackedSprite.CurAnimIndex].name == "Lit"), 400);
			Until(() => itan.Character.Health < Constants.MechaItan.PhaseHealths[2], 3000);
			Assert.Equal(MechaItan.Phases.Ice, itan.CurrentPhase);
			Assert.Empty(Exceptions);
		}
	}
}
