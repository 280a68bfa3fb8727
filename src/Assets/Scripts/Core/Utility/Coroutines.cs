using System;
using System.Collections;
using UnityEngine;

namespace Core.Utility
{
	// Waits for the game's coroutines, counted in game frame time (Constants.Elapsed).
	public static class Coroutines
	{
		public static IEnumerator WaitForTime(float seconds)
		{
			double counter = 0;
			while (counter < seconds)
			{
				yield return null;
				counter += Constants.Elapsed;
			}
		}

		// Counts only the frames in which the given update layer is not paused.
		public static IEnumerator WaitForTime(float seconds, UpdateLayer layer)
		{
			double counter = 0;
			while (counter < seconds)
			{
				yield return null;
				if (!UpdateManager.GetPause(layer))
					counter += Constants.Elapsed;
			}
		}

		// Calls action each frame with the fraction of the time gone (up to 1 on the last frame).
		public static IEnumerator DoActionForTime(float seconds, Action<float> action)
		{
			double counter = 0;
			while (counter < seconds)
			{
				counter += Constants.Elapsed;
				action(counter >= seconds ? 1f : (float)(counter / seconds));
				yield return null;
			}
		}
	}
}
