// Stand-in for the barcode plug-in: how a QR code is written (error correction, the smallest
// picture size in pixels, and the quiet zone around the code in modules).
namespace CielaSpike.Unity.Barcode
{
	public class QrCodeEncodeOptions
	{
		public QrCodeErrorCorrectionLevel ECLevel = QrCodeErrorCorrectionLevel.Medium;
		public int Width = 256;
		public int Height = 256;
		public int Margin = 4;
	}
}
