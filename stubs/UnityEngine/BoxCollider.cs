// Stand-in for UnityEngine.BoxCollider (Unity engine): a collider box of a size around a centre, in its GameObject's space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 _center = Vector3.zero;
		[SerializeField] private Vector3 _size = Vector3.one;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 size
		{
			get { return _size; }
			set { _size = value; }
		}

		internal override Bounds LocalBox
		{
			get { return new Bounds(_center, _size); }
		}
	}
}
