// Stand-in for the barcode plug-in: the kinds of code it reads and writes.
namespace CielaSpike.Unity.Barcode
{
	public enum BarcodeType
	{
		QRCode,
	}
}
