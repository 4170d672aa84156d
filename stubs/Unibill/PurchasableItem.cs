// Stand-in for the billing plug-in's PurchasableItem: one product of the store's catalogue,
// with the store's price shown in its local currency.
using System.Globalization;

public class PurchasableItem
{
	public string Id { get; private set; }
	public string name { get; private set; }
	public string description { get; private set; }
	public decimal priceInLocalCurrency { get; private set; }
	public string isoCurrencySymbol { get; private set; }

	public PurchasableItem(string id, string name, string description, decimal priceInLocalCurrency, string isoCurrencySymbol)
	{
		Id = id;
		this.name = name;
		this.description = description;
		this.priceInLocalCurrency = priceInLocalCurrency;
		this.isoCurrencySymbol = isoCurrencySymbol;
	}

	/// <summary>
	/// The price as a store shows it, e.g. "USD 0.99".
	/// </summary>
	public string localizedPriceString
	{
		get
		{
			return isoCurrencySymbol + " " + priceInLocalCurrency.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}

	public override string ToString()
	{
		return Id + " (" + localizedPriceString + ")";
	}
}
