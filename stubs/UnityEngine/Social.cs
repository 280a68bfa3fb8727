// Stand-in for UnityEngine.Social (Unity engine, Game Center on iOS): a local player who is not signed in (or, when the run
// says so, signs in) one frame after the game asks, as Game Center answers later; no network. What the game reports is kept in Reported.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		private static readonly LocalUser _localUser = new LocalUser();

		// Every score and every UI request the game sent, in order ("score <board> <value>", "ui leaderboards", ...).
		public static readonly List<string> Reported = new List<string>();

		// Whether the player signs in when the game asks (a setting of the run).
		public static bool PlayerSignsIn { get; set; }

		public static ILocalUser localUser
		{
			get { return _localUser; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Report("score " + board + " " + score);
			if (callback != null)
			{
				// The callback runs at once with the current sign-in state; on Game Center, Unity
				// reports the score and answers later.
				callback(_localUser.authenticated);
			}
		}

		public static void ShowLeaderboardUI()
		{
			Report("ui leaderboards");
		}

		public static void ShowAchievementsUI()
		{
			Report("ui achievements");
		}

		private static void Report(string line)
		{
			Reported.Add(line);
			Debug.Log("Social: " + line + (_localUser.authenticated ? "" : " (not signed in)"));
		}

		// At the start of a frame: answers the sign-in asked for before it.
		internal static void Answer()
		{
			_localUser.Answer();
		}

		internal static void Reset()
		{
			Reported.Clear();
			PlayerSignsIn = false;
			_localUser.Reset();
		}

		private class LocalUser : ILocalUser
		{
			private bool _authenticated;
			private Action<bool> _pending;

			public bool authenticated
			{
				get { return _authenticated; }
			}

			public void Authenticate(Action<bool> callback)
			{
				_pending += callback;
			}

			public void Authenticate(Action<bool, string> callback)
			{
				Authenticate(success => callback(success, success ? "" : "not signed in"));
			}

			public void Answer()
			{
				Action<bool> pending = _pending;
				_pending = null;
				if (pending != null)
				{
					_authenticated = PlayerSignsIn;
					Debug.Log("Social: " + (_authenticated ? "signed in" : "not signed in"));
					pending(_authenticated);
				}
			}

			public void Reset()
			{
				_authenticated = false;
				_pending = null;
			}
		}
	}
}
