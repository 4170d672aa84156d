// Stand-in for the barcode plug-in: a written code, as black and white pixels.
using UnityEngine;
using ZXing.Common;

namespace CielaSpike.Unity.Barcode
{
	public class EncodeResult
	{
		private readonly BitMatrix matrix;

		public EncodeResult(BitMatrix matrix)
		{
			this.matrix = matrix;
		}

		public int Width { get { return matrix.Width; } }
		public int Height { get { return matrix.Height; } }

		/// <summary>
		/// A new texture of the code, upright: texture rows count from the bottom, so the code's top
		/// row is the texture's last.
		/// </summary>
		public Texture2D GetTexture()
		{
			int width = matrix.Width;
			int height = matrix.Height;
			Color32 black = new Color32(0, 0, 0, 255);
			Color32 white = new Color32(255, 255, 255, 255);
			Color32[] pixels = new Color32[width * height];

			for (int y = 0; y < height; y++)
			{
				int row = height - 1 - y;
				for (int x = 0; x < width; x++)
				{
					pixels[y * width + x] = matrix[x, row] ? black : white;
				}
			}

			Texture2D texture = new Texture2D(width, height);
			texture.SetPixels32(pixels);
			texture.Apply();
			return texture;
		}
	}
}
