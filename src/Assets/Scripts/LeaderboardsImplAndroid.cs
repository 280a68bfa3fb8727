/*
 * Google Play Games side of the leaderboard interface: uploads the four fastest times from
 * GlobalProfile and opens the leaderboard and achievement screens, each only when signed in.
 */
using UnityEngine;

public class LeaderboardsImplAndroid : ILeaderboardsImpl {

    private NerdGPG plugin;

    // For no upload if no changes necessary
    private float[] prevTimes;

    public LeaderboardsImplAndroid() {
        this.plugin = AndroidGPGPluginGet.Plugin;
    }

	/// <summary>
	/// Returns at once, without calling onDone, when not signed in.
	/// </summary>
	public void UploadLeaderboardTimes(OnDoneUploadingLeaderboard onDone) {
        if (!AndroidGPGPluginGet.IsSignedIn)
            return;
        
        string[] LEADERBOARD_CONSTS = new string[]{ "LEADERBOARD_ID_ALL_ITEMS", "LEADERBOARD_ID_FIRE_PORTAL",
            "LEADERBOARD_ID_FIRE_ICE", "LEADERBOARD_ID_PORTAL_ICE" };

        float[] leaderBoardFloats = new float[] {
            GlobalProfile.Instance.FastestAllItems,
            GlobalProfile.Instance.FastestFirePortal,
            GlobalProfile.Instance.FastestFireIce,
            GlobalProfile.Instance.FastestPortalIce
        };

        // Starts at zeros, so a time of 0 is not sent on the first call, while any other value is.
        if (prevTimes == null)
            prevTimes = new float[4];

        // Only changed times are sent, as whole thousandths: 12.5 becomes 12500, and the cast to
        // long drops any fraction.
        for (int i = 0; i < 4; i++) {
            if (leaderBoardFloats[i] != prevTimes[i]) {
                string id = LEADERBOARD_CONSTS[i];
                plugin.submitScore(id, (long)(leaderBoardFloats[i] * 1000.0f));
                prevTimes[i] = leaderBoardFloats[i];
            }
        }
        
        Debug.Log("Uploaded iOS leaderboards!");
        if (onDone != null)
            onDone();
    }

    /// <summary>
    /// True only when the plugin is both available and signed in; otherwise it logs which check
    /// failed.
    /// </summary>
    private static bool CheckPlugin() {
        if (!AndroidGPGPluginGet.IsAvailable) {
            Debug.Log("GPGPlugin not available.");
            return false;
        }
        if (!AndroidGPGPluginGet.IsSignedIn) {
            Debug.Log("GPGPlugin not signed in.");
            return false;
        }
        return true;
    }

    public void ShowLeaderboards() {
        if (!CheckPlugin()) return;

        plugin.showAllLeaderBoards();
    }

    public void ShowAchievements() {
        if (!CheckPlugin())
            return;

        plugin.showAchievements();
    }

    public void Destroy() {
    }
}
