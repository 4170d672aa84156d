// Stand-in for the billing plug-in's store: it holds the catalogue it is given and answers every
// purchase unpaid, as a store does when no payment is made. Only a test's own call to
// SetPaidForTest makes a purchase of that one product answer paid.
using System.Collections.Generic;

namespace Unibill
{
	public static class Biller
	{
		private static readonly List<PurchasableItem> items = new List<PurchasableItem>();
		private static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();
		private static readonly HashSet<string> paidForTest = new HashSet<string>();

		public static bool Initialised { get; private set; }

		/// <summary>
		/// Sets the catalogue that the store sells; a later call replaces it.
		/// </summary>
		public static void Initialise(IEnumerable<PurchasableItem> catalogue)
		{
			items.Clear();
			items.AddRange(catalogue);
			Initialised = true;
		}

		public static PurchasableItem[] AllPurchasableItems
		{
			get { return items.ToArray(); }
		}

		public static PurchasableItem GetPurchasableItemById(string id)
		{
			return items.Find(item => item.Id == id);
		}

		/// <summary>
		/// Answers through the callback: unpaid, with the reason, unless a test set this product
		/// paid; a paid purchase is counted.
		/// </summary>
		public static void InitiatePurchase(PurchasableItem item, PurchaseCallback callback)
		{
			bool paid = false;
			string message;
			if (!Initialised)
			{
				message = "The store is not initialised";
			}
			else if (item == null || GetPurchasableItemById(item.Id) == null)
			{
				message = "Unknown product";
			}
			else if (paidForTest.Contains(item.Id))
			{
				paid = true;
				purchaseCounts[item.Id] = GetPurchaseCount(item) + 1;
				message = "Purchased";
			}
			else
			{
				message = "Payment was not made";
			}

			if (callback != null)
			{
				callback(item, paid, message);
			}
		}

		public static int GetPurchaseCount(PurchasableItem item)
		{
			int count;
			return item != null && purchaseCounts.TryGetValue(item.Id, out count) ? count : 0;
		}

		/// <summary>
		/// For tests only: later purchases of this product answer paid.
		/// </summary>
		public static void SetPaidForTest(string id)
		{
			paidForTest.Add(id);
		}
	}
}
