// Stand-in for UnityEngine.Social (Unity engine, Game Center on iOS): a local player who is not signed in; what the game reports is kept in Reported.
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

		public static ILocalUser localUser
		{
			get { return _localUser; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Report("score " + board + " " + score);
			if (callback != null)
			{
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

		private class LocalUser : ILocalUser
		{
			public bool authenticated
			{
				get { return false; }
			}

			public void Authenticate(Action<bool> callback)
			{
				if (callback != null)
				{
					callback(false);
				}
			}

			public void Authenticate(Action<bool, string> callback)
			{
				if (callback != null)
				{
					callback(false, "not signed in");
				}
			}
		}
	}
}
