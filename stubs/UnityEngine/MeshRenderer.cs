// Stand-in for UnityEngine.MeshRenderer (Unity engine): draws the mesh of the GameObject's MeshFilter.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
