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
		public class Shop : System.IDisposable
		{
			public readonly IAP iap;
			public readonly AncientOneMetaData ancientOne;
			private readonly System.Collections.Generic.List<ParseObject> skus = new System.Collections.Generic.List<ParseObject>();

			public Shop()
			{
				// the backend's catalogue: two talon packs, and the content's first ancient one for
				// 100 talons
				TestSetup.Boot();
				GolemArcanaMetaData content = null;
				ContentManager.LoadMetaData(m => content = m);
				Assert.True(TestSetup.RunFramesUntil(() => content != null));
				ancientOne = content.AncientOnesByDevelopmentState((DevelopmentState)~0)[0];
				foreach (string id in new[] { "TALONS_UNPAID", "TALONS_PAID", ancientOne.FigureNumber })
				{
					bool talons = id != ancientOne.FigureNumber;
					ParseObject sku = new ParseObject("SKU");
					sku["json"] = "{\"skuId\":\"" + id + "\",\"uiRep\":{\"name\":\"" + (talons ? "100 Talons" : id) + "\",\"description\":\"talons\"},\"type\":\"" + (talons ? "AppStorePurchase" : "AncientOne") + "\"," +
						"\"faction\":\"Faction_None\",\"arcanum\":\"Codex_None\",\"vcPrice\":" + (talons ? "-1" : "100") + ",\"epPrice\":-1,\"unlocks\":[" + (talons ? "" : "\"" + id + "\"") + "]," +
						"\"availableFrom\":\"2000-01-01\",\"availableTo\":\"-\",\"cashValue\":0.99,\"cashType\":\"USD\",\"vcAward\":100}";
					sku.SaveAsync().Wait();
					skus.Add(sku);
				}
				iap = Restart();
			}

			// The shop reads the catalogue when it starts: a shop started earlier makes way.
			private static IAP Restart()
			{
				if (IAP.Instance != null)
				{
					Object.Destroy(IAP.Instance);
					EngineLoop.RunFrame();
				}
				GameObject shop = new GameObject("IAP");
				Object.DontDestroyOnLoad(shop);
				IAP started = shop.AddComponent<IAP>();
				Assert.True(TestSetup.RunFramesUntil(() => started.Ready));
				return started;
			}

			// The catalogue is the shipped one again (no figure for sale) for the tests that follow.
			public void Dispose()
			{
				foreach (ParseObject sku in skus)
				{
					sku.DeleteAsync(System.Threading.CancellationToken.None).Wait();
				}
				Restart();
			}
		}

		private readonly IAP iap;
		private readonly AncientOneMetaData ancientOne;

		public PurchaseTests(Shop shop)
		{
			iap = shop.iap;
			ancientOne = shop.ancientOne;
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

		// In the lobby, an army that holds a figure the player doesn't own asks for it to be bought;
		// without the talons for it, buying offers more talons and nothing is spent.
		[Fact]
		public void LobbyArmyWithAnUnownedFigureAsksForItToBeBought()
		{
			Account player = AccountTests.Player();
			// the first of the player's lobby armies holds the ancient one that the shop sells
			string army = GameModelTests.SaveArmies(player)[0];
			Assert.Contains(ancientOne.FigureNumber, player.GetSavedArmies().Find(a => a.ArmyName == army).Makeup.selectedAncientOnes);
			int balance = player.VCWalletBalance;
			ScenarioLobbyPositionModuleV7 positions = GameModelTests.HostS001(player);
			positions.AllPlayerPositions[0].OnClicked();
			MapBuilderTests.Find<ScenarioLobbyAccountSignInModuleV7>().ConfirmUsePrimaryAccountClicked();

			PurchaseScenarioConfirmPopup offer = GameModelTests.ChooseArmy<PurchaseScenarioConfirmPopup>(army);
			Assert.Contains(offer.GetComponentsInChildren<UILabel>(), l => l.text.Contains("Spend 100T"));
			offer.ConfirmClicked();

			Assert.NotNull(MapBuilderTests.Find<InsufficientFundsPopup>());
			Assert.Equal(balance, player.VCWalletBalance);
			Assert.False(positions.AllPlayerPositions[0].IsReady);
		}
	}
}
