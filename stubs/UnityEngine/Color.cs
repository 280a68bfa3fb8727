// Stand-in for UnityEngine.Color (Unity engine): an RGBA colour of floats.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white
		{
			get { return new Color(1f, 1f, 1f, 1f); }
		}

		public static Color black
		{
			get { return new Color(0f, 0f, 0f, 1f); }
		}

		public static Color clear
		{
			get { return new Color(0f, 0f, 0f, 0f); }
		}

		public static Color operator +(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		public static Color operator *(Color a, float f)
		{
			return new Color(a.r * f, a.g * f, a.b * f, a.a * f);
		}
	}
}
