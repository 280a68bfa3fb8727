/*
 * Starts the World scene as a new game and checks where and how Ittle spawns. It then takes her
 * into room 3,3 and checks its collision and animated tiles.
 */
using System.Linq;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WorldStartTests
	{
		public WorldStartTests()
		{
			Harness.Reset();
		}

		[Fact]
		public void TheWorldSceneSpawnsIttleInTheDefaultRoom()
		{
			WorldHarness.Start();

			Assert.Equal("MAINPATH", Services.World.ActiveZone.Name);
			Assert.Equal(new Point(3, 4), Services.World.ActiveRoomID.Data.Index);
			Assert.Equal(new Point(76, 71), Services.Player.Character.FeetPosition.ToTilePosition());
			// A new game gives her 4 health, standing and facing down.
			Assert.Equal(4, Services.Player.Health);
			PackedSprite ittle = Services.Player.Animator.Sprite.PackedSprite;
			Assert.Equal(ittle.GetAnim("StandingDown").index, ittle.CurAnimIndex);

			// North of the beach, room 3,3: its walls, block and grass.
			WorldHarness.Enter(3, 3, 76, 58);

			RectCollider[] walls = Services.World.ActiveRoom.Transform.GetComponentsInChildren<RectCollider>();
			// Only colliders whose tags equal Wall exactly are counted; one with extra tags would
			// be left out.
			Assert.Equal(6, walls.Count(w => w.CollisionTags == CollisionTags.Wall));
			RectCollider body = Services.Player.Character.Collider;
			// CanColliderBeHere tests Ittle's own body at each tile.
			Assert.False(CollisionManager.CanColliderBeHere(body, new Point(69, 53)), "a wall");
			Assert.False(CollisionManager.CanColliderBeHere(body, new Point(73, 60)), "the block");
			Assert.True(CollisionManager.CanColliderBeHere(body, new Point(74, 60)), "the floor");

			AnimatedTile[] tiles = Object.FindObjectsOfType(typeof(AnimatedTile)).Cast<AnimatedTile>().ToArray();
			// The tiles are found across the whole scene and sorted, so the order in which they
			// were created does not matter.
			Assert.Equal(new[] { "Grass 71,57", "Grass 81,61" }, tiles.Select(t => t.Animation + " " + t.WorldPosition.ToTilePosition()).OrderBy(s => s));
		}
	}
}
