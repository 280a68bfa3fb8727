using System.Collections.Generic;
using UnityEngine;

// A sprite's resource: the PackedSprite prefab of the sprite, loaded from Resources/Sprites/<name> (the start builds
// each from its definition in Resources/Sprites.txt). AnimationManager instantiates the sprite and counts the instances here.
public class SpriteResource
{
	public const string DataFile = "Sprites";
	public const string Folder = "Sprites/";

	private static List<string[]> dataLines;

	private int references;

	public string SpriteName { get; private set; }
	public PackedSprite Sprite { get; private set; }
	public bool IsValid { get { return Sprite != null; } }

	public SpriteResource(string spriteName)
	{
		SpriteName = spriteName;
		Sprite = Resources.Load(Folder + spriteName, typeof(PackedSprite)) as PackedSprite;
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
}
