namespace Core
{
	// Something the UpdateManager runs: Initialize once after it was added (in StartOrder order), then Tick and
	// LateTick every frame (in UpdateOrder order), and Cleanup when it is removed.
	public interface IUpdatable
	{
		int UpdateOrder { get; }
		int StartOrder { get; }

		void Initialize();
		void Tick();
		void LateTick();
		void Cleanup();
	}
}
