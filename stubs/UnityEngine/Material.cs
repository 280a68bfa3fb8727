// Stand-in for UnityEngine.Material (Unity engine): named shader colours and the main texture with its scale and offset, no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

		public Material()
		{
			mainTextureScale = Vector2.one;
		}

		public Material(Material source)
		{
			name = source.name;
			_colors = new Dictionary<string, Color>(source._colors);
			mainTexture = source.mainTexture;
			mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture { get; set; }

		public Vector2 mainTextureScale { get; set; }

		public Vector2 mainTextureOffset { get; set; }

		// A colour never set reads white, the default of the colour properties of the game's shaders.
		public Color GetColor(string propertyName)
		{
			Color value;
			return _colors.TryGetValue(propertyName, out value) ? value : Color.white;
		}

		public void SetColor(string propertyName, Color value)
		{
			_colors[propertyName] = value;
		}
	}
}
