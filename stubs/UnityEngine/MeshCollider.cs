// Stand-in for UnityEngine.MeshCollider (Unity engine): a collider shaped by a mesh; the game only names its type.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
	}
}
