// Prints the screen of this project on `show`: frame, scene, room (its walls, objects and the sprites shown), Ittle,
// music, the open screen and every active text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

internal static class ScreenPrinter
{
	public static void Print()
	{
		Console.WriteLine("== frame " + EngineHost.FrameCount + ", scene " + Application.loadedLevelName);
		if (Services.World != null && Services.World.ActiveFloor != null)
		{
			Core.Point room = Services.World.ActiveRoomID.Data.Index;
			Console.WriteLine("room: " + Services.World.ActiveZone.Name + " floor " + Services.World.ActiveFloor.Index + " room " + room);
		}
		if (Services.World != null && Services.World.ActiveRoom != null)
		{
			List<string> walls = new List<string>();
			foreach (Core.Collision.RectCollider wall in Services.World.ActiveRoom.Transform.GetComponentsInChildren<Core.Collision.RectCollider>())
			{
				walls.Add(wall.CollisionTags.ToString());
			}
			List<string> objects = new List<string>();
			foreach (World.Interfaces.IStaticRoomObject staticObject in Services.World.ActiveRoomID.Data.StaticObjects)
			{
				World.Implementations.StaticRoomObject created = staticObject as World.Implementations.StaticRoomObject;
				if (created != null && created.Instance != null)
				{
					objects.Add(staticObject.Type + " " + created.Tile);
				}
			}
			Console.WriteLine("walls: " + Counted(walls));
			Console.WriteLine("objects: " + (objects.Count == 0 ? "none" : string.Join(", ", objects)));
		}
		List<string> sprites = new List<string>();
		foreach (PackedSprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(PackedSprite)))
		{
			SpriteResource resource = sprite.myResource as SpriteResource;
			if (sprite.gameObject.activeInHierarchy && resource != null)
			{
				sprites.Add(resource.SpriteName);
			}
		}
		if (sprites.Count > 0)
		{
			Console.WriteLine("sprites: " + Counted(sprites));
		}
		Player player = Services.Player;
		if (player != null && player.Character.Data != null)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ittle: tile {0} health {1} coins {2}",
				Core.Utility.Position.ToTilePosition(player.Character.FeetPosition), player.Health, player.Coins));
		}
		if (Services.World != null && Services.WorldCamera != null && Services.World.ActiveFloor != null)
		{
			Curtains curtains = Services.WorldCamera.Curtains;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "view: camera {0:0.##},{1:0.##}, curtains {2:0.##} wide, tileset {3}{4}",
				Services.WorldCamera.Position.x, Services.WorldCamera.Position.y, curtains.Left.localScale.x,
				Services.World.ActiveTilesetIndex, Services.World.TransitionActive ? ", in transition" : ""));
		}
		if (Services.AudioManager != null && Services.AudioManager.MusicPlayer != null)
		{
			List<string> playing = new List<string>();
			foreach (KeyValuePair<string, Tracks.Base> track in Services.AudioManager.MusicPlayer.Tracks)
			{
				if (track.Value.IsOngoing)
				{
					playing.Add(track.Key);
				}
			}
			Console.WriteLine("music: " + (playing.Count == 0 ? "none" : string.Join(", ", playing)));
		}
		if (Input.Manager.IsValid)
		{
			Console.WriteLine("screen: " + Input.Manager.CurrentLayer + (PauseMenuController.IsShowing ? " (pause menu)" : ""));
		}
		foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)))
		{
			if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
			{
				Console.WriteLine("text " + text.name + ": " + text.text.Replace("\n", " / "));
			}
		}
	}

	// "A x2, B" for the names A, B, A, in name order.
	private static string Counted(List<string> names)
	{
		SortedDictionary<string, int> counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
		foreach (string name in names)
		{
			int count;
			counts.TryGetValue(name, out count);
			counts[name] = count + 1;
		}
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, int> pair in counts)
		{
			parts.Add(pair.Value == 1 ? pair.Key : pair.Key + " x" + pair.Value);
		}
		return parts.Count == 0 ? "none" : string.Join(", ", parts);
	}
}
