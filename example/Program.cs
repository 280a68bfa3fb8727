// The host's part: starts the engine stand-in on one of the game's scenes, feeds it the key presses of an input file
// frame by frame, and prints every Debug line and, on `show`, the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

internal static class Program
{
	private const string Usage = "usage: dotnet run --project example -- INPUT [SCENE] [--data DIR] [--platform NAME] [--load FILE] [--profile] [--log URL] [--sign-in] [--screen WxH]";

	private static int Main(string[] args)
	{
		string data = null;
		List<string> positional = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			// An option that takes a value uses the next argument only if one is left. A trailing
			// "--data" with nothing after it falls through and counts as a positional argument.
			if (args[i] == "--data" && i + 1 < args.Length)
			{
				data = args[++i];
			}
			else if (args[i] == "--platform" && i + 1 < args.Length)
			{
				// The name is parsed ignoring case, so "android" gives RuntimePlatform.Android; an
				// unknown name throws.
				EngineHost.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true);
			}
			else if (args[i] == "--load" && i + 1 < args.Length)
			{
				Load.Path = args[++i];
			}
			else if (args[i] == "--profile")
			{
				Scenes.Profiler = true;
			}
			else if (args[i] == "--log" && i + 1 < args.Length)
			{
				Scenes.LogUrl = args[++i];
			}
			else if (args[i] == "--sign-in")
			{
				Social.PlayerSignsIn = true;
			}
			else if (args[i] == "--screen" && i + 1 < args.Length)
			{
				string[] size = args[++i].Split('x');
				// "320x240" splits into 320 and 240; a value without 'x' throws.
				Screen.SetResolution(int.Parse(size[0], CultureInfo.InvariantCulture), int.Parse(size[1], CultureInfo.InvariantCulture), true);
			}
			else
			{
				positional.Add(args[i]);
			}
		}
		if (positional.Count < 1 || positional.Count > 2)
		{
			Console.Error.WriteLine(Usage);
			// Exit code 2 means bad arguments or a bad input step.
			return 2;
		}
		string input = positional[0];
		string scene = positional.Count == 2 ? positional[1] : "Start";

		EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		// Without --data, each run gets a new temporary folder named by a fresh GUID, so data
		// saved by earlier runs is not seen.
		EngineHost.PersistentDataPath = data ?? Path.Combine(Path.GetTempPath(), "ittledew-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(EngineHost.PersistentDataPath);

		Scenes.Register();
		EngineHost.LoadScene(scene);

		int lineNumber = 0;
		foreach (string raw in File.ReadAllLines(input))
		{
			// The game has quit: the run ends.
			if (EngineHost.HasQuit)
			{
				break;
			}
			// Counted before blanks and comments are skipped, so error messages give the file's
			// own line number.
			lineNumber++;
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			// A null separator splits on any run of whitespace.
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			int frames;
			if (words[0] == "show")
			{
				ScreenPrinter.Print();
			}
			else if (words[0] == "quit")
			{
				EngineHost.Quit();
				// One more frame runs after the quit request before the run ends.
				EngineHost.Frame();
				return 0;
			}
			else if (words[0] == "pointer" && words.Length == 3)
			{
				EngineHost.SetPointer(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
			}
			else if (words[0] == "button" && words.Length > 1)
			{
				// The button name is the rest of the words joined by single spaces, so "button New
				// Game" clicks "New Game".
				EngineHost.ClickButton(string.Join(" ", words, 1, words.Length - 1));
			}
			else if (int.TryParse(words[0], out frames))
			{
				// "12 Left Attack" holds Left and Attack for 12 frames, then releases every key;
				// "5" alone runs 5 frames with nothing held, and a negative count runs none.
				EngineHost.SetHeld(new ArraySegment<string>(words, 1, words.Length - 1));
				for (int f = 0; f < frames; f++)
				{
					EngineHost.Frame();
				}
				EngineHost.SetHeld(new string[0]);
			}
			else
			{
				// Prints "INPUT:LINE: not a step: TEXT".
				Console.Error.WriteLine(input + ":" + lineNumber + ": not a step: " + line);
				return 2;
			}
		}
		return 0;
	}
}
