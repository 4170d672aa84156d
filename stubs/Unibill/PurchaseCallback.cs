// Stand-in for the billing plug-in: the answer to a purchase (paid or not, and why).
namespace Unibill
{
	public delegate void PurchaseCallback(PurchasableItem item, bool paid, string message);
}
