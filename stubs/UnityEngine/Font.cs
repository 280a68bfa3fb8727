// Stand-in for UnityEngine.Font (Unity engine): a font asset and the material its glyphs are drawn with.
namespace UnityEngine
{
	public class Font : Object
	{
		public Font()
		{
			material = new Material();
		}

		public Material material { get; set; }
	}
}
