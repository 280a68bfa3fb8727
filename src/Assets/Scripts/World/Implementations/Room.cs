/*
 * Wraps one room's setup data, built with a reference back to the room itself, and looks up its
 * trigger groups by ID.
 */
using Core;
using World.Interfaces;

namespace World.Implementations
{
	public class Room : IRoomID
	{
		public Room(Floor floor, Point index, int width, int height)
		{
			Data = new RoomSetupData(this, floor, index, width, height);
		}

		public RoomSetupData Data { get; private set; }

		public TriggerGroup GetTriggerGroup(int groupID)
		{
			// Returns the first group whose ID matches, or null; the cast throws if that group is
			// not a TriggerGroup.
			foreach (ITriggerGroup group in Data.TriggerGroups)
			{
				if (group.GroupID == groupID)
					return (TriggerGroup)group;
			}
			return null;
		}
	}
}
