/*
 * A named zone holding its floors. GetFloor matches each floor's own Index, not its list position,
 * and gives null when none matches.
 */
using System.Collections.Generic;
using World.Interfaces;

namespace World.Implementations
{
	public class Zone : IZone
	{
		public Zone(string name)
		{
			Name = name;
			Floors = new List<Floor>();
		}

		public string Name { get; private set; }
		public List<Floor> Floors { get; private set; }

		public Floor GetFloor(int index)
		{
			foreach (Floor floor in Floors)
			{
				if (floor.Index == index)
					return floor;
			}
			return null;
		}
	}
}
