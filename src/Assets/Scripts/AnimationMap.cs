using System.Collections.Generic;
using UnityEngine;

// Which sprite resource each animation name makes, in every tileset or in one tileset only, and each tileset's floor
// texture: the "map" and "floor" lines of Resources/Sprites.txt.
[System.Serializable]
public class AnimationMap
{
	[System.Serializable]
	public class TableEntry
	{
		public string _name;
		public string _spriteRes;
		// Mapped for one tileset only: a tileset animation.
		public bool _isTileset;
		public int _tileset;
		// A sprite given directly instead of by resource name.
		public PackedSprite _sprite;

		public PackedSprite Sprite { get { return _sprite; } }
	}

	private List<TableEntry> table;
	private Dictionary<int, string> floorTextures;

	public bool HasAnimation(string name, int tileset)
	{
		return Find(name, tileset) != null;
	}

	public TableEntry GetAnimation(string name, int tileset)
	{
		TableEntry entry = Find(name, tileset);
		if (entry == null)
			throw new System.ArgumentException(string.Format("No animation {0} in tileset {1}", name, tileset), "name");
		return entry;
	}

	public bool IsTileset(string name, int tileset)
	{
		return GetAnimation(name, tileset)._isTileset;
	}

	public Texture GetFloorTexture(int tileset)
	{
		Load();

		string path;
		if (!floorTextures.TryGetValue(tileset, out path))
			throw new System.ArgumentException(string.Format("No floor texture for tileset {0}", tileset), "tileset");
		return Resources.Load(path, typeof(Texture2D)) as Texture;
	}

	// The entry of the tileset if there is one, else the one for every tileset.
	private TableEntry Find(string name, int tileset)
	{
		Load();

		TableEntry everyTileset = null;
		foreach (TableEntry entry in table)
		{
			if (entry._name != name)
				continue;
			if (!entry._isTileset)
				everyTileset = entry;
			else if (entry._tileset == tileset)
				return entry;
		}
		return everyTileset;
	}

	private void Load()
	{
		if (table != null)
			return;

		table = new List<TableEntry>();
		floorTextures = new Dictionary<int, string>();
		foreach (string[] words in SpriteResource.DataLines)
		{
			if (words[0] == "map")
			{
				table.Add(new TableEntry
				{
					_name = words[1],
					_spriteRes = words[2],
					_isTileset = words.Length > 3,
					_tileset = words.Length > 3 ? int.Parse(words[3]) : 0
				});
			}
			else if (words[0] == "floor")
			{
				floorTextures.Add(int.Parse(words[1]), words[2]);
			}
		}
	}
}
