// Stand-in for UnityEngine.Resources (Unity engine): registered prefabs and the files of the host's resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Load returns a registered prefab, or that prefab's component of the asked type, before it
	/// reads any files. Assets built from files are placeholders, unlike Unity's decoded ones: a
	/// .wav file holds its length in seconds as text (1 s if that text does not parse), .obj and
	/// .mat files give empty assets, and a PNG gives only its size. UnloadUnusedAssets has finished
	/// before it returns, whereas Unity's runs asynchronously.
	/// </summary>
	public static class Resources
	{
		private const int AudioFrequency = 44100;

		private static readonly Dictionary<string, Type> _kinds = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".txt", typeof(TextAsset) }, { ".png", typeof(Texture2D) }, { ".wav", typeof(AudioClip) }, { ".mat", typeof(Material) }, { ".obj", typeof(Mesh) }
		};

		private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object prefab;
			if (EngineHost.prefabs.TryGetValue(path, out prefab) && prefab)
			{
				if (systemTypeInstance.IsInstanceOfType(prefab))
				{
					return prefab;
				}
				GameObject go = prefab as GameObject;
				if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance))
				{
					return go.GetComponent(systemTypeInstance);
				}
				return null;
			}
			string key = path + "|" + systemTypeInstance.FullName;
			Object loaded;
			if (_loaded.TryGetValue(key, out loaded) && loaded)
			{
				return loaded;
			}
			loaded = LoadFile(path, systemTypeInstance);
			if (loaded != null)
			{
				_loaded[key] = loaded;
			}
			return loaded;
		}

		private static Object LoadFile(string path, Type type)
		{
			string folder = EngineHost.ResourcesFolder;
			if (string.IsNullOrEmpty(folder))
			{
				return null;
			}
			string full = Path.Combine(folder, path.Replace('/', Path.DirectorySeparatorChar));
			string directory = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(directory) || name.Length == 0)
			{
				return null;
			}
			string[] files = Directory.GetFiles(directory, name + "*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				Type kind;
				if (Path.GetFileNameWithoutExtension(file) == name && _kinds.TryGetValue(Path.GetExtension(file), out kind) && type.IsAssignableFrom(kind))
				{
					return Create(kind, name, file);
				}
			}
			return null;
		}

		private static Object Create(Type kind, string name, string file)
		{
			if (kind == typeof(TextAsset))
			{
				return new TextAsset(name, File.ReadAllText(file));
			}
			if (kind == typeof(AudioClip))
			{
				float seconds;
				if (!float.TryParse(File.ReadAllText(file).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				{
					seconds = 1f;
				}
				return new AudioClip(name, (int)Math.Round(seconds * AudioFrequency), AudioFrequency);
			}
			Object asset;
			if (kind == typeof(Texture2D))
			{
				Texture2D texture = new Texture2D(0, 0);
				texture.LoadImage(File.ReadAllBytes(file));
				asset = texture;
			}
			else if (kind == typeof(Material))
			{
				asset = new Material();
			}
			else
			{
				asset = new Mesh();
			}
			asset.name = name;
			return asset;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(_loaded))
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					_loaded.Remove(pair.Key);
				}
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(_loaded))
			{
				if (!pair.Value)
				{
					_loaded.Remove(pair.Key);
				}
			}
			AsyncOperation operation = new AsyncOperation();
			operation.Finish();
			return operation;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.FindAll(type);
		}

		internal static void Reset()
		{
			_loaded.Clear();
		}
	}
}
