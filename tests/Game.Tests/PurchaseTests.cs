using GolemArcana;
using Parse;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Talon packs are store products: the game's IAP asks the billing plug-in, which answers
	// unpaid unless a test says otherwise, and has the backend credit a paid answer.
	public class PurchaseTests : IClassFixture<PurchaseTests.Shop>
	{
		public class Shop
		{
			public readonly IAP iap;

			public Shop()
			{
				// the backend's catalogue: two talon packs
				foreach (string id in new[] { "TALONS_UNPAID", "TALONS_PAID" })
				{
					ParseObject sku = new ParseObject("SKU");
					sku["json"] = "{\"skuId\":\"" + id + "\",\"uiRep\":{\"name\":\"100 Talons\",\"description\":\"talons\"},\"type\":\"AppStorePurchase\"," +
						"\"faction\":\"Faction_None\",\"arcanum\":\"Codex_None\",\"vcPrice\":-1,\"epPrice\":-1,\"unlocks\":[]," +
						"\"availableFrom\":\"2000-01-01\",\"availableTo\":\"-\",\"cashValue\":0.99,\"cashType\":\"USD\",\"vcAward\":100}";
					sku.SaveAsync().Wait();
				}
				// the shop reads the catalogue when it starts: a shop started earlier makes way
				if (IAP.Instance != null)
				{
					Object.Destroy(IAP.Instance);
					EngineLoop.RunFrame();
				}
				GameObject shop = new GameObject("IAP");
				Object.DontDestroyOnLoad(shop);
				iap = shop.AddComponent<IAP>();
				Assert.True(TestSetup.RunFramesUntil(() => iap.Ready));
			}
		}

		private readonly IAP iap;

		public PurchaseTests(Shop shop)
		{
			iap = shop.iap;
		}

		private bool? Buy(Account account, string skuId, out string message)
		{
			SKU sku = iap.GetAllSKUs().Find(s => s.Id == skuId);
			Assert.NotNull(sku);
			bool? answer = null;
			string said = null;
			iap.PurchaseSKU(account, sku, false, (ok, text) => { answer = ok; said = text; });
			Assert.True(TestSetup.RunFramesUntil(() => answer.HasValue));
			message = said;
			return answer;
		}

		[Fact]
		public void StorePurchaseAnswersUnpaidAndCreditsNothing()
		{
			Account account = AccountTests.Player();
			int before = account.VCWalletBalance;
			string message;

			Assert.False(Buy(account, "TALONS_UNPAID", out message));

			Assert.Equal("Payment was not made", message);
			Assert.Equal(before, account.VCWalletBalance);
		}

		[Fact]
		public void PaidStorePurchaseIsCreditedOnlyByTheBackend()
		{
			Account account = AccountTests.Player();
			int before = account.VCWalletBalance;
			string message;
			Unibill.Biller.SetPaidForTest("TALONS_PAID");

			// the store says paid; the backend, which can't verify the receipt, refuses the credit
			Assert.False(Buy(account, "TALONS_PAID", out message));

			Assert.Contains("can't be verified", message);
			Assert.DoesNotContain("ERROR:", message);
			Assert.Equal(before, account.VCWalletBalance);
		}
	}
}
