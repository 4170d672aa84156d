// Stand-in for the barcode plug-in: the four error correction levels of a QR code (about 7, 15,
// 25 and 30 percent of the code may be lost and still read).
namespace CielaSpike.Unity.Barcode
{
	public enum QrCodeErrorCorrectionLevel
	{
		Low,
		Medium,
		Quartile,
		High,
	}
}
