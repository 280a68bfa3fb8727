// Stand-in for UnityEngine.Mesh (Unity engine): vertices, uv and triangles kept as data; the arrays are copied in and out, as the engine does.
namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector2[] _uv = new Vector2[0];
		private int[] _triangles = new int[0];
		private Bounds _bounds;

		public Mesh()
		{
		}

		internal Mesh(Mesh source)
		{
			name = source.name;
			_vertices = source.vertices;
			_uv = source.uv;
			_triangles = source.triangles;
			_bounds = source._bounds;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set
			{
				_vertices = (Vector3[])value.Clone();
				RecalculateBounds();
			}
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

		public Bounds bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0];
			_uv = new Vector2[0];
			_triangles = new int[0];
			_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				_bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices)
			{
				b.Encapsulate(v);
			}
			_bounds = b;
		}
	}
}
