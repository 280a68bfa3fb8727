/*
 * Drives the World scene frame by frame through the puzzle rooms. It checks that each room's
 * trigger group 1, its locked door and the profile's record of that group agree. Each test starts
 * a new game with the tools unlocked and reaches a room through WorldHarness.Enter. Objects, Group
 * and Door read the active room on every call, so they follow Ittle when she changes rooms. The
 * last two tests build TriggerGroup objects directly, without the scene.
 */
using System.Linq;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Implementations;
using World.Interfaces;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The puzzle rooms of Resources/World.txt, joined by doors in column 59: 2,3 (a push block above the pressure pad
	// 59,58, an ice block to be at 61,60), 2,2 (crystal 58,44 and fire basin 60,46 in one group), 2,1 (bomb 58,28 beside
	// the bomb block 57,28 and the bomb door 59,27) and 2,0; each room's door north is opened by its group 1.
	public class PuzzleTests
	{
		public PuzzleTests()
		{
			Harness.Reset();
			// Start(false) clears the saves, so each test begins as a new game; the unlocked tools
			// let later tests swing fire and cast ice.
			Start(false);
		}

		private static void Start(bool keepSaves)
		{
			// With keepSaves true the scene starts from what the last run saved, which the save
			// test needs; UnlockTools comes after because it uses the profile and player that this
			// start sets up.
			WorldHarness.Start(keepSaves);
			WorldHarness.UnlockTools();
		}

		private static void Hold(int frames, params string[] names)
		{
			Harness.Hold(frames, names);
			// One extra frame after the held ones, so Hold(2, ...) takes three frames in all.
			Frames(1);
		}

		// Turns Ittle (stopped by what is there) and swings her weapon.
		private static void Swing(string direction)
		{
			Hold(2, direction);
			Hold(1, "Attack");
			// Thirty frames let the swing play out before the caller checks what it hit.
			Frames(30);
		}

		private static T[] Objects<T>()
		{
			// Each static object is cast to StaticRoomObject, which throws on any other kind, and
			// OfType keeps only the instances of type T.
			return Services.World.ActiveRoomID.Data.StaticObjects.Select(o => ((StaticRoomObject)o).Instance).OfType<T>().ToArray();
		}

		/// <summary>
		/// Single throws unless the active room has exactly one group with ID 1.
		/// </summary>
		private static ITriggerGroup Group { get { return Services.World.ActiveRoomID.Data.TriggerGroups.Single(g => g.GroupID == 1); } }
		/// <summary>
		/// The room must hold exactly one door that is not of type Open.
		/// </summary>
		private static NewDoor Door { get { return Objects<NewDoor>().Single(d => d.DoorType != World.DoorType.Open); } }

		private static Point Tile(PushBlock block)
		{
			return block.Position2D.Position.ToTilePosition();
		}

		private static void AssertSolved(bool solved, int roomX, int roomY)
		{
			// The room is checked before the group, so a failed room change shows as that; then
			// the group, the door and the profile's group 1 for MAINPATH floor 0 must all equal
			// solved.
			Assert.Empty(Exceptions);
			Assert.Equal(new Point(roomX, roomY), Services.World.ActiveRoomID.Data.Index);
			Assert.Equal(solved, Group.IsAllTriggersOn);
			Assert.Equal(solved, Door.IsOpen);
			Assert.Equal(solved, Services.ProfileManager.ActiveProfile.IsTriggerUnlocked(1, "MAINPATH", 0, roomX, roomY));
		}

		// Pushes the block at 59,57 down onto the pad; the pad counts it only once it rests there.
		private static void PushBlockOntoPad()
		{
			WorldHarness.Enter(2, 3, 59, 55);
			PushBlock block = Objects<PushBlock>().Single(b => Tile(b) == new Point(59, 57));
			// DownArrow is held for up to 60 frames, until the block starts moving.
			Until(() => block.GetComponent<Pushable>().IsMoving, 60, "DownArrow");
			// The group is checked on every frame of the slide, so a pad that counts a moving
			// block fails here.
			while (block.GetComponent<Pushable>().IsMoving)
			{
				Assert.False(Group.IsAllTriggersOn);
				Frames();
			}
			// Two frames to settle; 59,58 is one tile below the block's start.
			Frames(2);
			Assert.Equal(new Point(59, 58), Tile(block));
		}

		[Fact]
		public void ABlockPushedOntoThePadOpensTheDoorAndTheRoomStaysSolvedWhenIttleComesBack()
		{
			PushBlockOntoPad();
			AssertSolved(true, 2, 3);

			// Through the opened door into room 2,2, whose own group is still off.
			Hold(60, "UpArrow");
			Frames(30);
			AssertSolved(false, 2, 2);
			Hold(30, "DownArrow");
			Frames(30);

			// The room comes back solved from the profile: the pad reports its group active, yet
			// the block is at its start tile 59,57 again.
			AssertSolved(true, 2, 3);
			Assert.True(Objects<PressurePad>().Single().Trigger.IsGroupActivated);
			Assert.Equal(new Point(59, 57), Tile(Objects<PushBlock>().First()));
		}

		// A block stopped (as melting stops it) while it rests is pushed later as any other.
		[Fact]
		public void AStoppedBlockIsPushedLater()
		{
			WorldHarness.Enter(2, 3, 59, 55);
			PushBlock block = Objects<PushBlock>().Single(b => Tile(b) == new Point(59, 57));
			// Stop is called while the block is at rest; the next push must still carry it one
			// tile onto the pad.
			block.GetComponent<Pushable>().Stop();

			Until(() => Group.IsAllTriggersOn, 120, "DownArrow");
			Frames(30);
			Assert.False(block.GetComponent<Pushable>().IsMoving);
			Assert.Equal(new Point(59, 58), Tile(block));
		}

		// Leaving the room stops a block mid-push at once (ExitTransitionBegin): its push ends as a stop does, and the
		// block presses pads again.
		[Fact]
		public void ABlockForceStoppedMidPushEndsItsPush()
		{
			WorldHarness.Enter(2, 3, 59, 55);
			PushBlock block = Objects<PushBlock>().Single(b => Tile(b) == new Point(59, 57));
			Pushable pushable = block.GetComponent<Pushable>();
			Until(() => pushable.IsMoving, 60, "DownArrow");
			// Three frames into the push, the moving block has no Plate tag and presses no pad.
			Frames(3);
			Assert.Equal(CollisionTags.None, pushable.Collider.CollisionTags & CollisionTags.Plate);

			block.ExitTransitionBegin();

			Assert.False(pushable.IsMoving);
			Assert.NotEqual(CollisionTags.None, pushable.Collider.CollisionTags & CollisionTags.Plate);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheSolvedGroupIsKeptAcrossASave()
		{
			PushBlockOntoPad();
			// Quitting must throw nothing; the restart then shows that the solved group was saved.
			EngineHost.Quit();
			Frames();
			Assert.Empty(Exceptions);

			Harness.Reset();
			Start(true);
			AssertSolved(true, 2, 3);
		}

		[Fact]
		public void AFrozenPushBlockSlidesUntilTheWallStopsIt()
		{
			// From 63,60 facing left, the ice wand freezes the block two tiles away at 61,60.
			WorldHarness.Enter(2, 3, 63, 60);
			Hold(3, "LeftArrow");
			Hold(1, "IceWand");
			Frames(40);
			PushBlock block = Objects<PushBlock>().Single(b => Tile(b) == new Point(61, 60));
			Assert.True(block.GetComponent<Pushable>().IsFrozen);

			// A short push sets the frozen block sliding; it stops at 52,60, nine tiles on, and
			// leaves the pad unpressed.
			Hold(40, "LeftArrow");
			for (int i = 0; i < 200 && block.GetComponent<Pushable>().IsMoving; i++)
				Frames();

			Assert.Equal(new Point(52, 60), Tile(block));
			AssertSolved(false, 2, 3);
		}

		[Fact]
		public void TheDoorOfACrystalAndAFireBasinOpensOnlyWhileTheCrystalIsAwakeAndTheFireIsOut()
		{
			WorldHarness.Enter(2, 2, 59, 48);
			Crystal crystal = Objects<Crystal>().Single();
			ITriggerObject basin = Objects<ITriggerObject>().Single(o => o != crystal);
			// Forty-eight frames up bring her beside the crystal at 58,44, and a swing left wakes
			// it.
			Hold(48, "UpArrow");
			Swing("LeftArrow");
			Assert.True(crystal.Trigger.IsActivated);
			AssertSolved(false, 2, 2);

			// The crystal goes back to sleep on its own; up to 600 frames are allowed for that.
			for (int i = 0; i < 600 && crystal.Trigger.IsActivated; i++)
				Frames();
			Assert.False(crystal.Trigger.IsActivated);
			Hold(24, "DownArrow");
			Swing("RightArrow");
			// The basin's trigger is on but the crystal's is off, so the group is not complete.
			Assert.True(basin.Trigger.IsActivated);
			AssertSolved(false, 2, 2);

			// Waking the crystal again while the basin's trigger is still on completes the group.
			Hold(24, "UpArrow");
			Swing("LeftArrow");
			AssertSolved(true, 2, 2);
		}

		[Fact]
		public void OnlyFireLightsTheBombWhichBlowsTheBombBlockAndTheBombDoor()
		{
			WorldHarness.Enter(2, 1, 59, 35);
			Bomb bomb = Objects<Bomb>().Single();
			bool exploded = false;
			bomb.OnExplode += b => exploded = true;
			// Without FIRE the swing reaches the bomb but does not light it, so a full fuse time
			// passes with no explosion.
			Services.Player.LostTools("FIRE", true);
			Hold(96, "UpArrow");
			Swing("LeftArrow");
			// The fuse time times 60, truncated by the cast: a FuseTime of 2.5 would give 150
			// frames.
			Frames((int)(Constants.Bomb.FuseTime * 60));
			Assert.False(exploded);

			Services.Player.LostTools("FIRE", false);
			Swing("LeftArrow");
			Assert.False(exploded);
			Frames((int)(Constants.Bomb.FuseTime * 60));

			Assert.True(exploded && bomb.IsDestroying);
			// Ittle's body now fits on 57,28, the bomb block's tile.
			Assert.True(CollisionManager.CanColliderBeHere(Services.Player.Character.Collider, new Point(57, 28)));
			AssertSolved(true, 2, 1);
		}

		[Fact]
		public void AnEatenLitBombGoesOffAtOnce()
		{
			WorldHarness.Enter(2, 1, 59, 35);
			Bomb bomb = Objects<Bomb>().Single();
			bomb.Light();
			Frames(30);
			// Eaten 30 frames into its fuse, the bomb is destroying five frames later.
			bomb.Eaten();
			Frames(5);

			Assert.True(bomb.IsDestroying);
			Assert.True(CollisionManager.CanColliderBeHere(Services.Player.Character.Collider, new Point(57, 28)));
			AssertSolved(true, 2, 1);
		}

		[Fact]
		public void AGroupIsOnOnceAllItsTriggersAreOnTogetherUntilItIsReset()
		{
			TriggerGroup group = new TriggerGroup(1, false);
			int completed = 0;
			group.AllTriggersActivated += g => completed++;
			Trigger a = group.AddTrigger();
			Trigger b = group.AddTrigger();

			// Here a goes off before b comes on, so the group stays off: it needs both triggers on
			// at once.
			a.Activate();
			a.Deactivate();
			b.Activate();
			Assert.False(group.IsAllTriggersOn);
			a.Activate();
			a.Deactivate();
			// Once the group is complete, switching a off and on again does not raise the event a
			// second time.
			a.Activate();
			Assert.True(group.IsAllTriggersOn && b.IsGroupActivated);
			Assert.Equal(1, completed);

			// Reset turns off the group and both of its triggers, so completing it again raises
			// the event again, for a count of 2.
			group.Reset();
			Assert.False(group.IsAllTriggersOn || a.IsActivated || b.IsActivated);
			b.Activate();
			Assert.False(group.IsAllTriggersOn);
			a.Activate();
			Assert.Equal(2, completed);
		}

		[Fact]
		public void ABombOrTheLastEnemyTurnsAGroupOnWhateverItsTriggers()
		{
			TriggerGroup bombed = new TriggerGroup(1, false);
			bombed.AddTrigger();
			TriggerGroup monsters = new TriggerGroup(-1, false);
			int completed = 0;
			bombed.AllTriggersActivated += g => completed++;
			monsters.AllTriggersActivated += g => completed++;

			// A bomb completes a group that still has a trigger off, and a second bomb adds no
			// event; ActivateByJennycide completes a group that has no triggers, so completed ends
			// at 2.
			bombed.ActivateByBomb();
			bombed.ActivateByBomb();
			monsters.ActivateByJennycide();

			Assert.True(bombed.IsAllTriggersOn && monsters.IsAllTriggersOn);
			Assert.Equal(2, completed);
		}
	}
}
