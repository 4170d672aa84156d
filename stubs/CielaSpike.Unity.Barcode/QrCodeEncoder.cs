// Stand-in for the barcode plug-in's QR encoder: ZXing.Net lays out the code.
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace CielaSpike.Unity.Barcode
{
	internal class QrCodeEncoder : IBarcodeEncoder
	{
		private readonly BarcodeWriterGeneric writer;

		public QrCodeEncoder(QrCodeEncodeOptions options)
		{
			writer = new BarcodeWriterGeneric
			{
				Format = BarcodeFormat.QR_CODE,
				Options = new QrCodeEncodingOptions
				{
					ErrorCorrection = ToZXingLevel(options.ECLevel),
					Width = options.Width,
					Height = options.Height,
					Margin = options.Margin,
					CharacterSet = "UTF-8",
				},
			};
		}

		public EncodeResult Encode(string content)
		{
			return new EncodeResult(writer.Encode(content));
		}

		private static ErrorCorrectionLevel ToZXingLevel(QrCodeErrorCorrectionLevel level)
		{
			switch (level)
			{
				case QrCodeErrorCorrectionLevel.Low:
					return ErrorCorrectionLevel.L;
				case QrCodeErrorCorrectionLevel.Quartile:
					return ErrorCorrectionLevel.Q;
				case QrCodeErrorCorrectionLevel.High:
					return ErrorCorrectionLevel.H;
				default:
					return ErrorCorrectionLevel.M;
			}
		}
	}
}
