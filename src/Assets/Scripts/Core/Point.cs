/*
 * Integer grid coordinate with value equality, hashing and addition. Both equality forms compare
 * the two coordinates, so equal Points behave as the same key in dictionaries and sets, and
 * ToString and Parse both use the invariant culture.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Core
{
	// A tile or room index: X to the right, Y down. ToString gives "X,Y", which Parse reads back.
	[Serializable]
	public struct Point : IEquatable<Point>
	{
		public int X;
		public int Y;

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public static Point Zero
		{
			get { return new Point(0, 0); }
		}

		// The world position of the tile's top-left corner (as Core.Utility.Position.ToWorldPosition).
		public Vector2 ToWorldPosition()
		{
			return Utility.Position.ToWorldPosition(this);
		}

		public static Point operator +(Point a, Point b)
		{
			return new Point(a.X + b.X, a.Y + b.Y);
		}

		public static bool operator ==(Point a, Point b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Point a, Point b)
		{
			return !(a == b);
		}

		public bool Equals(Point other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Point && this == (Point)obj;
		}

		public override int GetHashCode()
		{
			// Multiplying X by 397 before the XOR keeps swapped pairs apart: (1, 2) hashes to 399
			// and (2, 1) to 795. Overflow wraps in the default unchecked context.
			return X * 397 ^ Y;
		}

		public override string ToString()
		{
			return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
		}

		public static Point Parse(string text)
		{
			// Exactly one comma is required, so "1,2,3" or "12" throws FormatException. Each part
			// is trimmed, so " 3 , -4 " gives (3, -4), and int.Parse throws for non-numbers or
			// out-of-range values.
			string[] parts = text.Split(',');
			if (parts.Length != 2)
				throw new FormatException("Not a point: '" + text + "'");

			return new Point(
				int.Parse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture),
				int.Parse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
		}
	}
}
