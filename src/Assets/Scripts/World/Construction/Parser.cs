using System;
using System.Collections.Generic;
using System.Globalization;
using Core;

namespace World.Construction
{
	using World.Implementations;

	// Reads the world data, one statement a line ('#' starts a comment, Name=Value words are variables):
	//   zone NAME
	//   floor INDEX WIDTH HEIGHT [Tileset=N]        the floor's grid of room screens (17 x 13 tiles each)
	//   tiles TYPE X Y [WIDTH HEIGHT]               a TileType on the floor's tiles (absolute tile coordinates)
	//   room X Y [Width=17] [Height=13] [Fill=0] [Light=0]
	//   group ID [Gates=true]                       a trigger group of the room
	//   monsters ID                                 the id of the room's monster group (default -1)
	//   entry NAME TYPE X Y                         a TransportationObjectType endpoint of the room, the player's tile
	//                                               (named FireSword, PortalWand or IceWand: where Itan's spring lands Ittle)
	//   link NAME NAME                              two endpoints that lead to each other
	//   object TYPE X Y [Property=Value ...]        an ObjectType on the tile, its properties handed on
	//   map TYPE X Y                                a MapTile that the floor's map shows on the tile (absolute)
	public class Parser
	{
		private static readonly CultureInfo culture = CultureInfo.InvariantCulture;

		private Zone zone;
		private Floor floor;
		private Room room;
		private List<FileTile> objects = new List<FileTile>();
		private List<FileTile> entries = new List<FileTile>();
		private List<Variable> links = new List<Variable>();

		public Parser(string text)
		{
			Zones = new List<Zone>();

			string[] lines = text.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				int comment = line.IndexOf('#');
				if (comment >= 0)
					line = line.Substring(0, comment);

				string[] words = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;

				try
				{
					ParseLine(i + 1, words);
				}
				catch (Exception e)
				{
					throw new FormatException(string.Format("World data line {0}: {1}", i + 1, e.Message), e);
				}
			}

			Objects = objects.ToArray();
			Entries = entries.ToArray();
			Links = links.ToArray();
		}

		public List<Zone> Zones { get; private set; }
		public FileTile[] Objects { get; private set; }
		public FileTile[] Entries { get; private set; }
		public Variable[] Links { get; private set; }

		private void ParseLine(int lineNumber, string[] words)
		{
			List<string> args = new List<string>();
			Dictionary<string, string> variables = new Dictionary<string, string>();
			List<Variable> variableList = new List<Variable>();
			for (int i = 1; i < words.Length; i++)
			{
				int equals = words[i].IndexOf('=');
				if (equals > 0)
				{
					Variable variable = new Variable(words[i].Substring(0, equals), words[i].Substring(equals + 1));
					variables[variable.Name] = variable.Value;
					variableList.Add(variable);
				}
				else
				{
					args.Add(words[i]);
				}
			}

			switch (words[0])
			{
				case "zone":
					zone = new Zone(args[0]);
					Zones.Add(zone);
					floor = null;
					room = null;
					break;
				case "floor":
					floor = new Floor(zone, Int(args[0]), Int(args[1]), Int(args[2]));
					floor.TilesetIndex = Int(Get(variables, "Tileset", "0"));
					zone.Floors.Add(floor);
					room = null;
					break;
				case "tiles":
					TileType type = (TileType)Enum.Parse(typeof(TileType), args[0]);
					int width = args.Count > 3 ? Int(args[3]) : 1;
					int height = args.Count > 4 ? Int(args[4]) : 1;
					for (int x = 0; x < width; x++)
						for (int y = 0; y < height; y++)
							floor.SetTileType(new Point(Int(args[1]) + x, Int(args[2]) + y), type);
					break;
				case "room":
					room = new Room(floor, new Point(Int(args[0]), Int(args[1])), Int(Get(variables, "Width", "17")), Int(Get(variables, "Height", "13")));
					room.Data.Fill = Int(Get(variables, "Fill", "0"));
					room.Data.LightIndex = Int(Get(variables, "Light", "0"));
					room.Data.MonsterTriggerGroup = new TriggerGroup(-1, false);
					room.Data.TriggerGroups.Add(room.Data.MonsterTriggerGroup);
					floor.AddRoom(room);
					break;
				case "group":
					room.Data.TriggerGroups.Add(new TriggerGroup(Int(args[0]), bool.Parse(Get(variables, "Gates", "false"))));
					break;
				case "monsters":
					room.Data.TriggerGroups.Remove(room.Data.MonsterTriggerGroup);
					room.Data.MonsterTriggerGroup = new TriggerGroup(Int(args[0]), false);
					room.Data.TriggerGroups.Add(room.Data.MonsterTriggerGroup);
					break;
				case "entry":
					entries.Add(new FileTile { Line = lineNumber, Room = room, Name = args[0], Type = args[1], X = Int(args[2]), Y = Int(args[3]) });
					break;
				case "link":
					links.Add(new Variable(args[0], args[1]));
					break;
				case "object":
					objects.Add(new FileTile { Line = lineNumber, Room = room, Type = args[0], X = Int(args[1]), Y = Int(args[2]), Variables = variableList.ToArray() });
					break;
				case "map":
					floor.SetMapTile(new Point(Int(args[1]), Int(args[2])), (MapTile)Enum.Parse(typeof(MapTile), args[0]));
					break;
				default:
					throw new FormatException("unknown statement " + words[0]);
			}
		}

		private static string Get(Dictionary<string, string> variables, string name, string defaultValue)
		{
			string value;
			return variables.TryGetValue(name, out value) ? value : defaultValue;
		}

		private static int Int(string value)
		{
			return int.Parse(value, culture);
		}
	}
}
