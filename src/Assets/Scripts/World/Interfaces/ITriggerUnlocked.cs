/*
 * Locates a trigger group by zone, floor, room coordinates and group ID.
 */
namespace World.Interfaces
{
	public interface ITriggerUnlocked
	{
		string ZoneID { get; }
		int FloorIndex { get; }
		int RoomX { get; }
		int RoomY { get; }
		int GroupID { get; }
	}
}
