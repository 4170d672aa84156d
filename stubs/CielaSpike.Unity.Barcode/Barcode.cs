// Stand-in for the barcode plug-in's entry point: hands out an encoder for a kind of code.
using System;

namespace CielaSpike.Unity.Barcode
{
	public static class Barcode
	{
		public static IBarcodeEncoder GetEncoder(BarcodeType type, QrCodeEncodeOptions options)
		{
			if (type != BarcodeType.QRCode)
			{
				throw new ArgumentException("No encoder for " + type);
			}

			return new QrCodeEncoder(options ?? new QrCodeEncodeOptions());
		}
	}
}
