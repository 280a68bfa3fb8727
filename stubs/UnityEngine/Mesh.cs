// Stand-in for UnityEngine.Mesh (Unity engine): vertices, uv and triangles kept as data; the arrays are copied in and out, as the engine does.
namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector2[] _uv = new Vector2[0];
		private int[] _triangles = new int[0];

		public Mesh()
		{
		}

		internal Mesh(Mesh source)
		{
			name = source.name;
			_vertices = source.vertices;
			_uv = source.uv;
			_triangles = source.triangles;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uv.Clone(); }
			set { _uv = (Vector2[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set
			{
				// Unlike Unity, a count of indices not a multiple of three is accepted.
				foreach (int index in value)
				{
					if (index < 0 || index >= _vertices.Length)
					{
						Debug.LogError("Mesh.triangles is out of bounds: " + index + " of " + _vertices.Length + " vertices");
						return;
					}
				}
				_triangles = (int[])value.Clone();
			}
		}

		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0];
			_uv = new Vector2[0];
			_triangles = new int[0];
		}
	}
}
