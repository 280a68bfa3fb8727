/*
 * Immutable float box that stores a corner and a size and computes its edges and center from them,
 * with exact field-by-field equality.
 */
using UnityEngine;

namespace Core
{
	// An axis-aligned box in game space (y down): Top is its smallest y. Contains includes the top and left edges
	// and excludes the bottom and right ones.
	public struct Rectangle
	{
		private readonly float x;
		private readonly float y;
		private readonly float width;
		private readonly float height;

		public Rectangle(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public static Rectangle Empty
		{
			get { return new Rectangle(0, 0, 0, 0); }
		}

		public float Left { get { return x; } }
		public float Right { get { return x + width; } }
		public float Top { get { return y; } }
		public float Bottom { get { return y + height; } }
		public float Width { get { return width; } }
		public float Height { get { return height; } }
		/// <summary>
		/// The center of (1, 2, 4, 6) is (3, 5).
		/// </summary>
		public Vector2 Center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

		public bool Contains(Vector2 point)
		{
			// Half-open test: (0, 0, 2, 1) contains (0, 0) but not (2, 0) or (0, 1). Two boxes
			// sharing an edge therefore never both contain a point on it, and a zero or negative
			// size contains nothing.
			return point.x >= Left && point.x < Right && point.y >= Top && point.y < Bottom;
		}

		public static bool operator ==(Rectangle a, Rectangle b)
		{
			// Compares floats exactly, so boxes that differ only by rounding are unequal, and a
			// NaN field makes a box unequal to itself.
			return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		}

		public static bool operator !=(Rectangle a, Rectangle b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Rectangle && this == (Rectangle)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode() * 7 ^ width.GetHashCode() * 13 ^ height.GetHashCode() * 31;
		}
	}
}
