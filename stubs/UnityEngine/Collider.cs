// Stand-in for UnityEngine.Collider (Unity engine): a box in the GameObject's space that rays can hit; no physics simulation.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// The collider's box in its GameObject's space.
		internal virtual Bounds LocalBox
		{
			get { return new Bounds(Vector3.zero, Vector3.zero); }
		}

		// The world-space box around the collider.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBox;
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				}
				return world;
			}
		}

		// Hits the box when the ray meets it within maxDistance (in world units), if the collider is enabled and active.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy)
			{
				return false;
			}
			Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
			Vector3 localDirection = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
			float localDistance;
			if (!LocalBox.IntersectRay(new Ray(localOrigin, localDirection), out localDistance))
			{
				return false;
			}
			Vector3 point = transform.TransformPoint(localOrigin + localDirection.normalized * localDistance);
			if (Vector3.Distance(ray.origin, point) > maxDistance)
			{
				return false;
			}
			hitInfo.point = point;
			return true;
		}
	}
}
