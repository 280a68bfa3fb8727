/*
 * Everything known about a room before it is loaded: its record, floor, slot index and size in
 * tiles, plus lists of static objects and trigger groups that start empty and are filled in later.
 */
using System.Collections.Generic;
using Core;
using World.Interfaces;

namespace World
{
	public class RoomSetupData
	{
		public RoomSetupData(IRoomID id, IFloor floor, Point index, int width, int height)
		{
			ID = id;
			Floor = floor;
			Index = index;
			Width = width;
			Height = height;
			StaticObjects = new List<IStaticRoomObject>();
			TriggerGroups = new List<ITriggerGroup>();
		}

		public IRoomID ID { get; private set; }
		public IFloor Floor { get; private set; }
		/// <summary>
		/// The room's slot on the floor grid, not a tile position. Width and Height are in tiles:
		/// 17 by 13 for a room that fills one slot.
		/// </summary>
		public Point Index { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int LightIndex { get; set; }
		public int Fill { get; set; }
		public ITriggerGroup MonsterTriggerGroup { get; set; }
		public List<ITriggerGroup> TriggerGroups { get; private set; }
		public List<IStaticRoomObject> StaticObjects { get; private set; }
	}
}
