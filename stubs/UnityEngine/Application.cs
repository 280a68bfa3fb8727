// Stand-in for UnityEngine.Application (Unity engine): level loading, platform, paths, quitting and the log callback.
namespace UnityEngine
{
	/// <summary>
	/// isEditor is always false in this stub, unlike Unity, where it is true when the game runs
	/// inside the editor.
	/// </summary>
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static LogCallback _logCallback;

		public static string loadedLevelName { get; internal set; } = "";

		public static int targetFrameRate { get; set; }

		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return EngineHost.Platform; }
		}

		public static string persistentDataPath
		{
			get { return EngineHost.PersistentDataPath; }
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				string language = System.Globalization.CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0];
				SystemLanguage value;
				return System.Enum.TryParse(language, out value) ? value : SystemLanguage.Unknown;
			}
		}

		public static void LoadLevel(string name)
		{
			EngineHost.RequestLoad(name, false, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			EngineHost.RequestLoad(name, true, false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return EngineHost.RequestLoad(levelName, false, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return EngineHost.RequestLoad(levelName, true, true);
		}

		public static void Quit()
		{
			EngineHost.RequestQuit();
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			_logCallback = handler;
		}

		internal static bool HasLogCallback
		{
			get { return _logCallback != null; }
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = _logCallback;
			if (callback != null)
			{
				callback(condition, stackTrace, type);
			}
		}

		internal static void Reset()
		{
			_logCallback = null;
			loadedLevelName = "";
		}
	}
}
