using System.Linq;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Ittle in the World scene's default room 3,3 (a new game: one heart, only the stick): its walls are at x 68 and 84
	// and at y 52-53 and 64; she starts on tile 76,58 facing down.
	public class PlayerTests
	{
		public PlayerTests()
		{
			Harness.Reset();
			WorldHarness.Start();
			Harness.Frames(15);
		}

		private static Player Ittle { get { return Services.Player; } }
		private static Point Tile { get { return Ittle.Character.FeetPosition.ToTilePosition(); } }

		// The HUD part shown for that heart or tool button: a heart's animation, the picture of a button.
		private static string HUD(string part)
		{
			Transform transform = Services.HUD.GetComponentsInChildren<Transform>(true).First(t => t.name == part);
			PackedSprite heart = transform.GetComponent<PackedSprite>();
			if (heart != null)
				return heart.gameObject.activeInHierarchy ? heart.animations[heart.CurAnimIndex].name : "hidden";
			return transform.GetComponentsInChildren<Renderer>().Single(r => r.enabled).name;
		}

		[Fact]
		public void IttleWalksWhereSheIsToldAndStopsAtTheWalls()
		{
			Harness.Hold(200, "LeftArrow");
			Assert.Equal(new Point(69, 58), Tile);
			Assert.Equal(Direction.Left, Ittle.Facing);
			Assert.Equal(PlayerAnimation.Walking, Ittle.Animator.State);

			Harness.Hold(200, "UpArrow");
			Harness.Frames(2);
			Assert.Equal(new Point(69, 54), Tile);
			Assert.Equal(Direction.Up, Ittle.Facing);
			Assert.Equal(PlayerAnimation.Standing, Ittle.Animator.State);
			Assert.Empty(Harness.Exceptions);
		}

		[Fact]
		public void TheWeaponSwingsInFrontOfIttleAndOnlyTheFireSwordShattersAnIceMirror()
		{
			WorldHarness.UnlockTools();
			Ittle.LostTools("FIRE", true);
			Harness.Hold(200, "LeftArrow");
			Harness.Hold(1, "IceWand");
			Harness.Frames(30);
			IceMirror mirror = Harness.All<IceMirror>().Single();
			Assert.Equal(new Vector2(68, 58), mirror.Position);

			Harness.Hold(1, "Attack");
			Harness.Frames(2);
			Assert.Same(Ittle.Stick, Ittle.CurrentWeapon);
			Assert.Equal(PlayerAnimation.StickUse, Ittle.Animator.State);
			Assert.Equal(new Point(68, 58), Ittle.Stick.HitBox.Center.ToTilePosition());
			Harness.Frames(30);
			Assert.True(mirror.IsFrozen);

			Ittle.LostTools("FIRE", false);
			Harness.Hold(1, "Attack");
			Harness.Frames(2);
			Assert.Same(Ittle.FireSword, Ittle.CurrentWeapon);
			Assert.Equal(PlayerAnimation.SwordUse, Ittle.Animator.State);
			Harness.Frames(45);
			Assert.False(mirror.IsFrozen);
			Assert.Empty(Harness.Exceptions);
		}

		[Fact]
		public void TheIceWandsShotFreezesTheWallItHitsIntoAnIceMirrorThatMelts()
		{
			WorldHarness.UnlockTools();
			Harness.Hold(1, "LeftArrow");
			Harness.Hold(1, "IceWand");
			Harness.Frames(2);
			Assert.Equal(PlayerAnimation.IceWandUse, Ittle.Animator.State);
			Assert.Single(Harness.All<IceBullet>());

			Harness.Frames(60);
			IceMirror mirror = Harness.All<IceMirror>().Single();
			Assert.Equal(new Vector2(68, 58), mirror.Position);
			Assert.True(mirror.IsFrozen);

			Harness.Frames((int)(Constants.IceWand.WallFreezeTime * 60) + 40);
			Assert.Empty(Harness.All<IceMirror>());
			Assert.Empty(Harness.Exceptions);
		}

		[Fact]
		public void WhatThePortalWandsBoltHitsIsTeleportedOntoThePortalBlock()
		{
			WorldHarness.UnlockTools();
			Harness.Hold(1, "PortalBlock");
			Harness.Frames(20);
			TeleportTarget block = Ittle.ActiveTeleportTarget;
			Assert.Equal(new Vector2(76, 58), block.Position);
			Assert.False(block.CanTeleport);

			// Off the block it rises; then a shot along row 56 is caught by the bolt.
			Harness.Hold(24, "UpArrow");
			Harness.Hold(60, "RightArrow");
			Assert.True(block.CanTeleport);
			Harness.Hold(1, "LeftArrow");
			Harness.Hold(1, "IceWand");
			Harness.Frames(18);
			IceBullet bullet = Harness.All<IceBullet>().Single();
			Assert.Equal(56, bullet.Collider.Center.ToTilePosition().Y);
			Harness.Hold(1, "PortalWand");
			Harness.Frames(25);

			Assert.Null(Ittle.ActiveTeleportTarget);
			Assert.Equal(58, bullet.Collider.Center.ToTilePosition().Y);
			Harness.Frames(70);
			Assert.Equal(new Vector2(68, 58), Harness.All<IceMirror>().Single().Position);
			Assert.Empty(Harness.Exceptions);
		}

		[Fact]
		public void SpikesHurtIttleThrowHerBackAndSheIsInvincibleForAWhile()
		{
			Harness.Box(76, 60, 1, 1, CollisionTags.Spikes);

			Harness.Hold(15, "DownArrow");
			Assert.Equal(3, Ittle.Health);
			Assert.True(Ittle.Character.IsInvincible);
			Assert.Equal("ThreeQuarters", HUD("Heart 1"));
			Harness.Frames(15);
			Assert.Equal(new Point(76, 58), Tile);

			Harness.Hold(30, "DownArrow");
			Assert.Equal(3, Ittle.Health);

			Harness.Frames((int)(Ittle.Character.InvincibleTime * 60));
			Assert.False(Ittle.Character.IsInvincible);
			Harness.Hold(15, "DownArrow");
			Assert.Equal(2, Ittle.Health);
			Assert.Equal("Half", HUD("Heart 1"));
			Assert.Empty(Harness.Exceptions);
		}

		[Fact]
		public void WhenIttleDiesTheRoomRestartsWithHerAtItsEntryAndHerHealthFull()
		{
			Harness.Box(76, 60, 1, 1, CollisionTags.Spikes);
			Ittle.SetHealth(1);

			Harness.Hold(15, "DownArrow");
			Assert.Equal(0, Ittle.Health);
			Assert.True(Ittle.IsDying);
			Assert.Equal(PlayerAnimation.Dying, Ittle.Animator.State);
			Harness.Hold(30, "LeftArrow");
			Assert.Equal(PlayerAnimation.Dying, Ittle.Animator.State);

			Harness.Frames(300);
			Assert.False(Ittle.IsDying);
			Assert.Equal(4, Ittle.Health);
			Assert.Equal(new Point(76, 58), Tile);
			Assert.Equal(new Point(3, 3), Services.World.ActiveRoomID.Data.Index);
			Harness.Hold(12, "LeftArrow");
			Assert.Equal(new Point(75, 58), Tile);
			Assert.Empty(Harness.Exceptions);
		}

		[Fact]
		public void HealthStaysBetweenNoneAndAHeartForEveryFourPaperPieces()
		{
			Ittle.SetHealth(99);
			Assert.Equal(4, Ittle.Health);
			Ittle.SetHealth(-2);
			Assert.Equal(0, Ittle.Health);

			Services.ProfileManager.ActiveProfile.PaperPieces = 7;
			Ittle.SetHealth(99);
			Harness.Frames();
			Assert.Equal(8, Ittle.Health);
			Assert.Equal("Full", HUD("Heart 2"));
			Assert.Equal("hidden", HUD("Heart 3"));
		}

		[Fact]
		public void ALockedToolDoesNothingAndItsButtonIsEmpty()
		{
			Harness.Hold(1, "IceWand");
			Harness.Frames(5);
			Harness.Hold(1, "PortalBlock");
			Harness.Frames(20);
			Assert.Empty(Harness.All<IceBullet>());
			Assert.Null(Ittle.ActiveTeleportTarget);
			Assert.Equal(PlayerAnimation.Standing, Ittle.Animator.State);
			Assert.Equal("Empty", HUD("Ice Wand"));
			Assert.Equal("Stick", HUD("Weapon"));

			WorldHarness.UnlockTools();
			Ittle.LostTools("ICE", true);
			Harness.Frames();
			Harness.Hold(1, "IceWand");
			Harness.Frames(5);
			Assert.Empty(Harness.All<IceBullet>());
			Assert.Equal("Empty", HUD("Ice Wand"));
			Assert.Equal("PortalWand", HUD("Portal Wand"));
			Assert.Equal("Sword", HUD("Weapon"));
			Assert.Empty(Harness.Exceptions);
		}
	}
}
