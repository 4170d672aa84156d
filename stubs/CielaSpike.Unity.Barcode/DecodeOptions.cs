// Stand-in for the barcode plug-in: how hard the decoder looks for a code in a picture.
using System.Collections.Generic;

namespace CielaSpike.Unity.Barcode
{
	public class DecodeOptions
	{
		public bool AutoRotate;
		public bool TryInverted;
		public bool TryHarder;
		public List<BarcodeType> PossibleTypes = new List<BarcodeType> { BarcodeType.QRCode };
	}
}
