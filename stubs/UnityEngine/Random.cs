// Stand-in for UnityEngine.Random (Unity engine): the engine's xorshift128 random numbers, from a fixed seed so that a run can be repeated.
namespace UnityEngine
{
	/// <summary>
	/// Every run starts from the same fixed state, which Reset restores, and no seed can be set,
	/// whereas Unity seeds its generator afresh at each launch.
	/// </summary>
	public static class Random
	{
		private const int DefaultSeed = 0;

		private static uint _x;
		private static uint _y;
		private static uint _z;
		private static uint _w;

		static Random()
		{
			Reset();
		}

		internal static void Reset()
		{
			_x = DefaultSeed;
			_y = _x * 1812433253u + 1u;
			_z = _y * 1812433253u + 1u;
			_w = _z * 1812433253u + 1u;
		}

		private static uint Next()
		{
			uint t = _x ^ (_x << 11);
			_x = _y;
			_y = _z;
			_z = _w;
			_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
			return _w;
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (min < max)
			{
				return min + (int)(Next() % (uint)(max - min));
			}
			return min - (int)(Next() % (uint)(min - max));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float radius = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 direction = UnitSphereDirection();
				float radius = Mathf.Pow(value, 1f / 3f);
				return direction * radius;
			}
		}

		private static Vector3 UnitSphereDirection()
		{
			float z = Range(-1f, 1f);
			float angle = Range(0f, 2f * Mathf.PI);
			float r = Mathf.Sqrt(1f - z * z);
			return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
		}
	}
}
