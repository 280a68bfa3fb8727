/// <summary>
/// Sends the global profile's JennysKilled count as a stat, only on Steam.
/// </summary>
public static class SteamStats
{
	public static void UploadStats()
	{
		if (!Platform.IsSteam || GlobalProfile.Instance == null)
		{
			return;
		}
		SteamStandIn.SetStat("JennysKilled", GlobalProfile.Instance.JennysKilled);
	}
}
