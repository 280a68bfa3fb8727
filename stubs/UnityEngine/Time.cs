// Stand-in for UnityEngine.Time (Unity engine): game time in fixed frames of 1/60 s, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const double FrameStep = 1.0 / 60.0;

		// Sums of frame steps and float delays are compared with this slack, so 6 frames make 0.1f s.
		internal const double Epsilon = 1e-6;

		internal static double now;
		internal static bool inFixedStep;

		private static double _fixedNow;
		private static double _realtime;
		private static float _deltaTime = (float)FrameStep;
		private static float _timeScale = 1f;

		public static float time
		{
			get { return (float)(inFixedStep ? _fixedNow : now); }
		}

		public static float deltaTime
		{
			get { return inFixedStep ? (float)FrameStep : _deltaTime; }
		}

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)_realtime; }
		}

		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			frameCount++;
			_realtime += FrameStep;
			_deltaTime = (float)(FrameStep * _timeScale);
			now += FrameStep * _timeScale;
		}

		// True while one more fixed step fits into the game time that has passed.
		internal static bool NextFixedStep()
		{
			if (_fixedNow + FrameStep > now + Epsilon)
			{
				return false;
			}
			_fixedNow += FrameStep;
			return true;
		}

		internal static void Reset()
		{
			now = 0;
			inFixedStep = false;
			_fixedNow = 0;
			_realtime = 0;
			_deltaTime = (float)FrameStep;
			_timeScale = 1f;
			frameCount = 0;
		}
	}
}
