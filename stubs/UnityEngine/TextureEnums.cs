// Stand-in for UnityEngine's texture enums (Unity engine): TextureWrapMode, FilterMode, TextureFormat, RenderTextureFormat.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		Default = 7
	}
}
