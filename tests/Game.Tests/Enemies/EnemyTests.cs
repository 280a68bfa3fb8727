/*
 * Drives enemy behaviour in the World scene frame by frame through the shared Harness. The
 * constructor resets engine and profile state. Enter places Ittle in a room and returns the first
 * enemy of a type. WalkTo and Use steer her with held arrow keys and buttons, and each test then
 * waits with Until on enemies, Ittle's health or named objects. Every test ends by checking that
 * the game logged no exception since the reset.
 */
using System.Linq;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The enemies in their rooms of the World scene (floor 0 of MAINPATH, rows 5 and 6, each room walled in): Ittle, with
	// every tool, sixteen health and the enemies' cutscenes watched, is put into a room as a restart would, at its tile
	// 3,6 (counted from the room's top-left corner) unless a test says otherwise.
	public class EnemyTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every test; Reset must
		/// come first because it clears the engine and the exception list that the later steps
		/// fill.
		/// </summary>
		public EnemyTests()
		{
			Harness.Reset();
			WorldHarness.Start();
			WorldHarness.UnlockTools();
			Profile profile = Services.ProfileManager.ActiveProfile;
			profile.PaperPieces = 12;
			Ittle.SetHealth(16);
			// Each number is passed less one, so cutscene 7 is stored at index 6.
			foreach (int cutscene in new[] { 7, 8, 9, 17, 18 })
				profile.SetCutsceneWatched(cutscene - 1, true);
		}

		private static Player Ittle { get { return Services.Player; } }
		private static Room ActiveRoom { get { return (Room)Services.World.ActiveRoom; } }

		// Ittle enters room x,y at its tile tx,ty; atEntry runs when she can move, then the frames run until the enemies
		// have come out of their spawn smoke.
		private static T Enter<T>(int x, int y, int tx = 3, int ty = 6, System.Action atEntry = null) where T : Enemy
		{
			// The room's top-left tile plus tx, ty gives Ittle's tile, so the defaults put her 3
			// tiles right of and 6 below that corner.
			Point origin = new Point(x, y).ToTilePositionFromRoom();
			WorldHarness.Enter(x, y, origin.X + tx, origin.Y + ty);
			if (atEntry != null)
				atEntry();
			Frames(40);
			// First throws when the room holds no enemy of type T; for rooms with two, the tests
			// take the other one with Last.
			return ActiveRoom.Enemies.OfType<T>().First();
		}

		// Ittle walks towards the target, along the longer way or, for a while when that stops her, the other, until the
		// condition holds.
		private static void WalkTo(System.Func<Vector2> target, System.Func<bool> until, int max = 600)
		{
			// While detour is above zero the axis choice below is flipped, so a blocked Ittle
			// tries the shorter axis for a while.
			int detour = 0;
			// i steps by 2 because each Hold below runs two frames, so max counts frames.
			for (int i = 0; i < max && !until(); i += 2)
			{
				Vector2 to = target() - Ittle.Character.Center;
				Vector2 before = Ittle.Position;
				// Example: to = (5, -2) with detour 0 walks right; with detour 4 the comparison is
				// flipped and she walks up instead.
				Hold(2, Arrow((Mathf.Abs(to.x) > Mathf.Abs(to.y)) != detour > 0 ? new Vector2(to.x, 0f) : new Vector2(0f, to.y)));
				// A step that did not move her starts a detour of 10 steps, 20 frames; later
				// stalls during the detour do not restart it, they only count it down.
				detour = Ittle.Position == before && detour == 0 ? 10 : Mathf.Max(0, detour - 1);
			}
			// Fails the test when the condition never held within max frames.
			Assert.True(until());
		}

		// Ittle goes up to the enemy (near: within reach of her weapon; else in line with it, two to six tiles off), turns
		// to it and uses the button, up to times times until the condition holds.
		private static void Use(Enemy enemy, string button, System.Func<bool> until, bool near = true, int times = 10)
		{
			System.Func<Vector2> to = () => enemy.Character.Collider.Center - Ittle.Character.Center;
			// For a far approach the target is 3 units from the enemy along the main axis, on
			// Ittle's side: an enemy below her gives (0, -3), a spot above it.
			System.Func<Vector2> side = () => Mathf.Abs(to().x) < Mathf.Abs(to().y) ? new Vector2(0f, -Mathf.Sign(to().y) * 3f) : new Vector2(-Mathf.Sign(to().x) * 3f, 0f);
			// The far spot counts once she is within 0.3 of the enemy's row or column and between
			// 2 and 6 units off.
			System.Func<bool> there = () => near ? to().magnitude < 1.2f : Mathf.Min(Mathf.Abs(to().x), Mathf.Abs(to().y)) < 0.3f && to().magnitude > 2f && to().magnitude < 6f;
			for (int i = 0; i < times && !until(); i++)
			{
				// Each approach is capped at 300 frames and asserts it arrived, so an unreachable
				// enemy fails here rather than in the loop.
				WalkTo(() => enemy.Character.Collider.Center + (near ? Vector2.zero : side()), there, 300);
				// One frame of arrow turns her to the enemy before the button, so the swing or
				// shot goes its way.
				Hold(1, Arrow(to()));
				Hold(1, button);
				// Gives the attack 25 frames to land before until is checked again.
				Frames(25);
			}
			Assert.True(until());
		}

		private static bool Says(string text)
		{
			// Unlike Harness.Says, which looks a key up in Strings.txt, this matches the literal
			// text of any active TextMesh.
			return All<TextMesh>().Any(t => t.gameObject.activeInHierarchy && t.text == text);
		}

		private static Point Tile(Enemy enemy)
		{
			// Tiles come from the collider's centre, not the object's position.
			return enemy.Character.Collider.Center.ToTilePosition();
		}

		[Fact]
		public void TheCactusWakesWhenIttleComesNearHopsAtHerAndShootsThorns()
		{
			Cactus cactus = Enter<Cactus>(0, 5);
			Assert.True(Shows("EnemySpawn"));
			Frames(60);
			// Sixty frames after spawning, the Cactus has not left its tile.
			Assert.Equal(new Point(29, 84), Tile(cactus));

			// Walking right brings Ittle near; its hop shows as its tile moving left, towards her.
			Hold(62, "RightArrow");
			Until(() => Tile(cactus).X < 29, 120);
			// Waits for exactly 8 thorns at once, not at least 8.
			Until(() => All<Thorn>().Length == 8);
			Until(() => Ittle.Health < 16);

			Use(cactus, "Attack", () => cactus.Character.Health < 6);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheTitanFliesWeaponsGlanceOffItAndFrozenItFallsAsAnIceBlockThatMelts()
		{
			Titan titan = Enter<Titan>(1, 5);
			Point start = Tile(titan);
			Until(() => Tile(titan) != start, 120);

			Use(titan, "Attack", () => Shows("BlockSpark"));
			// Health still 3 after the spark shows the stick did no damage.
			Assert.Equal(3, titan.Character.Health);

			// near false makes Ittle fire the wand from 2 to 6 units off, in line with the Titan.
			Use(titan, "IceWand", () => titan.IsFrozen, false);
			// The frozen Titan is seen as frozen on its Pushable, the ice block.
			Until(() => titan.GetComponent<Pushable>().IsFrozen, 60);
			Use(titan, "Attack", () => !titan.IsAlive);
			Until(() => Shows("EnemyMelt"), 60);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void JennyRichBlueWalksShootsRoundsOfLasersAndIsDizzyAfter()
		{
			JennyRichBlue jenny = Enter<JennyRichBlue>(2, 5);
			Until(() => jenny.Animator.State == JennyAnimation.Walk && jenny.Character.IsVisible);
			Until(() => All<Laser>().Length >= 4, 300);
			Until(() => jenny.Animator.State == JennyAnimation.Special, 600);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void JennyRichGreenHitsIttleWhenTheyTouch()
		{
			JennyRichGreen jenny = Enter<JennyRichGreen>(3, 5);
			WalkTo(() => jenny.Character.Collider.Center, () => Ittle.Health < 16);
			Assert.Equal(JennyAnimation.Attack, jenny.Animator.State);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void JennyRichYellowThrowsAnAxeAtIttleInLine()
		{
			JennyRichYellow jenny = Enter<JennyRichYellow>(4, 5);
			WalkTo(() => jenny.Character.Collider.Center, () => All<Axe>().Any());
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheOldManTalksComplainsOfTheStickAndBurnsAndExplodesWithTheFireSword()
		{
			OldMan oldMan = Enter<OldMan>(0, 6);
			Assert.True(Says("Turnips push what they run into. Mind your blocks!"));

			// With the fire sword taken away, Attack swings the stick.
			Ittle.LostTools("FIRE", true);
			Use(oldMan, "Attack", () => Says("Ouch! Put that stick away."));
			Ittle.LostTools("FIRE", false);
			Use(oldMan, "Attack", () => Playing(oldMan) == "Burning");
			Until(() => !oldMan.IsAlive, 150);
			Assert.True(ActiveRoom.MonsterTriggerGroup.IsAllTriggersOn);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void APancakeEatsTheBombBesideItAndALitOneBlowsItUp()
		{
			Pancake pancake = Enter<Pancake>(1, 6, 8, 4);
			Bomb bomb = All<Bomb>().Single();
			Until(() => bomb.IsDestroying, 60);
			Assert.True(pancake.IsAlive);

			// Re-entering restarts the room; the Attack held as soon as Ittle can move is the only
			// difference from the first run.
			pancake = Enter<Pancake>(1, 6, 8, 4, () => Hold(1, "Attack"));
			bomb = All<Bomb>().Single();
			Until(() => !pancake.IsAlive, 60);
			Assert.True(bomb.IsDestroying);
			Assert.True(Shows("Explosion"));
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void ThePetalSlugShootsThornsAndWeaponsGlanceOffIt()
		{
			PetalSlug slug = Enter<PetalSlug>(2, 6);
			Until(() => All<Thorn>().Length == 8);
			Use(slug, "Attack", () => Shows("BlockSpark"));
			Assert.Equal(3, slug.Character.Health);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void FishbunsHopFromTileToTileAndHurtIttleWhenTheyMeet()
		{
			Fishbun fishbun = Enter<Fishbun>(3, 6);
			Point start = Tile(fishbun);
			Until(() => Tile(fishbun) != start);
			// The sum of the X and Y moves being 1 means one hop to a neighbouring tile.
			Assert.Equal(1, Mathf.Abs(Tile(fishbun).X - start.X) + Mathf.Abs(Tile(fishbun).Y - start.Y));

			WalkTo(() => fishbun.Character.Collider.Center, () => Ittle.Health < 16);
			Use(fishbun, "Attack", () => !fishbun.IsAlive);
			Assert.Empty(Exceptions);
		}

		// Right of the tile that a Fishbun leaves downwards lies open floor (the room's ends at x 83), away from the other
		// Fishbun: it picked the way down, not turned to it from a blocked way right.
		[Fact]
		public void FishbunsPickTheWayDownAtRandomToo()
		{
			// Assumes the room holds two Fishbuns; Last is the one Enter did not return.
			Fishbun[] fishbuns = { Enter<Fishbun>(3, 6), ActiveRoom.Enemies.OfType<Fishbun>().Last() };
			Point[] left = fishbuns.Select(Tile).ToArray();
			bool down = false;
			// Directions are random, so up to 3000 frames are allowed to see one.
			for (int i = 0; i < 3000 && !down; i++)
			{
				Frames();
				for (int f = 0; f < 2; f++)
				{
					Point tile = Tile(fishbuns[f]), other = Tile(fishbuns[1 - f]);
					// Counts a move down by one tile from a tile left of x 83 whose right
					// neighbour the other Fishbun is not on; other two tiles right of left[f]
					// gives 2 and counts.
					down |= tile.Y == left[f].Y + 1 && left[f].X < 83 && Mathf.Abs(other.X - left[f].X - 1) + Mathf.Abs(other.Y - left[f].Y) > 1;
					left[f] = tile;
				}
			}
			Assert.True(down);
			Assert.Empty(Exceptions);
		}

		// A dumbbell of the Fishbunjin's, its collider meeting enemies too, thrown at a Fishbun hurts it.
		[Fact]
		public void AFishbunjinsDumbbellThatMeetsAnEnemyHurtsIt()
		{
			Fishbun fishbun = Enter<Fishbun>(3, 6);
			World.Settings.PrefabListItem fishbunjin = All<World.Settings.WorldFactorySettings>().Single().GetPrefab(ObjectType.Fishbunjin);
			FishbunjinDumbbell dumbbell = Object.Instantiate((FishbunjinDumbbell)typeof(Fishbunjin).GetField("_dumbbellPrefab",
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(fishbunjin));
			// Without the Enemy tag the dumbbell would not meet the Fishbun.
			dumbbell.Collider.CollidesWithTags |= CollisionTags.Enemy;
			Vector2 to = fishbun.Character.Collider.Center, from = to + new Vector2(-3f, 0f);
			dumbbell.SetBounds(new Bounds(to, new Vector3(12f, 12f, 0f)));
			// Fired from 3 units left, so the direction is (3, 0).
			dumbbell.Fire(to - from, from);
			Until(() => fishbun.Character.Health < 2, 60);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheFlopFlopFlopsAboutAndHurtsIttle()
		{
			FlopFlop flopFlop = Enter<FlopFlop>(4, 6);
			Until(() => Ittle.Health < 16, 900);
			Use(flopFlop, "Attack", () => flopFlop.Character.Health < 2);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheGhostCatchesIttleAndTheRoomRestarts()
		{
			Ghost ghost = Enter<Ghost>(5, 5);
			// The Ignore layer shows Ittle has been caught and has lost control.
			Until(() => Input.Manager.CurrentLayer == Input.Layer.Ignore);
			Until(() => ghost == null, 300);
			// Control returns on the World layer once the room has restarted.
			Until(() => Input.Manager.CurrentLayer == Input.Layer.World, 300);
			Assert.Equal(new Point(105, 84), Ittle.Character.FeetPosition.ToTilePosition());
			Assert.Equal(new Point(115, 84), Tile(ActiveRoom.Enemies.OfType<Ghost>().Single()));
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheTurnipSpinsAlongAndPushesTheBlockItRunsInto()
		{
			Turnip turnip = Enter<Turnip>(6, 5);
			Transform block = All<PushBlock>().Single().transform;
			// The block's x dropping below 127 shows it was pushed left.
			Until(() => block.position.x < 127, 300);
			Until(() => Tile(turnip).Y > 81, 600);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheTurdinacartRidesItsTrackFiresMagmaAndCrashesIntoABlock()
		{
			Turdinacart cart = Enter<Turdinacart>(5, 6, 8, 6);
			for (int i = 0; i < 180; i++)
			{
				Frames();
				// Checked on every one of the 180 frames, so the cart never leaves the track.
				Assert.Equal(TileType.Track, Services.World.GetTileTypeAt(Tile(cart)));
			}
			Until(() => All<MagmaBall>().Any());

			Transform block = All<PushBlock>().Single().transform;
			Hold(80, "UpArrow");
			// Eighty frames of pushing up leave the block at exactly y -94.
			Assert.Equal(-94f, block.position.y);
			Until(() => !cart.IsAlive, 1200);
			Until(() => Shows("Explosion"), 60);
			Assert.Empty(Exceptions);
		}

		// A magma ball flies at Ittle's feet: one tile aside, she is left alone by its blast; standing, she is hurt and thrown back.
		[Fact]
		public void TheMagmaBallsBlastHurtsIttleWhenItBurstsOnHerAndNotATileAway()
		{
			Enter<Turdinacart>(5, 6, 7, 7);
			Until(() => All<MagmaBall>().Any());
			// Thirteen frames right move her the one tile aside.
			Hold(13, "RightArrow");
			Frames(100);
			Assert.Equal(16, Ittle.Health);

			Until(() => Ittle.Health < 16, 300);
			// Exactly one blast's damage, not two.
			Assert.Equal(16 - Constants.Volcano.Damage, Ittle.Health);
			Assert.True(Ittle.Character.IsKnocked);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void ThePicerateStrikesWhenIttleTouchesIt()
		{
			Picerate picerate = Enter<Picerate>(6, 6);
			WalkTo(() => picerate.Character.Collider.Center, () => picerate.IsAttacking);
			Until(() => Ittle.Health < 16, 120);
			Assert.Empty(Exceptions);
		}

		// The sleeping Cactus stands in Ittle's row, nine tiles to her right.
		private Cactus FrozenCactus()
		{
			Cactus cactus = Enter<Cactus>(0, 5);
			// Facing right, the wand aims along her row at the Cactus.
			Hold(1, "RightArrow");
			Hold(1, "IceWand");
			Until(() => cactus.IsFrozen, 90);
			Assert.Equal("Frozen", Playing(cactus));
			return cactus;
		}

		[Fact]
		public void AFrozenEnemyStandsStillUntilItThawsAfterItsTime()
		{
			Cactus cactus = FrozenCactus();
			Vector2 position = cactus.Position2D.Position;
			// FreezeTime counts seconds at 60 frames each; a FreezeTime of 2 waits 100 frames, 20
			// before it ends.
			Frames((int)(cactus.Data.FreezeTime * 60) - 20);
			Assert.True(cactus.IsFrozen);
			Assert.Equal(position, cactus.Position2D.Position);

			Until(() => !cactus.IsFrozen, 30);
			// Wakeup must start within 5 frames of thawing.
			Until(() => Playing(cactus) == "Wakeup", 5);
			Until(() => cactus.Position2D.Position != position, 200);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheStickHurtsAFrozenEnemyAndTheFireSwordMeltsItLeavingAHeart()
		{
			Cactus cactus = FrozenCactus();
			Ittle.LostTools("FIRE", true);
			Use(cactus, "Attack", () => cactus.Character.Health < 6);
			Assert.True(cactus.IsFrozen);

			Ittle.LostTools("FIRE", false);
			Use(cactus, "Attack", () => !cactus.IsAlive);
			Until(() => Shows("EnemyMelt"), 30);
			Until(() => All<MonoBehaviour>().Any(b => b.GetType().Name == "Heart"), 90);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void AnEnemyOnAPortalBlockIsLaunchedWhenItRisesAndLeavesNoHeart()
		{
			Cactus cactus = FrozenCactus();
			// Ittle must stand almost on the Cactus's centre so the block appears under it.
			WalkTo(() => cactus.Character.Collider.Center, () => (cactus.Character.Collider.Center - Ittle.Character.Center).magnitude < 0.3f);
			Hold(1, "PortalBlock");
			Frames(20);
			float y = cactus.Position2D.Position.y;
			Hold(20, "LeftArrow");

			Until(() => !cactus.IsAlive, 30);
			// Game space runs y down, so a smaller y means the Cactus flew up.
			Until(() => cactus.Position2D.Position.y < y - 5f, 60);
			Assert.True(Shows("EnemyFlySmoke"));
			Frames(60);
			// Sixty frames after the launch no Heart exists, unlike a melted enemy.
			Assert.DoesNotContain(All<MonoBehaviour>(), b => b.GetType().Name == "Heart");
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheMonsterDoorOpensWhenTheRoomsLastEnemyDies()
		{
			Fishbun[] fishbuns = { Enter<Fishbun>(3, 6), ActiveRoom.Enemies.OfType<Fishbun>().Last() };
			NewDoor door = All<NewDoor>().Single();
			// The closed door blocks Ittle's collider at its position.
			Assert.False(CollisionManager.CanColliderBeHere(Ittle.Character.Collider, door.WorldPosition));

			fishbuns[0].Character.Kill();
			Until(() => All<Sparkle>().Any(), 90);
			Frames(60);
			// After the first kill the door stays shut, one Fishbun still alive.
			Assert.False(door.IsOpen);

			fishbuns[1].Character.Kill();
			Until(() => door.IsOpen, 90);
			Assert.True(ActiveRoom.MonsterTriggerGroup.IsAllTriggersOn);
			Assert.True(CollisionManager.CanColliderBeHere(Ittle.Character.Collider, door.WorldPosition));
			Assert.Empty(Exceptions);
		}
	}
}
