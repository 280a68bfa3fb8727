/*
 * Picks a leaderboard implementation for the running platform (iOS or Android) and rebuilds it if
 * the platform changes, leaving none elsewhere. On Steam, uploads skip it and send the profile's
 * fastest times straight to SteamStandIn.
 */
using UnityEngine;

public static class SteamLeaderboards
{
	/// <summary>
	/// Same order as the times array in UploadSteamTimes, so index i names the board for times[i].
	/// </summary>
	private static readonly string[] steamLeaderboards = new string[] { "AllItems", "FirePortal", "FireIce", "PortalIce" };

	private static ILeaderboardsImpl impl;
	private static RuntimePlatform implPlatform;

	private static ILeaderboardsImpl Impl
	{
		get
		{
			if (impl == null || implPlatform != Application.platform)
			{
				if (impl != null)
				{
					impl.Destroy();
				}
				implPlatform = Application.platform;
				if (implPlatform == RuntimePlatform.IPhonePlayer)
				{
					impl = new LeaderboardsImplIOS();
				}
				else if (implPlatform == RuntimePlatform.Android)
				{
					impl = new LeaderboardsImplAndroid();
				}
				else
				{
					impl = null;
				}
			}
			return impl;
		}
	}

	public static bool HasLeaderboards
	{
		get { return Impl != null; }
	}

	public static void UploadLeaderboardTimes(OnDoneUploadingLeaderboard onDone)
	{
		if (Platform.IsSteam)
		{
			UploadSteamTimes();
		}
		else if (Impl != null)
		{
			Impl.UploadLeaderboardTimes(onDone);
			// The implementation is handed onDone, so it is not called again below.
			return;
		}
		if (onDone != null)
		{
			onDone();
		}
	}

	public static void ShowLeaderboards()
	{
		if (Impl != null)
		{
			Impl.ShowLeaderboards();
		}
	}

	public static void ShowAchievements()
	{
		if (Impl != null)
		{
			Impl.ShowAchievements();
		}
	}

	private static void UploadSteamTimes()
	{
		GlobalProfile profile = GlobalProfile.Instance;
		float[] times = new float[] { profile.FastestAllItems, profile.FastestFirePortal, profile.FastestFireIce, profile.FastestPortalIce };
		for (int i = 0; i < times.Length; i++)
		{
			if (times[i] > 0f)
			{
				// Seconds become whole milliseconds, truncated, so 12.3456 s uploads as 12345.
				// Times of zero or below are skipped.
				SteamStandIn.UploadLeaderboardScore(steamLeaderboards[i], (int)(times[i] * 1000f));
			}
		}
	}
}
