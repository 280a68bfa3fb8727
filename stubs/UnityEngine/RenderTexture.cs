// Stand-in for UnityEngine.RenderTexture (Unity engine): a texture a camera renders into (its size, depth and format).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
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

		public int depth { get; }

		public RenderTextureFormat format { get; }

		// There is no graphics device: nothing to create or release.
		public bool Create()
		{
			return true;
		}

		public void Release()
		{
		}
	}
}
