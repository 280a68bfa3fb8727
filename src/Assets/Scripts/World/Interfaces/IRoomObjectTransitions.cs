/*
 * The begin, tick and end calls a room passes to its objects for entering, pre-exit and exit; f is
 * each phase's progress.
 */
namespace World.Interfaces
{
	public interface IRoomObjectTransitions
	{
		void EnterTransitionBegin();
		void EnterTransitionTick(float f);
		void EnterTransitionEnd();
		void PreExitBegin();
		void PreExitTick(float f);
		void PreExitEnd();
		void ExitTransitionBegin();
		void ExitTransitionTick(float f);
		void ExitTransitionEnd();
	}
}
