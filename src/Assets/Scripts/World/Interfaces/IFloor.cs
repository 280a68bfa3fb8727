/*
 * Read-only view of a floor: its index, zone and map tiles.
 */
namespace World.Interfaces
{
	public interface IFloor
	{
		int Index { get; }
		IZone Zone { get; }
		MapTile[,] MapTiles { get; }
	}
}
