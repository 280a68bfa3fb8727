// Stand-in for UnityEngine.RenderTexture (Unity engine): a texture a camera renders into (its size and whether it is created).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		private bool _created;

		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public bool Create()
		{
			_created = true;
			return true;
		}

		public bool IsCreated()
		{
			return _created;
		}

		public void Release()
		{
			_created = false;
		}
	}
}
