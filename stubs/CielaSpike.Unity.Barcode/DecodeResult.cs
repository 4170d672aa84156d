// Stand-in for the barcode plug-in: the outcome of one look at a picture.
namespace CielaSpike.Unity.Barcode
{
	public class DecodeResult
	{
		public bool Success { get; private set; }
		public string Text { get; private set; }

		public DecodeResult(bool success, string text)
		{
			Success = success;
			Text = text;
		}
	}
}
