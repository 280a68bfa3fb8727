namespace Coroutines
{
	public static class Extensions
	{
		// Ends the coroutine (its onDone is called); nothing happens for null or a coroutine that has ended.
		public static void Stop(this ICoroutineID id)
		{
			Manager.Routine routine = id as Manager.Routine;
			if (routine != null)
				routine.Owner.Stop(routine);
		}
	}
}
