// Stand-in for UnityEngine.Bounds (Unity engine): an axis-aligned box value (center and extents).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		private Vector3 _center;
		private Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			_center = center;
			_extents = size * 0.5f;
		}

		/// <summary>
		/// center, size, min and max are read-only in this stub, unlike Unity's Bounds, which also
		/// lets each of them be set.
		/// </summary>
		public Vector3 center
		{
			get { return _center; }
		}

		public Vector3 size
		{
			get { return _extents * 2f; }
		}

		public Vector3 min
		{
			get { return _center - _extents; }
		}

		public Vector3 max
		{
			get { return _center + _extents; }
		}

		public void Encapsulate(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			lo = new Vector3(Mathf.Min(lo.x, point.x), Mathf.Min(lo.y, point.y), Mathf.Min(lo.z, point.z));
			hi = new Vector3(Mathf.Max(hi.x, point.x), Mathf.Max(hi.y, point.y), Mathf.Max(hi.z, point.z));
			_center = (lo + hi) * 0.5f;
			_extents = (hi - lo) * 0.5f;
		}

		// Slab test: the distance along the ray to where it enters the box (0 when it starts inside).
		public bool IntersectRay(Ray ray, out float distance)
		{
			float near = float.NegativeInfinity;
			float far = float.PositiveInfinity;
			float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { min.x, min.y, min.z };
			float[] hi = { max.x, max.y, max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(direction[i]) < 1e-8f)
				{
					if (origin[i] < lo[i] || origin[i] > hi[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - origin[i]) / direction[i];
				float t2 = (hi[i] - origin[i]) / direction[i];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			if (far < near || far < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = Mathf.Max(near, 0f);
			return true;
		}
	}
}
