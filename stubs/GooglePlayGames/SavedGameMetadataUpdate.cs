// Stand-in for GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate (Google Play Games plugin): changes to a saved game's metadata, made by its Builder.
namespace GooglePlayGames.BasicApi.SavedGame
{
	public struct SavedGameMetadataUpdate
	{
		private readonly string _updatedDescription;

		private SavedGameMetadataUpdate(string updatedDescription)
		{
			_updatedDescription = updatedDescription;
		}

		public string UpdatedDescription
		{
			get { return _updatedDescription; }
		}

		public struct Builder
		{
			private string _newDescription;

			public Builder WithUpdatedDescription(string description)
			{
				_newDescription = description;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate(_newDescription);
			}
		}
	}
}
