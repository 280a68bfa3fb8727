/*
 * Describes an object placed in a room: a prefab, its tile and named property values. CreateObject
 * clones the prefab, copies each value onto the clone's same-named property by reflection, and has
 * the clone build its visuals at the tile. Destroy removes the clone's game object and forgets it.
 */
using System.Collections.Generic;
using System.Reflection;
using Core;
using UnityEngine;
using World.Interfaces;
using World.Settings;

namespace World.Implementations
{
	public class StaticRoomObject : IStaticRoomObject
	{
		private PrefabListItem prefab;
		/// <summary>
		/// Keys are property names of the prefab's type, and each value must be assignable to its
		/// property.
		/// </summary>
		private Dictionary<string, object> variables;

		public StaticRoomObject(PrefabListItem prefab, Point tile, Dictionary<string, object> variables)
		{
			this.prefab = prefab;
			this.variables = variables;
			Tile = tile;
		}

		public ObjectType Type { get { return prefab.Type; } }
		public Point Tile { get; private set; }
		public IRoomObject Instance { get; private set; }

		public IRoomObject CreateObject(IRoom room)
		{
			PrefabListItem item = Object.Instantiate(prefab);
			foreach (KeyValuePair<string, object> variable in variables)
			{
				// GetProperty gives null for an unknown name and SetValue then throws, so each key
				// must name a public instance property.
				PropertyInfo property = item.GetType().GetProperty(variable.Key);
				property.SetValue(item, variable.Value, null);

				// The "Me" value is the holder for this object's own transport point. It is
				// pointed back at the clone as door or stair, whichever the clone is; the other
				// becomes null.
				if (variable.Key == "Me")
				{
					TransportationObjectHolder me = (TransportationObjectHolder)variable.Value;
					me.Door = item as IDoor;
					me.Stair = item as NewStair;
				}
			}

			// The clone must implement IRoomObject, or this cast throws.
			Instance = (IRoomObject)item;
			Instance.CreateVisuals(Tile, room);
			return Instance;
		}

		public void Destroy(IRoom room)
		{
			// Without a live clone nothing happens, so repeated calls are harmless.
			if (Instance == null)
				return;

			Object.Destroy(Instance.Transform.gameObject);
			Instance = null;
		}

		// The instance is one of the room's objects: the room itself hands it the transitions and DestroyVisuals.
		public void EnterTransitionBegin() { }
		public void EnterTransitionTick(float f) { }
		public void EnterTransitionEnd() { }
		public void PreExitBegin() { }
		public void PreExitTick(float f) { }
		public void PreExitEnd() { }
		public void ExitTransitionBegin() { }
		public void ExitTransitionTick(float f) { }
		public void ExitTransitionEnd() { }
	}
}
