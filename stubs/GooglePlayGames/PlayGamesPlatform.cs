// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): a local sign-in with no network, which succeeds when the
// run says the player signs in (Social.PlayerSignsIn); scores, achievements and UI requests are kept in Reported, saved games in
// memory (a commit closes the opened saved game, as the plugin's does), and each call answers through its callback.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform _instance;

		private readonly LocalUser _localUser;
		private readonly SavedGameClient _savedGame;
		private bool _authenticated;

		// Every score, achievement and UI request the game sent, in order ("score <board> <value>", "achievement <id>", ...).
		public readonly List<string> Reported = new List<string>();

		private PlayGamesPlatform()
		{
			_localUser = new LocalUser(this);
			_savedGame = new SavedGameClient(this);
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (_instance == null)
				{
					InitializeInstance(new PlayGamesClientConfiguration());
				}
				return _instance;
			}
		}

		/// <summary>
		/// The configuration is ignored here, unlike the plugin, which builds its client from it;
		/// each call also replaces the instance, so Reported and the in-memory saved games start
		/// over.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return _localUser; }
		}

		public ISavedGameClient SavedGame
		{
			get { return _savedGame; }
		}

		public bool IsAuthenticated()
		{
			return _authenticated;
		}

		/// <summary>
		/// The silent flag is ignored and no sign-in screen is ever shown, whereas the plugin may
		/// show one when silent is false.
		/// </summary>
		public void Authenticate(Action<bool, string> callback, bool silent)
		{
			_authenticated = UnityEngine.Social.PlayerSignsIn;
			Log(_authenticated ? "signed in" : "not signed in");
			if (callback != null)
			{
				callback(_authenticated, _authenticated ? "" : "not signed in");
			}
		}

		public void SignOut()
		{
			_authenticated = false;
			Log("signed out");
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Report("score " + board + " " + score, callback);
		}

		public void UnlockAchievement(string achievementId, Action<bool> callback)
		{
			Report("achievement " + achievementId, callback);
		}

		/// <summary>
		/// No leaderboard or achievement screen opens in this stub, unlike the plugin; these calls
		/// are only logged, and recorded in Reported when signed in.
		/// </summary>
		public void ShowLeaderboardUI()
		{
			Report("ui leaderboards", null);
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			Report("ui leaderboard " + leaderboardId, null);
		}

		public void ShowAchievementsUI()
		{
			Report("ui achievements", null);
		}

		private void Report(string line, Action<bool> callback)
		{
			if (_authenticated)
			{
				Reported.Add(line);
			}
			Log(line + (_authenticated ? "" : ": not signed in"));
			if (callback != null)
			{
				callback(_authenticated);
			}
		}

		private static void Log(string line)
		{
			if (DebugLogEnabled)
			{
				UnityEngine.Debug.Log("PlayGamesPlatform: " + line);
			}
		}

		private class LocalUser : ILocalUser
		{
			private readonly PlayGamesPlatform _platform;

			public LocalUser(PlayGamesPlatform platform)
			{
				_platform = platform;
			}

			public bool authenticated
			{
				get { return _platform.IsAuthenticated(); }
			}

			public void Authenticate(Action<bool> callback)
			{
				_platform.Authenticate((success, message) =>
				{
					if (callback != null)
					{
						callback(success);
					}
				}, false);
			}

			public void Authenticate(Action<bool, string> callback)
			{
				_platform.Authenticate(callback, false);
			}
		}

		private class Metadata : ISavedGameMetadata
		{
			public Metadata(string filename, string description, bool isOpen)
			{
				Filename = filename;
				Description = description;
				IsOpen = isOpen;
			}

			public bool IsOpen { get; set; }

			public string Filename { get; private set; }

			public string Description { get; private set; }
		}

		private class SavedGameClient : ISavedGameClient
		{
			private readonly PlayGamesPlatform _platform;
			private readonly Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();
			private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

			public SavedGameClient(PlayGamesPlatform platform)
			{
				_platform = platform;
			}

			public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				if (!_platform.IsAuthenticated())
				{
					callback(SavedGameRequestStatus.AuthenticationError, null);
					return;
				}
				if (string.IsNullOrEmpty(filename))
				{
					callback(SavedGameRequestStatus.BadInputError, null);
					return;
				}
				string description;
				_descriptions.TryGetValue(filename, out description);
				callback(SavedGameRequestStatus.Success, new Metadata(filename, description ?? "", true));
			}

			public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
			{
				SavedGameRequestStatus status = Check(metadata);
				if (status != SavedGameRequestStatus.Success)
				{
					completedCallback(status, null);
					return;
				}
				byte[] bytes;
				if (!_data.TryGetValue(metadata.Filename, out bytes))
				{
					bytes = new byte[0];
				}
				completedCallback(SavedGameRequestStatus.Success, (byte[])bytes.Clone());
			}

			public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				SavedGameRequestStatus status = Check(metadata);
				if (status != SavedGameRequestStatus.Success || updatedBinaryData == null)
				{
					callback(status == SavedGameRequestStatus.Success ? SavedGameRequestStatus.BadInputError : status, null);
					return;
				}
				_data[metadata.Filename] = (byte[])updatedBinaryData.Clone();
				// A commit closes the saved game: the next commit needs it opened again.
				((Metadata)metadata).IsOpen = false;
				if (updateForMetadata.UpdatedDescription != null)
				{
					_descriptions[metadata.Filename] = updateForMetadata.UpdatedDescription;
				}
				Log("saved " + updatedBinaryData.Length + " bytes to " + metadata.Filename);
				callback(SavedGameRequestStatus.Success, new Metadata(metadata.Filename, _descriptions.ContainsKey(metadata.Filename) ? _descriptions[metadata.Filename] : "", false));
			}

			private SavedGameRequestStatus Check(ISavedGameMetadata metadata)
			{
				if (!_platform.IsAuthenticated())
				{
					return SavedGameRequestStatus.AuthenticationError;
				}
				if (metadata == null || !metadata.IsOpen)
				{
					return SavedGameRequestStatus.BadInputError;
				}
				return SavedGameRequestStatus.Success;
			}
		}
	}
}
