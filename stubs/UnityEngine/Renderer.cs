// Stand-in for UnityEngine.Renderer (Unity engine): what a component draws with; "material" makes this renderer its own copy on first use, as the engine does.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material _sharedMaterial;
		[NonSerialized] private bool _ownsMaterial;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return _sharedMaterial; }
			set
			{
				_sharedMaterial = value;
				_ownsMaterial = false;
			}
		}

		public Material material
		{
			get
			{
				if (!_ownsMaterial && _sharedMaterial != null)
				{
					Material instance = new Material(_sharedMaterial);
					instance.name = _sharedMaterial.name + " (Instance)";
					_sharedMaterial = instance;
					_ownsMaterial = true;
				}
				return _sharedMaterial;
			}
			set
			{
				_sharedMaterial = value;
				_ownsMaterial = true;
			}
		}
	}
}
