using UnityEngine;

namespace Core.Utility
{
	// Easing and curve helpers; t is the fraction of the way from the first value to the last.
	public static class Misc
	{
		// 0 to 1 with zero slope at both ends; t is clamped to [0, 1].
		public static float SmoothStep(float t)
		{
			t = Mathf.Clamp01(t);
			return t * t * (3f - 2f * t);
		}

		public static float SmoothStep(float from, float to, float t)
		{
			return LinearStep(from, to, SmoothStep(t));
		}

		public static Vector2 SmoothStep(Vector2 from, Vector2 to, float t)
		{
			return LinearStep(from, to, SmoothStep(t));
		}

		public static Vector3 SmoothStep(Vector3 from, Vector3 to, float t)
		{
			return LinearStep(from, to, SmoothStep(t));
		}

		public static Color SmoothStep(Color from, Color to, float t)
		{
			float s = SmoothStep(t);
			return new Color(
				LinearStep(from.r, to.r, s),
				LinearStep(from.g, to.g, s),
				LinearStep(from.b, to.b, s),
				LinearStep(from.a, to.a, s));
		}

		// Straight interpolation; t is not clamped.
		public static float LinearStep(this float from, float to, float t)
		{
			return from + (to - from) * t;
		}

		public static Vector2 LinearStep(this Vector2 from, Vector2 to, float t)
		{
			return from + (to - from) * t;
		}

		public static Vector3 LinearStep(this Vector3 from, Vector3 to, float t)
		{
			return from + (to - from) * t;
		}

		// The point at t on the quadratic Bezier curve from start to end with the control point control.
		public static float QuadraticBezierCurve(float start, float control, float end, float t)
		{
			float u = 1f - t;
			return u * u * start + 2f * u * t * control + t * t * end;
		}

		public static Vector2 QuadraticBezierCurve(Vector2 start, Vector2 control, Vector2 end, float t)
		{
			float u = 1f - t;
			return u * u * start + 2f * u * t * control + t * t * end;
		}

		public static Vector3 QuadraticBezierCurve(Vector3 start, Vector3 control, Vector3 end, float t)
		{
			float u = 1f - t;
			return u * u * start + 2f * u * t * control + t * t * end;
		}

		// Cubic ease: slow start (In) or slow end (Out).
		public static Vector3 QubicEaseIn(Vector3 from, Vector3 to, float t)
		{
			return LinearStep(from, to, t * t * t);
		}

		public static Vector3 QubicEaseOut(Vector3 from, Vector3 to, float t)
		{
			float u = 1f - t;
			return LinearStep(from, to, 1f - u * u * u);
		}

		public static void SetActiveRecursively(GameObject gameObject, bool active)
		{
			gameObject.SetActiveRecursively(active);
		}

		// Marks a value as read, for fields only shown in the inspector.
		public static void UnusedVariable<T>(T value)
		{
		}
	}
}
