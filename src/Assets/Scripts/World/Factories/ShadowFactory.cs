/*
 * Marks the shadow tiles of one room. It scans every tile of the room below the top row, and sends
 * each non-wall tile with a wall tile directly above it to the shadow map. Tiles with no stored
 * type read as Floor, so they count as non-wall.
 */
using Core;
using UnityEngine;

namespace World.Factories
{
	using World.Implementations;
	using World.Interfaces;

	public static class ShadowFactory
	{
		// A wall casts its shadow on the floor tile below it.
		public static void CreateShadows(IRoomID roomID, WallShadowMap map)
		{
			RoomSetupData data = roomID.Data;
			Floor floor = (Floor)data.Floor;
			Point topLeft = Core.Utility.Position.ToTilePositionFromRoom(data.Index);

			for (int x = 0; x < data.Width; x++)
			{
				// Starting at row 1 keeps the tile above inside the room.
				for (int y = 1; y < data.Height; y++)
				{
					Point tile = new Point(topLeft.X + x, topLeft.Y + y);
					Point above = new Point(tile.X, tile.Y - 1);
					if (IsWall(floor.GetTileType(above)) && !IsWall(floor.GetTileType(tile)))
						map.AddShadow(tile);
				}
			}
		}

		private static bool IsWall(TileType type)
		{
			// Relies on enum order: every TileType valued from Wall up to WallCorner counts as
			// wall.
			return type >= TileType.Wall && type <= TileType.WallCorner;
		}
	}
}
