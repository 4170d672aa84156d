using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Parse;
using Unibill;
using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{
	/// <summary>
	/// The game's shop: the SKUs the backend sells (objects of its "SKU" class, each holding the SKU's
	/// JSON), bought with talons or emissary points by the backend's PurchaseSKUs function, and talon
	/// packs bought from the app store through the billing plug-in, credited only once the store
	/// answers paid.
	/// </summary>
	public class IAP : SceneSingletonBehavior<IAP>
	{
		private static ILog log = ZENVORIA.Logging.Logger.GetLogger("IAP");

		public delegate void SKUDataReloaded();

		/// <summary>
		/// Lets a developer see SKUs outside their sale dates.
		/// </summary>
		public bool devsSeeAllSKUs;

		public event SKUDataReloaded GolemSKUDataReloaded;

		private List<SKU> allSKUs = new List<SKU>();

		/// <summary>
		/// True once the SKUs have been asked of the backend, whether or not it answered.
		/// </summary>
		public bool Ready { get; private set; }

		/// <summary>
		/// Whether the backend answered the last SKU request.
		/// </summary>
		public bool InternetAvailable { get; private set; }

		public bool CanPurchaseFromAppStore
		{
			get { return Biller.Initialised && Biller.AllPurchasableItems.Length > 0; }
		}

		private void Start()
		{
			StartCoroutine(LoadSKUs());
		}

		private IEnumerator LoadSKUs()
		{
			var queryTask = ParseObject.GetQuery("SKU").FindAsync(CancellationToken.None);
			while (!queryTask.IsCompleted)
			{
				yield return null;
			}
			string error;
			InternetAvailable = TaskUtil.TaskSuccess(queryTask, out error);
			if (InternetAvailable)
			{
				List<SKU> loaded = new List<SKU>();
				List<PurchasableItem> storeItems = new List<PurchasableItem>();
				foreach (ParseObject skuObject in queryTask.Result)
				{
					try
					{
						Hashtable json = (Hashtable)fastJSON.JSON.Parse(skuObject.Get<string>("json"));
						SKU sku = new SKU(json);
						if (sku.Type == SKU.GolemSKUType.AppStorePurchase)
						{
							// A store product's price is the store's; its talons are the SKU's.
							PurchasableItem item = new PurchasableItem(sku.Id, sku.UIRep.name, sku.UIRep.description, Convert.ToDecimal(json["cashValue"]), (string)json["cashType"]);
							storeItems.Add(item);
							sku = new SKU(item, Convert.ToInt32(json["vcAward"]));
						}
						loaded.Add(sku);
					}
					catch (Exception e)
					{
						log.Warn("Skipping unreadable SKU " + skuObject.ObjectId + ": " + e.Message);
					}
				}
				allSKUs = loaded;
				Biller.Initialise(storeItems);
			}
			else
			{
				log.Warn("Couldn't get SKUs: " + error);
			}
			Ready = true;
			if (GolemSKUDataReloaded != null)
			{
				GolemSKUDataReloaded();
			}
		}

		public List<SKU> GetAllSKUs()
		{
			return new List<SKU>(allSKUs);
		}

		/// <summary>
		/// The SKUs on sale now (all of them for a developer who asked to see all), marked new or not.
		/// </summary>
		public List<SKU> GetAvailableSKUs()
		{
			DateTime now = DateTime.UtcNow;
			List<SKU> available = new List<SKU>();
			foreach (SKU sku in allSKUs)
			{
				SKU dated = new SKU(sku, now);
				if (devsSeeAllSKUs || dated.GetAvailability() == SKU.Availability.Availiable)
				{
					available.Add(dated);
				}
			}
			return available;
		}

		public void PurchaseSKU(Account account, SKU sku, bool useEP, Action<bool, string> callback, bool testPurchase = false)
		{
			PurchaseSKU(account, new List<SKU> { sku }, useEP, callback, testPurchase);
		}

		/// <summary>
		/// Buys the SKUs and answers through callback. A store product goes through the billing
		/// plug-in (a test purchase too) and is credited only when the store answers paid.
		/// </summary>
		public void PurchaseSKU(Account account, List<SKU> skus, bool useEP, Action<bool, string> callback, bool testPurchase = false)
		{
			if (account == null || string.IsNullOrEmpty(account.SessionToken))
			{
				callback(false, Localize.Strings.T("Sign in to make purchases."));
				return;
			}
			if (skus == null || skus.Count == 0)
			{
				callback(false, Localize.Strings.T("Nothing to purchase."));
				return;
			}

			SKU storeSKU = skus.Find(sku => sku.Type == SKU.GolemSKUType.AppStorePurchase);
			if (storeSKU == null)
			{
				StartCoroutine(BuyWithWallet(account, skus, useEP, callback));
				return;
			}
			if (skus.Count > 1)
			{
				callback(false, Localize.Strings.T("Store products are bought one at a time."));
				return;
			}
			if (testPurchase)
			{
				log.Info("Test purchase of " + storeSKU.Id + " goes to the store");
			}
			Biller.InitiatePurchase(Biller.GetPurchasableItemById(storeSKU.Id), (item, paid, message) =>
			{
				if (!paid)
				{
					callback(false, message);
				}
				else
				{
					StartCoroutine(CreditStorePurchase(account, storeSKU, callback));
				}
			});
		}

		private IEnumerator BuyWithWallet(Account account, List<SKU> skus, bool useEP, Action<bool, string> callback)
		{
			Hashtable parameters = new Hashtable();
			parameters["skus"] = string.Join(",", skus.ConvertAll(sku => sku.Id).ToArray());
			parameters["useEP"] = useEP;
			WWW purchase = RestHelpers.WWWCallCloudFunction("PurchaseSKUs", account.SessionToken, parameters);
			yield return purchase;

			Hashtable result;
			string error = ReadResult(purchase, out result);
			if (error != null)
			{
				callback(false, error);
				yield break;
			}
			if (!account.UpdatePostPurchase((string)result["vc0"], (string)result["ep"], (string)result["knights"], (string)result["ancients"]))
			{
				account.SuccessfulPurchaseHadInventoryError(skus, useEP, Localize.Strings.T("Purchase made, but the inventory could not be updated."));
			}
			account.Save();
			callback(true, Localize.Strings.T("Purchase complete!"));
		}

		private IEnumerator CreditStorePurchase(Account account, SKU sku, Action<bool, string> callback)
		{
			Hashtable parameters = new Hashtable();
			parameters["sku"] = sku.Id;
			WWW credit = RestHelpers.WWWCallCloudFunction("CreditStorePurchase", account.SessionToken, parameters);
			yield return credit;

			Hashtable result;
			string error = ReadResult(credit, out result);
			if (error != null)
			{
				callback(false, error);
				yield break;
			}
			account.SyncWallet(synced => callback(true, Localize.Strings.T("Purchase complete!")));
		}

		/// <summary>
		/// The function's result table, or the reason it failed.
		/// </summary>
		private static string ReadResult(WWW call, out Hashtable result)
		{
			result = null;
			if (RestHelpers.WWWHasError(call))
			{
				RestHelpers.LogWWWError(call);
				return Localize.Strings.T("Couldn't reach the server. Please try again.");
			}
			object answer = ((Hashtable)fastJSON.JSON.Parse(call.text))["result"];
			result = answer as Hashtable;
			if (result == null)
			{
				string message = answer as string;
				return string.IsNullOrEmpty(message) ? Localize.Strings.T("Purchase failed.") : message.Replace("ERROR: ", string.Empty);
			}
			return null;
		}
	}
}
