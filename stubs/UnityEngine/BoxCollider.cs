// Stand-in for UnityEngine.BoxCollider (Unity engine): a collider box of a size around a centre, in its GameObject's space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBox
		{
			get { return new Bounds(center, size); }
		}
	}
}
