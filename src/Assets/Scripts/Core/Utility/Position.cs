using UnityEngine;

namespace Core.Utility
{
	// Game space: one world unit per tile, x to the right, y down. A tile's world position is its top-left
	// corner, its feet position its middle. A room index (x, y) is a screen of RoomWidth x RoomHeight tiles; the world
	// keeps one empty screen of border around the rooms, so room 0,0 starts at tile RoomWidth, RoomHeight.
	public static class Position
	{
		private const int RoomWidth = 17;
		private const int RoomHeight = 13;

		public static Vector2 ToWorldPosition(this Point tile)
		{
			return new Vector2(tile.X, tile.Y);
		}

		public static Vector2 ToWorldFeetPosition(this Point tile)
		{
			return new Vector2(tile.X + 0.5f, tile.Y + 0.5f);
		}

		// The tile the world position lies in.
		public static Point ToTilePosition(this Vector2 worldPosition)
		{
			return new Point(Mathf.FloorToInt(worldPosition.x), Mathf.FloorToInt(worldPosition.y));
		}

		// The world position of the top-left corner of a room screen.
		public static Vector2 ToWorldPositionFromRoom(this Point roomIndex)
		{
			return ToTilePositionFromRoom(roomIndex).ToWorldPosition();
		}

		// The top-left tile of a room screen.
		public static Point ToTilePositionFromRoom(this Point roomIndex)
		{
			return new Point((roomIndex.X + 1) * RoomWidth, (roomIndex.Y + 1) * RoomHeight);
		}

		// The room screen a world position lies in.
		public static Point ToRoomIndex(Vector2 worldPosition)
		{
			return ToRoomIndex(worldPosition.ToTilePosition());
		}

		// The room screen a tile lies in.
		public static Point ToRoomIndex(Point tile)
		{
			return new Point(FloorDiv(tile.X, RoomWidth) - 1, FloorDiv(tile.Y, RoomHeight) - 1);
		}

		// A step of one unit in that direction (diagonals have length one too); zero for None.
		public static Vector2 GetVectorFromDirection(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Right: return new Vector2(1f, 0f);
				case Direction.Up: return new Vector2(0f, -1f);
				case Direction.Left: return new Vector2(-1f, 0f);
				case Direction.Down: return new Vector2(0f, 1f);
				case Direction.NorthEast: return new Vector2(1f, -1f).normalized;
				case Direction.NorthWest: return new Vector2(-1f, -1f).normalized;
				case Direction.SouthWest: return new Vector2(-1f, 1f).normalized;
				case Direction.SouthEast: return new Vector2(1f, 1f).normalized;
				default: return Vector2.zero;
			}
		}

		// The neighbouring tile's offset in that direction.
		public static Point GetPointFromDirection(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Right: return new Point(1, 0);
				case Direction.Up: return new Point(0, -1);
				case Direction.Left: return new Point(-1, 0);
				case Direction.Down: return new Point(0, 1);
				case Direction.NorthEast: return new Point(1, -1);
				case Direction.NorthWest: return new Point(-1, -1);
				case Direction.SouthWest: return new Point(-1, 1);
				case Direction.SouthEast: return new Point(1, 1);
				default: return Point.Zero;
			}
		}

		// The one of the four directions closest to the vector (the horizontal one on a tie); None for zero.
		public static Direction GeneralDirectionFromVector(Vector2 vector)
		{
			if (vector.x == 0f && vector.y == 0f)
				return Direction.None;

			if (Mathf.Abs(vector.x) >= Mathf.Abs(vector.y))
				return vector.x > 0f ? Direction.Right : Direction.Left;

			return vector.y > 0f ? Direction.Down : Direction.Up;
		}

		public static Direction FlipDirection(Direction direction)
		{
			switch (direction)
			{
				case Direction.Right: return Direction.Left;
				case Direction.Up: return Direction.Down;
				case Direction.Left: return Direction.Right;
				case Direction.Down: return Direction.Up;
				case Direction.NorthEast: return Direction.SouthWest;
				case Direction.NorthWest: return Direction.SouthEast;
				case Direction.SouthWest: return Direction.NorthEast;
				case Direction.SouthEast: return Direction.NorthWest;
				default: return direction;
			}
		}

		private static int FloorDiv(int a, int b)
		{
			return a >= 0 ? a / b : (a - b + 1) / b;
		}
	}
}
