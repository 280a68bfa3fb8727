/// <summary>
/// A leaderboard backend: uploads times, shows leaderboards and achievements, and can be destroyed.
/// </summary>
public interface ILeaderboardsImpl
{
	void UploadLeaderboardTimes(OnDoneUploadingLeaderboard onDone);
	void ShowLeaderboards();
	void ShowAchievements();
	void Destroy();
}
