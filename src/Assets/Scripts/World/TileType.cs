/*
 * Named tile kinds, from floor and walls to hazards and liquids.
 */
namespace World
{
	public enum TileType
	{
		Floor,
		Wall,
		WallCorner,
		Hole,
		Pit,
		Spikes,
		Sand,
		Water,
		WaterDeep,
		HotLava,
		Track,
		MechaItanField,
		RightUp,
		UpLeft,
		LeftDown,
		DownRight
	}
}
