// Stand-in for GooglePlayGames.BasicApi (Google Play Games plugin): DataSource, and SavedGame's request status and conflict strategies.
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success = 1,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime
	}
}
