using UnityEngine;

public static class GameCenterLoggerInner
{
    public delegate void OnLoginDone();

    static bool triedAndFailed = false;

    public static bool IsSignedIn {
        get { return Social.localUser.authenticated; }
    }

    // CheckLogin happens on Start of three different MainMenu game objects (all with
    // different purposes, but the login calls happen at a similar point in the progression of the game).
    // iOS's GameCenter doesn't like waiting for a callback if an authenticate request is active,
    // so instead we only start the authentication on the first call, and pass the result on to
    // every waiting caller once that first request is finished.
    static bool isLoggingIn = false;
    static OnLoginDone accumOnDone, accumOnFail;

    public static void CheckLogin(OnLoginDone onDone, OnLoginDone onFail) {
        if(isLoggingIn) {
            if(onDone != null) accumOnDone += onDone;
            if(onFail != null) accumOnFail += onFail;
            return;
        }

        // Nothing here resets triedAndFailed, so after one failed login every later call fails at
        // once without retrying.
        if(triedAndFailed) {
            if(onFail != null) onFail();
            return;
        }
        if(!Social.localUser.authenticated) {
            // Plain assignment starts a fresh set of waiting callers for this request.
            accumOnDone = onDone;
            accumOnFail = onFail;
            isLoggingIn = true;
            Social.localUser.Authenticate(AuthenticateDone);
        } else {
            if(onDone != null) onDone();
        }
    }

    static void AuthenticateDone(bool success) {
        // Cleared before any callback runs, so a CheckLogin made from inside a callback is not
        // queued onto a request that has already finished.
        isLoggingIn = false;
        if(success) {
            accumOnFail = null;
            // Copied and cleared before invoking, so a re-entrant CheckLogin cannot run the same
            // callers twice.
            OnLoginDone callback = accumOnDone;
            accumOnDone = null;
            if(callback != null) callback();
        } else {
            triedAndFailed = true;
            accumOnDone = null;
            OnLoginDone callback = accumOnFail;
            if(callback != null) callback();
        }
    }
}

public class LeaderboardsImplIOS : ILeaderboardsImpl {

    // For no upload if no changes necessary
    private float[] prevTimes;

    private void DoUploadLeaderboardTimes(OnDoneUploadingLeaderboard onDone) {
        string[] LEADERBOARD_CONSTS = new string[]{ "AllItems", "FirePortal", "FireIce", "PortalIce" };

        float[] leaderBoardFloats = new float[] {
            GlobalProfile.Instance.FastestAllItems,
            GlobalProfile.Instance.FastestFirePortal,
            GlobalProfile.Instance.FastestFireIce,
            GlobalProfile.Instance.FastestPortalIce
        };

        if(prevTimes == null)
            prevTimes = new float[4];

        for (int i = 0; i < 4; i++) {
            if (leaderBoardFloats[i] != prevTimes[i]) {
                string id = LEADERBOARD_CONSTS[i];
                // Submitted in hundredths of a second, e.g. 83.25 s gives 8325, unlike the
                // millisecond scale on Android.
                Social.ReportScore((long)(leaderBoardFloats[i] * 100.0f), id, delegate(bool success) {
                    if (!success) {
                        Debug.Log("Error uploading score " + id);
                    }
                });
                // Marked as sent before the asynchronous report completes, so a failed report is
                // not retried until the time changes.
                prevTimes[i] = leaderBoardFloats[i];
            }
        }

        Debug.Log("Uploaded iOS leaderboards!");

        if (onDone != null)
            onDone();
    }

	public void UploadLeaderboardTimes(OnDoneUploadingLeaderboard onDone) {
        GameCenterLoggerInner.CheckLogin(delegate() {
            DoUploadLeaderboardTimes(onDone);
        }, delegate() {
            if(onDone != null)
                onDone();
        });
	}

    public void ShowLeaderboards() {
        GameCenterLoggerInner.CheckLogin(delegate() {
            Social.ShowLeaderboardUI();
        }, null);
    }

    public void ShowAchievements() {
        GameCenterLoggerInner.CheckLogin(delegate() {
            Social.ShowAchievementsUI();
        }, null);
    }

    public void Destroy() {
    }
}
