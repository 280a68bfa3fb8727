/*
 * Tests Ittle's walking, weapons, tools, damage, death and health through the real game loop in
 * the starting room. Each test begins from the same fresh world and drives her with held buttons
 * (Hold, Until) and waiting frames, then checks her tile, facing, animation, health, spawned
 * objects or what the HUD draws. Positions are compared as whole tiles, which absorbs sub-tile
 * drift in movement.
 */
using System.Linq;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// Ittle in room 3,3, where a save starts her (one heart, only the stick): its walls are at x 68 and 84 and at y 52-53
	// and 64; she starts on tile 76,58 facing down.
	public class PlayerTests
	{
		public PlayerTests()
		{
			// Resetting first keeps objects and settings from an earlier test out of this one.
			Harness.Reset();
			WorldHarness.StartAt(3, 3, 76, 58);
			// Fifteen frames pass before any input, so each test's first button press lands on a
			// running world.
			Frames(15);
		}

		private static Player Ittle { get { return Services.Player; } }
		/// <summary>
		/// Feet position rounded to a tile, e.g. 69,58 once she stands against the left wall at x
		/// 68.
		/// </summary>
		private static Point Tile { get { return Ittle.Character.FeetPosition.ToTilePosition(); } }

		// The HUD part shown for that heart or tool button: a heart's animation, the picture of a button.
		private static string HUD(string part)
		{
			// The true includes inactive children, so a hidden heart is still found; First throws
			// if no part has that name.
			Transform transform = Services.HUD.GetComponentsInChildren<Transform>(true).First(t => t.name == part);
			PackedSprite heart = transform.GetComponent<PackedSprite>();
			// A heart has a PackedSprite: its current animation name is returned, or "hidden"
			// while the heart is inactive.
			if (heart != null)
				return heart.gameObject.activeInHierarchy ? heart.animations[heart.CurAnimIndex].name : "hidden";
			// A tool button shows its picture as the one enabled renderer; Single throws if none
			// or more than one is enabled.
			return transform.GetComponentsInChildren<Renderer>().Single(r => r.enabled).name;
		}

		[Fact]
		public void IttleWalksWhereSheIsToldAndStopsAtTheWalls()
		{
			Hold(200, "LeftArrow");
			// The wall at x 68 stops her on the tile beside it, 69.
			Assert.Equal(new Point(69, 58), Tile);
			Assert.Equal(Direction.Left, Ittle.Facing);
			Assert.Equal(PlayerAnimation.Walking, Ittle.Animator.State);

			Hold(200, "UpArrow");
			// Two frames after release let the animation fall back from Walking to Standing.
			Frames(2);
			// The wall at y 52-53 stops her on row 54.
			Assert.Equal(new Point(69, 54), Tile);
			Assert.Equal(Direction.Up, Ittle.Facing);
			Assert.Equal(PlayerAnimation.Standing, Ittle.Animator.State);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheWeaponSwingsInFrontOfIttleAndOnlyTheFireSwordShattersAnIceMirror()
		{
			WorldHarness.UnlockTools();
			// With the fire sword marked lost, Attack swings the stick, so the mirror made below
			// shows what only the stick does.
			Ittle.LostTools("FIRE", true);
			Hold(200, "LeftArrow");
			Hold(1, "IceWand");
			Frames(30);
			IceMirror mirror = All<IceMirror>().Single();
			Assert.Equal(new Vector2(68, 58), mirror.Position);

			Hold(1, "Attack");
			Frames(2);
			Assert.Same(Ittle.Stick, Ittle.CurrentWeapon);
			Assert.Equal(PlayerAnimation.StickUse, Ittle.Animator.State);
			// The stick's hit box lies on the tile in front of her, the wall tile the mirror
			// froze.
			Assert.Equal(new Point(68, 58), Ittle.Stick.HitBox.Center.ToTilePosition());
			Frames(30);
			Assert.True(mirror.IsFrozen);

			// Giving the fire sword back makes it the weapon, and its swing melts the same mirror.
			Ittle.LostTools("FIRE", false);
			Hold(1, "Attack");
			Frames(2);
			Assert.Same(Ittle.FireSword, Ittle.CurrentWeapon);
			Assert.Equal(PlayerAnimation.SwordUse, Ittle.Animator.State);
			Frames(45);
			Assert.False(mirror.IsFrozen);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheIceWandsShotFreezesTheWallItHitsIntoAnIceMirrorThatMelts()
		{
			WorldHarness.UnlockTools();
			Hold(1, "LeftArrow");
			Hold(1, "IceWand");
			Frames(2);
			Assert.Equal(PlayerAnimation.IceWandUse, Ittle.Animator.State);
			Assert.Single(All<IceBullet>());

			Frames(60);
			IceMirror mirror = All<IceMirror>().Single();
			Assert.Equal(new Vector2(68, 58), mirror.Position);
			Assert.True(mirror.IsFrozen);

			// The wall freeze time in seconds, turned into frames at 60 a second, plus 40 frames
			// of margin for the melt.
			Frames((int)(Constants.IceWand.WallFreezeTime * 60) + 40);
			Assert.Empty(All<IceMirror>());
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void WhatThePortalWandsBoltHitsIsTeleportedOntoThePortalBlock()
		{
			WorldHarness.UnlockTools();
			Hold(1, "PortalBlock");
			Frames(20);
			TeleportTarget block = Ittle.ActiveTeleportTarget;
			Assert.Equal(new Vector2(76, 58), block.Position);
			Assert.False(block.CanTeleport);

			// Off the block it rises; then a shot along row 56 is caught by the bolt.
			Hold(24, "UpArrow");
			Hold(60, "RightArrow");
			Assert.True(block.CanTeleport);
			Hold(1, "LeftArrow");
			Hold(1, "IceWand");
			Frames(18);
			IceBullet bullet = All<IceBullet>().Single();
			// Row 56 is two rows above the block's row, the row she shot from.
			Assert.Equal(56, bullet.Collider.Center.ToTilePosition().Y);
			Hold(1, "PortalWand");
			Frames(25);

			// The bolt uses the block up, so no teleport target stays active.
			Assert.Null(Ittle.ActiveTeleportTarget);
			// The bullet now travels on row 58, the block's row, and goes on left to freeze the
			// wall at 68,58.
			Assert.Equal(58, bullet.Collider.Center.ToTilePosition().Y);
			Frames(70);
			Assert.Equal(new Vector2(68, 58), All<IceMirror>().Single().Position);
			Assert.Empty(Exceptions);
		}

		// The portal block dropped at 76,58 rises once Ittle steps off it; pushed right and frozen by the ice wand's shot as
		// it slides, it slides on to the wall (x 84) and stops there, ready to teleport to.
		[Fact]
		public void APortalBlockFrozenMidSlideSlidesOnToTheWallAndStops()
		{
			WorldHarness.UnlockTools();
			Hold(1, "PortalBlock");
			Frames(20);
			TeleportTarget block = Ittle.ActiveTeleportTarget;
			// Stepping left off the block lets it rise.
			Hold(40, "LeftArrow");
			Frames(20);
			// Walking right pushes the block; it cannot be teleported to while it slides, which is
			// when the shot is fired.
			Until(() => !block.CanTeleport, 90, "RightArrow");
			Hold(1, "IceWand");

			Until(() => block.IsFrozen && block.CanTeleport, 300);
			// The tile next to the wall at x 84.
			Assert.Equal(new Vector2(83, 58), block.Position);
			Assert.Empty(Exceptions);
		}

		// Ittle dies within the portal block's placement delay: no block is placed.
		[Fact]
		public void IttleDyingAsSheDropsAPortalBlockDropsNone()
		{
			WorldHarness.UnlockTools();
			// At one quarter of health a single spike hit kills her.
			Ittle.SetHealth(1);
			Hold(1, "PortalBlock");
			// The spikes go under her own tile after the drop input, so she dies within the
			// block's placement delay.
			Harness.Box(76, 58, 1, 1, CollisionTags.Spikes);
			Frames(30);

			Assert.True(Ittle.IsDying);
			Assert.Null(Ittle.ActiveTeleportTarget);
			Assert.Empty(All<TeleportTarget>());
			Assert.Empty(Exceptions);
		}

		// DeerJenny's ball sent back by the stick just in front of a boss (a character tagged Boss) hits the boss at once,
		// though it still touches the stick, and is not sent back again and again while the swing lasts.
		[Fact]
		public void ABallSentBackRightInFrontOfTheBossHitsIt()
		{
			Character boss = Harness.Character(new Vector2(78f, 57.5f), new Core.ConstantTypes.Character { StartingHealth = 3 });
			boss.Collider.ChangeTags(CollisionTags.Boss, CollisionTags.None);
			DeerJenny jenny = Prefabs.RoomObjects().OfType<DeerJenny>().First();
			// The ball's prefab is read from DeerJenny's private field by reflection.
			var prefab = typeof(DeerJenny).GetField("_magicBulletPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			DeerJennyMagicBall ball = Object.Instantiate((DeerJennyMagicBall)prefab.GetValue(jenny));
			Hold(1, "RightArrow");
			ball.Fire(Direction.Left, new Vector2(81f, 58f));
			// Waiting until the ball is just past x 77.45 makes the swing meet it right in front
			// of the boss at x 78.
			Until(() => ball.Collider.Position.x < 77.45f, 80);
			Hold(1, "Attack");
			Frames(10);

			// Health 3 to 2: the boss was hit once, not again for every frame the ball touched the
			// stick.
			Assert.Equal(2, boss.Health);
			// Still 4, a full heart: the ball never hit Ittle.
			Assert.Equal(4, Ittle.Health);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void SpikesHurtIttleThrowHerBackAndSheIsInvincibleForAWhile()
		{
			// Spikes two tiles below her start tile.
			Harness.Box(76, 60, 1, 1, CollisionTags.Spikes);

			Hold(18, "DownArrow");
			// Health counts quarters: 4 to 3 is one quarter lost, so the first heart shows
			// ThreeQuarters.
			Assert.Equal(3, Ittle.Health);
			Assert.True(Ittle.Character.IsInvincible);
			Assert.Equal("ThreeQuarters", HUD("Heart 1"));
			Frames(15);
			// The hit throws her back to her start tile.
			Assert.Equal(new Point(76, 58), Tile);

			Hold(30, "DownArrow");
			// Walking onto the spikes again while invincible costs nothing.
			Assert.Equal(3, Ittle.Health);

			// Invincible time in seconds, as frames at 60 a second.
			Frames((int)(Ittle.Character.InvincibleTime * 60));
			Assert.False(Ittle.Character.IsInvincible);
			Hold(15, "DownArrow");
			Assert.Equal(2, Ittle.Health);
			Assert.Equal("Half", HUD("Heart 1"));
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void WhenIttleDiesTheRoomRestartsWithHerAtItsEntryAndHerHealthFull()
		{
			Harness.Box(76, 60, 1, 1, CollisionTags.Spikes);
			Ittle.SetHealth(1);

			Hold(18, "DownArrow");
			Assert.Equal(0, Ittle.Health);
			Assert.True(Ittle.IsDying);
			Assert.Equal(PlayerAnimation.Dying, Ittle.Animator.State);
			Hold(30, "LeftArrow");
			// Input is ignored while dying; the animation stays Dying.
			Assert.Equal(PlayerAnimation.Dying, Ittle.Animator.State);

			Frames(300);
			Assert.False(Ittle.IsDying);
			// Health is back to the full 4 of one heart.
			Assert.Equal(4, Ittle.Health);
			Assert.Equal(new Point(76, 58), Tile);
			Assert.Equal(new Point(3, 3), Services.World.ActiveRoomID.Data.Index);
			Hold(12, "LeftArrow");
			// Moving works again after the restart.
			Assert.Equal(new Point(75, 58), Tile);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void HealthStaysBetweenNoneAndAHeartForEveryFourPaperPieces()
		{
			Ittle.SetHealth(99);
			// Health is clamped to the maximum, 4 with no paper pieces.
			Assert.Equal(4, Ittle.Health);
			Ittle.SetHealth(-2);
			Assert.Equal(0, Ittle.Health);

			// Seven pieces add one heart: the maximum goes from 4 to 8.
			Services.ProfileManager.ActiveProfile.PaperPieces = 7;
			Ittle.SetHealth(99);
			Frames();
			// The frame lets the HUD draw the new health before it is read.
			Assert.Equal(8, Ittle.Health);
			Assert.Equal("Full", HUD("Heart 2"));
			Assert.Equal("hidden", HUD("Heart 3"));
		}

		[Fact]
		public void ALockedToolDoesNothingAndItsButtonIsEmpty()
		{
			Hold(1, "IceWand");
			Frames(5);
			Hold(1, "PortalBlock");
			Frames(20);
			Assert.Empty(All<IceBullet>());
			Assert.Null(Ittle.ActiveTeleportTarget);
			Assert.Equal(PlayerAnimation.Standing, Ittle.Animator.State);
			Assert.Equal("Empty", HUD("Ice Wand"));
			Assert.Equal("Stick", HUD("Weapon"));

			WorldHarness.UnlockTools();
			// Only the ice wand is marked lost; the other tools stay unlocked, as their buttons
			// below show.
			Ittle.LostTools("ICE", true);
			Frames();
			Hold(1, "IceWand");
			Frames(5);
			Assert.Empty(All<IceBullet>());
			Assert.Equal("Empty", HUD("Ice Wand"));
			Assert.Equal("PortalWand", HUD("Portal Wand"));
			Assert.Equal("Sword", HUD("Weapon"));
			Assert.Empty(Exceptions);
		}
	}
}
