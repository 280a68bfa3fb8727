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
				PropertyInfo property = item.GetType().GetProperty(variable.Key);
				property.SetValue(item, variable.Value, null);

				if (variable.Key == "Me")
				{
					TransportationObjectHolder me = (TransportationObjectHolder)variable.Value;
					me.Door = item as IDoor;
					me.Stair = item as NewStair;
				}
			}

			Instance = (IRoomObject)item;
			Instance.CreateVisuals(Tile, room);
			return Instance;
		}

		public void Destroy(IRoom room)
		{
			if (Instance == null)
				return;

			Instance.DestroyVisuals(room);
			Object.Destroy(Instance.Transform.gameObject);
			Instance = null;
		}

		public void EnterTransitionBegin()
		{
			if (Instance != null) Instance.EnterTransitionBegin();
		}

		public void EnterTransitionTick(float f)
		{
			if (Instance != null) Instance.EnterTransitionTick(f);
		}

		public void EnterTransitionEnd()
		{
			if (Instance != null) Instance.EnterTransitionEnd();
		}

		public void PreExitBegin()
		{
			if (Instance != null) Instance.PreExitBegin();
		}

		public void PreExitTick(float f)
		{
			if (Instance != null) Instance.PreExitTick(f);
		}

		public void PreExitEnd()
		{
			if (Instance != null) Instance.PreExitEnd();
		}

		public void ExitTransitionBegin()
		{
			if (Instance != null) Instance.ExitTransitionBegin();
		}

		public void ExitTransitionTick(float f)
		{
			if (Instance != null) Instance.ExitTransitionTick(f);
		}

		public void ExitTransitionEnd()
		{
			if (Instance != null) Instance.ExitTransitionEnd();
		}
	}
}
