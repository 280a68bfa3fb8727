/*
 * Builds the world from Resources/World.txt without starting the scene and checks its rooms,
 * objects, trigger groups and tile types. Each test begins from a reset harness. Objects turns a
 * room's static objects into "Type X,Y" strings so that whole lists compare in order.
 */
using System.Linq;
using Core;
using Xunit;

namespace Game.Tests
{
	using World;
	using World.Implementations;

	// The world of Resources/World.txt: MAINPATH floor 0 with the beach 3,4, where a new game starts, and the room 3,2.
	public class WorldFactoryTests
	{
		public WorldFactoryTests()
		{
			Harness.Reset();
		}

		private static string[] Objects(Room room)
		{
			return room.Data.StaticObjects.Cast<StaticRoomObject>().Select(o => o.Type + " " + o.Tile).ToArray();
		}

		[Fact]
		public void TheFactoryBuildsTheRoomsAndObjectsWithTheUnlockedTriggerGroupsOpen()
		{
			// Group 1 of room 3,2 is passed in as unlocked, so the built room has that group on
			// while its monster group stays off.
			World world = WorldHarness.Build(new TriggerUnlocked(new RoomVariable<int>("MAINPATH", 0, 3, 2, 1)));

			Floor floor = world.GetZone("MAINPATH").GetFloor(0);
			Room start = floor.GetRoom(3, 4);
			Room north = floor.GetRoom(3, 2);
			Assert.Null(floor.GetRoom(0, 0));
			Assert.Same(start, world.ActiveRoomID);
			Assert.Equal(new[] { "PlayerSpawn 76,71", "ZoneDoor 71,67", "ZoneDoor 69,74", "ZoneDoor 83,74", "ZoneDoor 80,76" }, Objects(start));
			Assert.Equal(new[] { "Block 75,44", "Block 77,44", "Animation 80,46", "PressurePad 81,46", "NewDoor 81,40", "ZoneDoor 71,40", "ZoneDoor 79,51" }, Objects(north));

			Assert.True(north.GetTriggerGroup(1).IsAllTriggersOn);
			Assert.False(north.Data.MonsterTriggerGroup.IsAllTriggersOn);
		}

		[Fact]
		public void GetTileTypeAtGivesTheActiveFloorsTileTypes()
		{
			World world = WorldHarness.Build();

			// The points are world tiles of the active floor, the one that holds the start room.
			Assert.Equal(TileType.Wall, world.GetTileTypeAt(new Point(74, 53)));
			Assert.Equal(TileType.Floor, world.GetTileTypeAt(new Point(75, 52)));
			Assert.Equal(TileType.Sand, world.GetTileTypeAt(new Point(74, 44)));
		}
	}
}
