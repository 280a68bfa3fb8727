/*
 * Holds one floor of a zone: a grid of room slots, the map tiles its map shows, and a sparse table
 * of tile types keyed by tile position. AddRoom writes one room into every slot it covers. GetRoom
 * checks bounds before indexing. GetTileType falls back to Floor for tiles never set.
 */
using System.Collections.Generic;
using Core;
using World.Interfaces;

namespace World.Implementations
{
	public class Floor : IFloor
	{
		/// <summary>
		/// Only tiles given a type are stored; every other tile reads as Floor.
		/// </summary>
		private Dictionary<Point, TileType> tiles = new Dictionary<Point, TileType>();

		public Floor(Zone zone, int index, int width, int height)
		{
			Zone = zone;
			Index = index;
			Rooms = new Room[width, height];
			// 9 rooms of 17 tiles across by 9 rooms of 13 tiles down gives 153 by 117 entries.
			MapTiles = new MapTile[9 * 17, 9 * 13];
		}

		public int Index { get; private set; }
		public IZone Zone { get; private set; }
		public Room[,] Rooms { get; private set; }
		// What the floor's map shows on each tile of 9 x 9 room screens, as the map's texture: its rows run bottom-up.
		public MapTile[,] MapTiles { get; private set; }
		public int TilesetIndex { get; set; }

		public Room GetRoom(int x, int y)
		{
			// Out-of-range indices give null, as do slots no room has filled.
			if (x < 0 || y < 0 || x >= Rooms.GetLength(0) || y >= Rooms.GetLength(1))
				return null;
			return Rooms[x, y];
		}

		public void AddRoom(Room room)
		{
			RoomSetupData data = room.Data;
			// A room covers Width / 17 slots across and Height / 13 down. For example, a 34 x 13
			// room at index (2, 1) fills slots (2, 1) and (3, 1).
			for (int x = data.Index.X; x < data.Index.X + data.Width / 17; x++)
				for (int y = data.Index.Y; y < data.Index.Y + data.Height / 13; y++)
					Rooms[x, y] = room;
		}

		public void SetTileType(Point tile, TileType type)
		{
			tiles[tile] = type;
		}

		public void SetMapTile(Point tile, MapTile type)
		{
			// Flips Y: tile (0, 0) lands in column 0, row 116.
			MapTiles[tile.X, MapTiles.GetLength(1) - 1 - tile.Y] = type;
		}

		public TileType GetTileType(Point tile)
		{
			TileType type;
			return tiles.TryGetValue(tile, out type) ? type : TileType.Floor;
		}
	}
}
