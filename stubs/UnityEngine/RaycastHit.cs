// Stand-in for UnityEngine.RaycastHit (Unity engine): where a ray met a collider.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}
}
