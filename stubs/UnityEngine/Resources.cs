// Stand-in for UnityEngine.Resources (Unity engine): registered prefabs and the files of the host's resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private const int AudioFrequency = 44100;

		private static readonly Dictionary<string, Type> _kinds = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".txt", typeof(TextAsset) }, { ".xml", typeof(TextAsset) }, { ".json", typeof(TextAsset) },
			{ ".bytes", typeof(TextAsset) }, { ".csv", typeof(TextAsset) }, { ".html", typeof(TextAsset) },
			{ ".htm", typeof(TextAsset) }, { ".yaml", typeof(TextAsset) }, { ".fnt", typeof(TextAsset) },
			{ ".png", typeof(Texture2D) }, { ".jpg", typeof(Texture2D) }, { ".jpeg", typeof(Texture2D) },
			{ ".tga", typeof(Texture2D) }, { ".psd", typeof(Texture2D) }, { ".bmp", typeof(Texture2D) },
			{ ".gif", typeof(Texture2D) }, { ".tif", typeof(Texture2D) }, { ".tiff", typeof(Texture2D) },
			{ ".wav", typeof(AudioClip) }, { ".ogg", typeof(AudioClip) }, { ".mp3", typeof(AudioClip) },
			{ ".aif", typeof(AudioClip) }, { ".aiff", typeof(AudioClip) },
			{ ".mat", typeof(Material) },
			{ ".obj", typeof(Mesh) }, { ".fbx", typeof(Mesh) }, { ".mesh", typeof(Mesh) }, { ".asset", typeof(Mesh) }
		};

		private static readonly Type[] _placeholderKinds = { typeof(Material), typeof(Texture2D), typeof(Mesh), typeof(AudioClip) };

		private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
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
				if (Path.GetFileNameWithoutExtension(file) != name || file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				Type kind = KindOf(Path.GetExtension(file), type);
				if (kind != null)
				{
					return Create(kind, name, file);
				}
			}
			return null;
		}

		// What a file is loaded as: its extension tells, and a file of another extension is a placeholder of the asked type.
		private static Type KindOf(string extension, Type asked)
		{
			Type kind;
			if (_kinds.TryGetValue(extension, out kind))
			{
				return asked.IsAssignableFrom(kind) ? kind : null;
			}
			if (asked == typeof(Texture))
			{
				return typeof(Texture2D);
			}
			return Array.IndexOf(_placeholderKinds, asked) >= 0 || asked == typeof(TextAsset) ? asked : null;
		}

		private static Object Create(Type kind, string name, string file)
		{
			byte[] bytes = File.ReadAllBytes(file);
			Object asset;
			if (kind == typeof(TextAsset))
			{
				return new TextAsset(name, File.ReadAllText(file), bytes);
			}
			if (kind == typeof(AudioClip))
			{
				float seconds;
				string text = File.ReadAllText(file).Trim();
				if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				{
					seconds = 1f;
				}
				return AudioClip.Create(name, (int)Math.Round(seconds * AudioFrequency), 1, AudioFrequency, false);
			}
			if (kind == typeof(Texture2D))
			{
				Texture2D texture = new Texture2D(0, 0);
				texture.LoadImage(bytes);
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
