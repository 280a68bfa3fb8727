// Stand-in for UnityEngine.Input (Unity engine): keys, mouse buttons, named buttons and axes, as the host holds them frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static HashSet<string> _next = new HashSet<string>();
		private static HashSet<string> _held = new HashSet<string>();
		private static HashSet<string> _previous = new HashSet<string>();

		public static Vector3 mousePosition { get; internal set; }

		internal static void SetHeld(IEnumerable<string> names)
		{
			_next = new HashSet<string>(names);
		}

		internal static void BeginFrame()
		{
			_previous = _held;
			_held = new HashSet<string>(_next);
		}

		internal static void Reset()
		{
			_next = new HashSet<string>();
			_held = new HashSet<string>();
			_previous = new HashSet<string>();
			mousePosition = Vector3.zero;
		}

		private static bool Held(string name)
		{
			return _held.Contains(name);
		}

		private static bool Down(string name)
		{
			return _held.Contains(name) && !_previous.Contains(name);
		}

		private static bool Up(string name)
		{
			return !_held.Contains(name) && _previous.Contains(name);
		}

		public static bool GetKey(KeyCode key)
		{
			return Held(key.ToString());
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Down(key.ToString());
		}

		/// <summary>
		/// An unknown button name reads as not held here, while Unity throws for a button not set
		/// up in the Input Manager.
		/// </summary>
		public static bool GetButton(string buttonName)
		{
			return Held(buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return Down(buttonName);
		}

		public static bool GetMouseButton(int button)
		{
			return Held("Mouse" + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Down("Mouse" + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Up("Mouse" + button);
		}

		/// <summary>
		/// Gives the raw value with no smoothing, unlike Unity's GetAxis, which eases key input
		/// over several frames.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			return GetAxisRaw(axisName);
		}

		public static float GetAxisRaw(string axisName)
		{
			if (Held(axisName))
			{
				return 1f;
			}
			if (axisName == "Horizontal")
			{
				return Direction(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
			}
			if (axisName == "Vertical")
			{
				return Direction(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
			}
			return 0f;
		}

		private static float Direction(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt)
		{
			float value = 0f;
			if (GetKey(plus) || GetKey(plusAlt))
			{
				value += 1f;
			}
			if (GetKey(minus) || GetKey(minusAlt))
			{
				value -= 1f;
			}
			return value;
		}
	}
}
