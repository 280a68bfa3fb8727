// Stand-in for UnityEngine.Texture2D (Unity engine): a texture whose pixels are kept in memory; LoadImage reads a PNG's size.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		private Color[] _pixels;
		private Color[] _applied;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Resize(width, height);
		}

		private void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
			_applied = new Color[width * height];
		}

		// Block of pixels, row by row from the bottom-left corner (x, y).
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors.Length < blockWidth * blockHeight)
			{
				throw new System.ArgumentException("SetPixels: block does not fit the texture");
			}
			for (int row = 0; row < blockHeight; row++)
			{
				System.Array.Copy(colors, row * blockWidth, _pixels, (y + row) * width + x, blockWidth);
			}
		}

		// What the GPU would have: the pixels as of the last Apply.
		public Color[] AppliedPixels
		{
			get { return (Color[])_applied.Clone(); }
		}

		public void Apply()
		{
			System.Array.Copy(_pixels, _applied, _pixels.Length);
		}

		// Takes the width and height from a PNG's IHDR chunk (the pixels are not decoded: they are left blank).
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < PngSignature.Length; i++)
			{
				if (data[i] != PngSignature[i])
				{
					return false;
				}
			}
			if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
			{
				return false;
			}
			int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			Resize(w, h);
			return true;
		}
	}
}
