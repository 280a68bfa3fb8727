// Stand-in for UnityEngine.Texture (Unity engine): an image's size and sampling settings (no pixels are drawn).
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }

		public int height { get; protected set; }

		public TextureWrapMode wrapMode { get; set; }

		public FilterMode filterMode { get; set; }
	}
}
