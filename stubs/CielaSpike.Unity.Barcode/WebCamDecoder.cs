// Stand-in for the barcode plug-in's camera decoder: while decoding, it looks at the camera's
// picture every DecodeIntervalMilliseconds and hands it to ZXing.Net. Here no camera is attached,
// so no camera texture ever plays and nothing is read.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using ZXing;
using ZXing.Common;

namespace CielaSpike.Unity.Barcode
{
	public class WebCamDecoder : MonoBehaviour
	{
		public DecodeOptions Options = new DecodeOptions();
		public int DecodeIntervalMilliseconds = 100;

		/// <summary>
		/// The last successful read, kept until ClearResult.
		/// </summary>
		public DecodeResult Result { get; private set; }

		private WebCamTexture source;
		private readonly Stopwatch sinceLastLook = new Stopwatch();

		public void ClearResult()
		{
			Result = null;
		}

		public IEnumerator StartDecoding(WebCamTexture texture)
		{
			source = texture;
			sinceLastLook.Restart();
			yield return null;
		}

		public void StopDecoding()
		{
			source = null;
			sinceLastLook.Reset();
		}

		private void Update()
		{
			if (source == null || !source.isPlaying || sinceLastLook.ElapsedMilliseconds < DecodeIntervalMilliseconds)
			{
				return;
			}

			sinceLastLook.Restart();
			DecodeResult result = Decode(source.GetPixels32(), source.width, source.height);
			if (result.Success)
			{
				Result = result;
			}
		}

		/// <summary>
		/// Reads a picture whose rows count from the bottom, as texture pixels do.
		/// </summary>
		private DecodeResult Decode(Color32[] pixels, int width, int height)
		{
			byte[] luminance = new byte[width * height];
			for (int y = 0; y < height; y++)
			{
				int row = height - 1 - y;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					luminance[row * width + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
				}
			}

			List<BarcodeFormat> formats = new List<BarcodeFormat>();
			foreach (BarcodeType type in Options.PossibleTypes)
			{
				if (type == BarcodeType.QRCode)
				{
					formats.Add(BarcodeFormat.QR_CODE);
				}
			}

			BarcodeReaderGeneric reader = new BarcodeReaderGeneric
			{
				AutoRotate = Options.AutoRotate,
				Options = new DecodingOptions
				{
					TryHarder = Options.TryHarder,
					TryInverted = Options.TryInverted,
					PossibleFormats = formats,
				},
			};

			Result read = reader.Decode(new RGBLuminanceSource(luminance, width, height, RGBLuminanceSource.BitmapFormat.Gray8));
			return read == null ? new DecodeResult(false, null) : new DecodeResult(true, read.Text);
		}
	}
}
