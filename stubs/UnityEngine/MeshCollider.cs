// Stand-in for UnityEngine.MeshCollider (Unity engine): a collider shaped by a mesh; rays hit the mesh's bounding box.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		[SerializeField] private Mesh _sharedMesh;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set { _sharedMesh = value; }
		}

		internal override Bounds LocalBox
		{
			get { return _sharedMesh != null ? _sharedMesh.bounds : base.LocalBox; }
		}
	}
}
