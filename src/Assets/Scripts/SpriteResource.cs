using System.Collections.Generic;
using UnityEngine;

// A sprite's resource: the PackedSprite asset built from the sprite's definition in Resources/Sprites.txt (its
// animations, frames in a row of its sheet). AnimationManager instantiates the sprite and counts the instances here.
public class SpriteResource
{
	public const string DataFile = "Sprites";

	private static List<string[]> dataLines;

	private int references;

	public string SpriteName { get; private set; }
	public PackedSprite Sprite { get; private set; }
	public bool IsValid { get { return Sprite != null; } }

	public SpriteResource(string spriteName)
	{
		SpriteName = spriteName;

		List<string[]> definition = FindDefinition(spriteName);
		GameObject asset = EngineHost.BuildPrefab(spriteName, go => Build(go, definition));
		Sprite = asset.GetComponent<PackedSprite>();
	}

	public void AddRef()
	{
		references++;
	}

	// The words of each line of Resources/Sprites.txt that is not blank or a comment.
	internal static List<string[]> DataLines
	{
		get
		{
			if (dataLines == null)
			{
				dataLines = new List<string[]>();
				var file = (TextAsset)Resources.Load(DataFile, typeof(TextAsset));
				foreach (string line in file.text.Split('\n'))
				{
					string trimmed = line.Trim();
					if (trimmed.Length > 0 && !trimmed.StartsWith("#"))
						dataLines.Add(trimmed.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries));
				}
			}
			return dataLines;
		}
	}

	// The "sprite" line of the sprite and its "anim" lines.
	private static List<string[]> FindDefinition(string spriteName)
	{
		List<string[]> definition = null;
		foreach (string[] words in DataLines)
		{
			if (words[0] == "sprite")
			{
				if (definition != null)
					break;
				if (words[1] == spriteName)
					definition = new List<string[]> { words };
			}
			else if (words[0] == "anim" && definition != null)
			{
				definition.Add(words);
			}
		}

		if (definition == null)
			throw new System.ArgumentException(string.Format("No sprite {0} in {1}", spriteName, DataFile), "spriteName");
		return definition;
	}

	private static void Build(GameObject go, List<string[]> definition)
	{
		PackedSprite sprite = go.AddComponent<PackedSprite>();
		sprite.SetSize(ParseFloat(definition[0][2]), ParseFloat(definition[0][3]));

		var animations = new UVAnimation[definition.Count - 1];
		for (int i = 0; i < animations.Length; i++)
		{
			string[] words = definition[i + 1];
			int frameCount = int.Parse(words[2]);

			var frames = new Rect[frameCount];
			for (int f = 0; f < frameCount; f++)
				frames[f] = new Rect(f / (float)frameCount, 0f, 1f / frameCount, 1f);

			animations[i] = new UVAnimation
			{
				name = words[1],
				index = i,
				frames = frames,
				framerate = ParseFloat(words[3]),
				loopCycles = words[4] == "loop" ? -1 : 0
			};
		}
		sprite.animations = animations;
	}

	private static float ParseFloat(string s)
	{
		return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
	}
}
