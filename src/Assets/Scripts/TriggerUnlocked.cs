/*
 * Holds a room's zone, floor and coordinates together with a group number, all copied once from a
 * RoomVariable<int>. The values can only be read from outside the class.
 */
namespace World
{
	using World.Interfaces;

    public class TriggerUnlocked : ITriggerUnlocked
    {
        public TriggerUnlocked(RoomVariable<int> roomVariable)
        {
            ZoneID = roomVariable.ZoneID;
            FloorIndex = roomVariable.FloorIndex;
            RoomX = roomVariable.RoomX;
            RoomY = roomVariable.RoomY;
            // The variable's stored integer value becomes GroupID.
            GroupID = roomVariable.Value;
        }

        public string ZoneID { get; private set; }
        public int FloorIndex { get; private set; }
        public int RoomX { get; private set; }
        public int RoomY { get; private set; }
        public int GroupID { get; private set; }
    }
}
