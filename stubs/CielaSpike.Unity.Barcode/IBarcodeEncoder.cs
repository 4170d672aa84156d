// Stand-in for the barcode plug-in: writes text as a code picture.
namespace CielaSpike.Unity.Barcode
{
	public interface IBarcodeEncoder
	{
		EncodeResult Encode(string content);
	}
}
