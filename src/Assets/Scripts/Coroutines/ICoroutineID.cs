namespace Coroutines
{
	// A coroutine of a Coroutines.Manager. Stop it with the extension id.Stop(), which does nothing on null.
	public interface ICoroutineID
	{
		// True from its start until it ends or is stopped (also while paused).
		bool Active { get; }

		void Pause();
		void Resume();

		// Runs it up to its next yield at once; false when it has ended.
		bool Step();
	}
}
