/*
 * Shows a popup with up to three talon packs, each tied to a SKU, and starts the chosen purchase
 * through the IAP singleton. CreateMe fetches the module and stores four caller callbacks.
 * SetPurchaseInfo then fills the slot labels and records the SKUs in slot order. A buy click
 * stores its SKU, and AttemptPurchase starts the purchase, first asking dev accounts on supported
 * billing platforms whether it is a test purchase. PurchaseComplete runs the matching slot's
 * callback, refreshes the balance label and pools the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using GolemArcana;
using Unibill;
using Unibill.Impl;

public class TalonBankPopup : UIModule 
{
	#region fields
	//
	// purchase 1
	//
	[SerializeField] private GameObject purchase1;
	[SerializeField] private UILabel balanceLabel;

	// prompt
	[SerializeField] private UILabel prompt1Label;
	// amount
	[SerializeField] private UILabel amount1Label;

	// purchase 2
	[SerializeField] private GameObject purchase2;

	// prompt
	[SerializeField] private UILabel prompt2Label;
	// amount
	[SerializeField] private UILabel amount2Label;

	// purchase 3
	[SerializeField] private GameObject purchase3;

	// prompt
	[SerializeField] private UILabel prompt3Label;
	// amount
	[SerializeField] private UILabel amount3Label;

	// buy buttons
	[SerializeField] private UILabel buyButton1Label;
	[SerializeField] private UILabel buyButton2Label;
	[SerializeField] private UILabel buyButton3Label;

	private UIPanel			basePanel;
	[SerializeField] private UILabel		talonBalanceLabel;
	[SerializeField] private GameObject		pleaseWait;

	/// <summary>
	/// SKUs in slot order: index 0 backs purchase1 and Buy1Clicked, index 1 the second slot and
	/// index 2 the third.
	/// </summary>
	private List<SKU>	iapSKUs			= new List<SKU>();

	// callbacks
	private System.Action	closeClickCallback		= null;
	private System.Action	buy1ClickCallback		= null;
	private System.Action	buy2ClickCallback		= null;
	private System.Action	buy3ClickCallback		= null;

	/// <summary>
	/// Set when AttemptPurchase starts and cleared only in PurchaseComplete; while it is set,
	/// further buy clicks do nothing.
	/// </summary>
	private bool			purchaseInProcess		= false;

	/// <summary>
	/// SKU of the purchase under way; PurchaseComplete compares it with iapSKUs to choose which buy
	/// callback to run.
	/// </summary>
	private SKU				purchaseSKU				= null;

	#endregion

	#region creation
	private static string prefab = "UIPrefabs/TalonBankPopup";
	public static TalonBankPopup CreateMe(System.Action closeCallback, System.Action buy1Callback, System.Action buy2Callback, System.Action buy3Callback)
	{
		TalonBankPopup popup = UIModule.GetModuleByType<TalonBankPopup>(TalonBankPopup.prefab);
		popup.SetCallbacks(closeCallback, buy1Callback, buy2Callback, buy3Callback);
		return popup;
	}
	#endregion

	#region lifecycle
	private void Awake()
	{
		basePanel = GetComponent<UIPanel>();
	}

	/// <summary>
	/// True only for a non-null dev account on an iPhone player, or on an Android billing platform
	/// of Market or Amazon; any other case gets a plain purchase with no prompt.
	/// </summary>
	private bool CanPerformTestPurchase(Account account)
	{
		var androidBillingPlatform = AndroidBillingPlatformManager.GetAndroidBillingPlatform();
		bool isAmazon = androidBillingPlatform == AndroidBillingPlatform.Amazon;
		bool isOtherTestPurchaseCapable = androidBillingPlatform == AndroidBillingPlatform.Market;
		bool canPerformTestPurchase = Application.platform == RuntimePlatform.IPhonePlayer ||
									  isOtherTestPurchaseCapable ||
									  isAmazon;
		
		// check that the account is a dev account, and throw the popup
		bool isDevAccount = (account != null && account.IsDevAccount);
		
		return canPerformTestPurchase && isDevAccount;
	}
	#endregion

	#region data
	private void SetCallbacks(System.Action closeCallback, System.Action buy1Callback, System.Action buy2Callback, System.Action buy3Callback)
	{
		closeClickCallback = closeCallback;
		buy1ClickCallback = buy1Callback;
		buy2ClickCallback = buy2Callback;
		buy3ClickCallback = buy3Callback;
	}

	private void ClearCallbacks()
	{
		closeClickCallback = null;
		buy1ClickCallback = null;
		buy2ClickCallback = null;
		buy3ClickCallback = null;
	}

	/// <summary>
	/// Callbacks are cleared before the base pooling step so a pooled popup keeps no reference to
	/// the last caller's actions.
	/// </summary>
	protected override void OnPooled()
	{
		ClearCallbacks();
		base.OnPooled();
	}
	#endregion

	#region UI
	public void CloseClicked()
	{
		if (null != closeClickCallback)
		{
			closeClickCallback();
		}
		Pool();
	}

	public void Buy1Clicked()
	{
		purchaseSKU = iapSKUs[0];
		AttemptPurchase();
	}

	public void Buy2Clicked()
	{
		purchaseSKU = iapSKUs[1];
		AttemptPurchase();
	}

	public void Buy3Clicked()
	{
		purchaseSKU = iapSKUs[2];
		AttemptPurchase();
	}

	/// <summary>
	/// Shows the wait indicator and hides the popup; a second click on any buy button is dropped
	/// until PurchaseComplete resets purchaseInProcess.
	/// </summary>
	private void AttemptPurchase()
	{
		// not touchable unless we are in the right state
		if (purchaseInProcess)
		{
			return;
		}

		pleaseWait.SetActive(true);
		purchaseInProcess = true;
		Hidden = true;

		Account activeAccount = AccountManager.Instance.GetPrimaryAccount();


		// The prompt appears only for App Store SKUs. In every other case the purchase starts at
		// once with the last argument false. In the prompt, the first action passes true and the
		// second passes false, matching the confirm and cancel choices the message names, and each
		// action first unhides the popup.
		if (CanPerformTestPurchase(activeAccount) && purchaseSKU.Type == SKU.GolemSKUType.AppStorePurchase)
		{
			// ask what kind of purchase 
			Popup.ShowPopup(this,
							Localize.Strings.T("Purchase Type"),
							Localize.Strings.T("Perform a test purchase? (Cancel = Cash Purchase)"),
							() =>
							{
								Hidden = false;
								SceneSingletonBehavior<IAP>.Instance.PurchaseSKU(activeAccount, purchaseSKU, false, PurchaseComplete, true);
							},
							() =>
							{
								Hidden = false;
								SceneSingletonBehavior<IAP>.Instance.PurchaseSKU(activeAccount, purchaseSKU, false, PurchaseComplete, false);
							},
							Popup.PopupSize.Small,
							true);
		}
		else
		{
			SceneSingletonBehavior<IAP>.Instance.PurchaseSKU( activeAccount,
															  purchaseSKU,
															  false,
															  PurchaseComplete,
															  false );
		}
		LazySingletonBehavior<UIManager>.Instance.DeployMessage(new UIRenderUpdateMessage());
	}

	/// <summary>
	/// The success flag and message are not read, so the slot callback, balance refresh and pooling
	/// happen for any outcome. The slot is found by comparing purchaseSKU with each stored SKU in
	/// order; if none matches, no buy callback runs.
	/// </summary>
	private void PurchaseComplete(bool success, string msg)
	{
		pleaseWait.SetActive(false);
		if (iapSKUs[0] == purchaseSKU)
		{
			if (null != buy1ClickCallback)
			{
				buy1ClickCallback();
			}
		}
		else if (iapSKUs[1] == purchaseSKU)
		{
			if (null != buy2ClickCallback)
			{
				buy2ClickCallback();
			}
		}
		else if (iapSKUs[2] == purchaseSKU)
		{
			if (null != buy3ClickCallback)
			{
				buy3ClickCallback();
			}
		}

		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();
		purchaseInProcess = false;
		Pool();

	}

	/// <summary>
	/// Fills the slots in order and stops at the first missing SKU. For example, a list of two SKUs
	/// activates purchase1 and purchase2, adds both to iapSKUs and returns before the third slot.
	/// The balance label is set even for an empty list.
	/// </summary>
	public void SetPurchaseInfo(List<SKU> skuData)
	{
		talonBalanceLabel.text = AccountManager.Instance.GetPrimaryAccount().VCWalletBalance.ToString();

		if (skuData.Count < 1)
		{
			return;
		}
		purchase1.SetActive(true);
		SKU sku = skuData[0];
		prompt1Label.text = Localize.Strings.T(sku.UIRep.description);
		amount1Label.text = Localize.Strings.T("{0} TALONS", sku.VCAward.ToString());

		buyButton1Label.text = Localize.Strings.T("BUY {0}", sku.CashPrice.ToString());
		iapSKUs.Add(sku);

		if (skuData.Count < 2)
		{
			return;
		}
		purchase2.SetActive(true);
		sku = skuData[1];
		prompt2Label.text = Localize.Strings.T(sku.UIRep.description);
		amount2Label.text = Localize.Strings.T("{0} TALONS", sku.VCAward.ToString());
		buyButton2Label.text = Localize.Strings.T("BUY {0}", sku.CashPrice.ToString());
		iapSKUs.Add(sku);

		if (skuData.Count < 3)
		{
			return;
		}
		purchase3.SetActive(true);
		sku = skuData[2];
		prompt3Label.text = Localize.Strings.T(sku.UIRep.description);
		amount3Label.text = Localize.Strings.T("{0} TALONS", sku.VCAward.ToString());
		buyButton3Label.text = Localize.Strings.T("BUY {0}", sku.CashPrice.ToString());
		iapSKUs.Add(sku);

		this.isFullscreen = true;
		Visible = true;
		HandleVisibility();
	}


	#endregion

	#region message handling
	public override void HandleMessage( UIMessage coreMessage )
	{
		base.HandleMessage( coreMessage );
	}
	#endregion

}
