// Stand-in for UnityEngine's texture enums (Unity engine): TextureWrapMode, FilterMode, TextureFormat, RenderTextureFormat.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Clamp = 1
	}

	public enum FilterMode
	{
		Trilinear = 2
	}

	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		Default = 7
	}
}
