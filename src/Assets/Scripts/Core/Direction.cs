namespace Core
{
	// The four directions come first in this order (Titan's animation table is indexed by them); the compass
	// names are the same directions. Core.Utility.Position turns them into vectors.
	public enum Direction
	{
		Right = 0,
		Up = 1,
		Left = 2,
		Down = 3,
		NorthEast = 4,
		NorthWest = 5,
		SouthWest = 6,
		SouthEast = 7,
		None = -1,

		East = Right,
		North = Up,
		West = Left,
		South = Down,
		Center = None,
	}
}
