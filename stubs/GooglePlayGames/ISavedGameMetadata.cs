// Stand-in for GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata (Google Play Games plugin): what is known of one saved game.
namespace GooglePlayGames.BasicApi.SavedGame
{
	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }

		string Filename { get; }

		string Description { get; }
	}
}
