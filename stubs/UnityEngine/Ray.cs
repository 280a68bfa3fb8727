// Stand-in for UnityEngine.Ray (Unity engine): an origin and a normalized direction.
namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 _origin;
		private Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			_origin = origin;
			_direction = direction.normalized;
		}

		public Vector3 origin
		{
			get { return _origin; }
		}

		public Vector3 direction
		{
			get { return _direction; }
		}
	}
}
