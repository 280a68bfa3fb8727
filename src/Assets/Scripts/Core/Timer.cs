using UnityEngine;

namespace Core
{
	// Counts real time (Time.realtimeSinceStartup), so it keeps going while Time.timeScale is 0, as in a
	// cutscene. Destroy stops it where it is.
	public class Timer
	{
		private float duration;
		private float startTime;
		private float stopTime;
		private bool stopped;

		public Timer(float duration)
		{
			Restart(duration);
		}

		public float CurrentTime
		{
			get { return (stopped ? stopTime : Time.realtimeSinceStartup) - startTime; }
		}

		public bool Done
		{
			get { return CurrentTime >= duration; }
		}

		public float Percent
		{
			get { return duration > 0 ? Mathf.Clamp01(CurrentTime / duration) : 1f; }
		}

		public void Restart(float duration)
		{
			this.duration = duration;
			startTime = Time.realtimeSinceStartup;
			stopped = false;
		}

		public void Destroy()
		{
			if (!stopped)
			{
				stopTime = Time.realtimeSinceStartup;
				stopped = true;
			}
		}
	}
}
