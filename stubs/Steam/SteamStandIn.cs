// Stand-in for the Steam client API (Steamworks): keeps the achievements and leaderboard scores the game sends, so a test can read them; stats go nowhere; no network.
using System.Collections.Generic;

public static class SteamStandIn
{
	private static readonly HashSet<string> achievements = new HashSet<string>();
	private static readonly Dictionary<string, int> leaderboardScores = new Dictionary<string, int>();

	public static IReadOnlyCollection<string> Achievements { get { return achievements; } }
	public static IReadOnlyDictionary<string, int> LeaderboardScores { get { return leaderboardScores; } }

	public static void SetAchievement(string name)
	{
		achievements.Add(name);
	}

	public static void SetStat(string name, int value)
	{
	}

	public static void UploadLeaderboardScore(string leaderboard, int score)
	{
		leaderboardScores[leaderboard] = score;
	}

	public static void Clear()
	{
		achievements.Clear();
		leaderboardScores.Clear();
	}
}
