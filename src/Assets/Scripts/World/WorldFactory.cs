/*
 * Builds the world from text world data, read from a file when a path is given and from the
 * settings' asset otherwise, then places the player in it. Build parses the text, creates the
 * world, registers named transport endpoints and pairs linked ones, adds each object line to its
 * room's static objects, reapplies saved trigger unlocks and activates the spawn room. Either
 * SpawnPlayer overload needs Build to have run first, because both use the world, profile and
 * spawn that Build stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Core;
using UnityEngine;

namespace World
{
	using World.Construction;
	using World.Implementations;
	using World.Interfaces;
	using World.Settings;

	public class WorldFactory
	{
		private WorldFactorySettings settings;
		private Implementations.World world;
		private IProfile profile;
		private Implementations.Room spawnRoom;
		private Point spawnTile;

		public WorldFactory(WorldFactorySettings settings)
		{
			this.settings = settings;
		}

		public IWorld Build(List<ITriggerUnlocked> unlockedTriggers, IProfile profile, string path)
		{
			this.profile = profile;

			string text = path != null ? File.ReadAllText(path) : settings.WorldData.text;
			Parser parser = new Parser(text);

			world = new Implementations.World(parser.Zones, (global::Room)GetPrefab(ObjectType.Room), profile);

			Dictionary<string, TransportationObjectHolder> endpoints = new Dictionary<string, TransportationObjectHolder>();
			foreach (FileTile entry in parser.Entries)
			{
				TransportationObjectType type = (TransportationObjectType)Enum.Parse(typeof(TransportationObjectType), entry.Type);
				Vector2 playerPosition = Core.Utility.Position.ToWorldFeetPosition(new Point(entry.X, entry.Y));
				// Endpoint names must be unique, because Add throws on a repeated name.
				endpoints.Add(entry.Name, new TransportationObjectHolder(type, entry.Room, playerPosition));

				ETeleportDestinations destination;
				// An endpoint whose name parses as an ETeleportDestinations value also becomes
				// that teleport destination.
				if (Enum.TryParse(entry.Name, out destination))
					world.TeleportDestinations[destination] = endpoints[entry.Name];
			}

			foreach (Variable link in parser.Links)
			{
				// Each link points both endpoints at each other. Links run after all entries are
				// in, so either name may come from any entry, and an unknown name throws
				// KeyNotFoundException.
				endpoints[link.Name].Target = endpoints[link.Value];
				endpoints[link.Value].Target = endpoints[link.Name];
			}

			// Objects come after endpoints and links because their ITransportationObject
			// properties are looked up among the endpoints. Any failure is rethrown with the
			// object's line number.
			foreach (FileTile file in parser.Objects)
			{
				try
				{
					CreateStaticObject(file, endpoints);
				}
				catch (Exception e)
				{
					throw new FormatException(string.Format("World data line {0}: {1}", file.Line, e.Message), e);
				}
			}

			foreach (ITriggerUnlocked unlocked in unlockedTriggers)
			{
				// A saved unlock whose zone, floor, room or group is not found is skipped.
				Implementations.Room room = FindRoom(unlocked.ZoneID, unlocked.FloorIndex, unlocked.RoomX, unlocked.RoomY);
				TriggerGroup group = room == null ? null : room.GetTriggerGroup(unlocked.GroupID);
				if (group != null)
					group.Unlock();
			}

			if (spawnRoom == null)
				throw new FormatException("The world data has no PlayerSpawn");

			world.SetActiveRoom(spawnRoom);
			return world;
		}

		public void SpawnPlayer()
		{
			Spawn(spawnRoom, spawnTile);
		}

		public void SpawnPlayer(string zone, int floor, int roomX, int roomY, Point tile)
		{
			Implementations.Room room = FindRoom(zone, floor, roomX, roomY);
			if (room == null)
				throw new ArgumentException(string.Format("There is no room {0},{1} on floor {2} of zone {3}", roomX, roomY, floor, zone));

			Spawn(room, tile);
		}

		private void Spawn(Implementations.Room room, Point tile)
		{
			world.Spawn(room, tile, (IPlayerSpawn)GetPrefab(ObjectType.PlayerSpawn));
			profile.ExploreFillRooms();
			Services.AudioManager.MusicPlayer.PlayerStart(room.Data.Floor.Zone.Name, room.Data.Floor.Index, room.Data.Index);
		}

		private Implementations.Room FindRoom(string zoneName, int floorIndex, int roomX, int roomY)
		{
			Zone zone = world.GetZone(zoneName);
			Floor floor = zone == null ? null : zone.GetFloor(floorIndex);
			return floor == null ? null : floor.GetRoom(roomX, roomY);
		}

		/// <summary>
		/// A missing prefab becomes a FormatException, so inside the objects loop it gains a line
		/// number like other data errors.
		/// </summary>
		private PrefabListItem GetPrefab(ObjectType type)
		{
			PrefabListItem prefab = settings.GetPrefab(type);
			if (prefab == null)
				throw new FormatException("No prefab for " + type);
			return prefab;
		}

		private void CreateStaticObject(FileTile file, Dictionary<string, TransportationObjectHolder> endpoints)
		{
			ObjectType type = (ObjectType)Enum.Parse(typeof(ObjectType), file.Type);
			PrefabListItem prefab = GetPrefab(type);
			Point tile = new Point(file.X, file.Y);

			Dictionary<string, object> variables = new Dictionary<string, object>();
			foreach (Variable variable in file.Variables)
			{
				// The property is looked up on the prefab's own type and must be public and
				// writable. Values are only converted here and are handed to StaticRoomObject with
				// the prefab.
				PropertyInfo property = prefab.GetType().GetProperty(variable.Name);
				if (property == null || !property.CanWrite)
					throw new FormatException(string.Format("{0} has no property {1} to set", type, variable.Name));

				variables.Add(variable.Name, Convert(property.PropertyType, variable.Value, file.Room, endpoints));
			}

			file.Room.Data.StaticObjects.Add(new StaticRoomObject(prefab, tile, variables));

			// When there are several PlayerSpawn lines, the last one processed sets the spawn.
			if (type == ObjectType.PlayerSpawn)
			{
				spawnRoom = file.Room;
				spawnTile = tile;
			}
		}

		/// <summary>
		/// Turns text into the property's type. For a float, "2.5" gives 2.5 in any culture because
		/// parsing uses the invariant culture. An ITransportationObject value is an endpoint name,
		/// and an ITriggerGroup or ITrigger value is a group id in the object's own room.
		/// </summary>
		private static object Convert(Type type, string value, Implementations.Room room, Dictionary<string, TransportationObjectHolder> endpoints)
		{
			if (type == typeof(string))
				return value;
			if (type == typeof(int))
				return int.Parse(value, CultureInfo.InvariantCulture);
			if (type == typeof(float))
				return float.Parse(value, CultureInfo.InvariantCulture);
			if (type == typeof(bool))
				return bool.Parse(value);
			if (type.IsEnum)
				return Enum.Parse(type, value);
			if (type == typeof(ITransportationObject))
				return endpoints[value];

			if (type != typeof(ITriggerGroup) && type != typeof(ITrigger))
				throw new FormatException("Cannot hand on a value of type " + type.Name);

			TriggerGroup group = room.GetTriggerGroup(int.Parse(value, CultureInfo.InvariantCulture));
			if (group == null)
				throw new FormatException("The room has no trigger group " + value);
			// Each ITrigger property adds a new trigger to the group, so two objects naming group
			// 1 put two triggers in it.
			return type == typeof(ITrigger) ? (object)group.AddTrigger() : group;
		}
	}
}
