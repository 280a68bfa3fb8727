// Prints the screen of this project on `show`: frame, scene, room, Ittle, music, the open screen and every active text.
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
		Player player = Services.Player;
		if (player != null)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ittle: tile {0} health {1} coins {2}",
				Core.Utility.Position.ToTilePosition(player.Character.FeetPosition), player.Health, player.Coins));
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
}
