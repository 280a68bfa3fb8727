// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh a MeshRenderer draws; "mesh" makes this filter its own copy on first use, as the engine does.
using System;

namespace UnityEngine
{
	public class MeshFilter : Component
	{
		private Mesh _sharedMesh;
		[NonSerialized] private bool _ownsMesh;

		/// <summary>
		/// Unity's sharedMesh can also be set; this stub's cannot.
		/// </summary>
		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
		}

		public Mesh mesh
		{
			get
			{
				if (!_ownsMesh && _sharedMesh != null)
				{
					Mesh instance = new Mesh(_sharedMesh);
					instance.name = _sharedMesh.name + " Instance";
					_sharedMesh = instance;
					_ownsMesh = true;
				}
				return _sharedMesh;
			}
			set
			{
				_sharedMesh = value;
				_ownsMesh = true;
			}
		}
	}
}
