/*
 * Shows a purchase confirmation for one or more SKUs and runs the purchase against the primary
 * account, paying in talons or, in emissary mode, EP. A caller gets an instance from CreateMe with
 * its result callbacks, then must call SetPurchaseInfo before either confirm handler, since those
 * read the stored SKU list and costs. A confirm handler checks the live wallet balance, shows the
 * wait indicator and starts the IAP purchase. PurchaseComplete then fires the success or failure
 * callback and pools the popup. OnPooled resets the callbacks, confirm label and EP button so the
 * next use starts from defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchaseConfirmPopup : UIModule 
{
	private static string prefab = "UIPrefabs/PurchaseConfirmPopup";

	[SerializeField] private UILabel cancelButtonLabel;
	[SerializeField] private UILabel confirmButtonLabel;
	[SerializeField] private UILabel promptLabel;
	[SerializeField] private UILabel accountNameLabel;
	[SerializeField] private UILabel balanceLabel;
	[SerializeField] private GameObject pleaseWait;
	[SerializeField] private GameObject useEPButton;

	private UIPanel basePanel = null;
	/// <summary>
	/// The prefab's own panel depth, read once in Awake, so each render update sets depth from this
	/// base instead of adding to a changed value.
	/// </summary>
	private int basePanelDepth;
	
	private System.Action failureClickCallback = null;
	private System.Action successClickCallback = null;
	private System.Action userCancelClickCallback = null;
	
	private List<GolemArcana.SKU> purchaseSKU = null;
	/// <summary>
	/// Set while a purchase request is outstanding so repeated confirm clicks are ignored until
	/// PurchaseComplete clears it.
	/// </summary>
	private bool purchaseInProcess = false;
	/// <summary>
	/// Total costs from SetPurchaseInfo, compared against the wallet at click time rather than when
	/// the popup was filled.
	/// </summary>
	private int vcCost;
	private int epCost;
	
	public static PurchaseConfirmPopup CreateMe(System.Action successCallback, System.Action failureCallback, System.Action userCancelCallback)
	{
		PurchaseConfirmPopup module = UIModule.GetModuleByType<PurchaseConfirmPopup>( prefab );
		module.SetCallbacks(successCallback, failureCallback, userCancelCallback);
		return module;
	}

	private void Awake()
	{
		basePanel = GetComponent<UIPanel>();
		basePanelDepth = basePanel.depth;
		cancelButtonLabel.text = Localize.Strings.T("CANCEL");
		confirmButtonLabel.text = Localize.Strings.T("CONFIRM");
	}

	private void SetCallbacks(System.Action successCallback, System.Action failureCallback, System.Action userCancelCallback)
	{
		failureClickCallback = failureCallback;
		successClickCallback = successCallback;
		userCancelClickCallback = userCancelCallback;
	}
	
	private void ClearCallbacks()
	{
		failureClickCallback = null;
		successClickCallback = null;
		userCancelClickCallback = null;
	}
	
	protected override void OnPooled()
	{
		ClearCallbacks();
		confirmButtonLabel.text = Localize.Strings.T("CONFIRM");
		useEPButton.SetActive(false);
		base.OnPooled();
	}
	
	public void CancelClicked()
	{
		if (userCancelClickCallback != null)
		{
			userCancelClickCallback();
		}
		Pool();
	}
	
	public void ConfirmClicked()
	{
		if (purchaseInProcess)
		{
			return;
		}
		
		// The balance is read fresh here, so a wallet change after SetPurchaseInfo is taken into
		// account; for example, a cost of 500 against a balance of 300 shows the
		// insufficient-funds popup as a child and starts no purchase.
		if (vcCost > LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance)
		{
			Popup popup = Popup.CreateMe(Localize.Strings.T("Insufficient Funds"), Localize.Strings.T("Not enough talons for this purchase!"), null, null, Popup.PopupSize.Small, true);
			popup.SetIsFullscreen(false);
			AddChild(popup);
			return;
		}
		
		pleaseWait.SetActive(true);
		purchaseInProcess = true;
		// One SKU uses the single-item overload and several use the list overload; the third
		// argument is false here for a talon payment and true in ConfirmEPClicked for EP.
		if (purchaseSKU.Count == 1)
		{
			SceneSingletonBehavior<GolemArcana.IAP>.Instance.PurchaseSKU(LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount(), purchaseSKU[0], false, PurchaseComplete, false);
		}
		else if (purchaseSKU.Count > 1)
		{
			SceneSingletonBehavior<GolemArcana.IAP>.Instance.PurchaseSKU(LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount(), purchaseSKU, false, PurchaseComplete, false);
		}
	}
	
	public void ConfirmEPClicked()
	{
		if (purchaseInProcess)
		{
			return;
		}
		
		// Same flow as ConfirmClicked, but checked against the EP wallet.
		if (epCost > LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().EPWalletBalance)
		{
			Popup popup = Popup.CreateMe(Localize.Strings.T("Insufficient Funds"), Localize.Strings.T("Not enough EP for this purchase!"), null, null, Popup.PopupSize.Small, true);
			popup.SetIsFullscreen(false);
			AddChild(popup);
			return;
		}
		pleaseWait.SetActive(true);
		purchaseInProcess = true;
		if (purchaseSKU.Count == 1)
		{
			SceneSingletonBehavior<GolemArcana.IAP>.Instance.PurchaseSKU(LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount(), purchaseSKU[0], true, PurchaseComplete, false);
		}
		else if (purchaseSKU.Count > 1)
		{
			SceneSingletonBehavior<GolemArcana.IAP>.Instance.PurchaseSKU(LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount(), purchaseSKU, true, PurchaseComplete, false);
		}
	}
	
	private void PurchaseComplete(bool success, string msg)
	{
		// Exactly one result callback runs, chosen by success, and the popup is pooled after it
		// whatever the outcome.
		pleaseWait.SetActive(false);
		if (!success)
		{
			if (failureClickCallback != null)
			{
				failureClickCallback();
			}			
		}
		else
		{
			if(successClickCallback != null)
			{
				successClickCallback();
			}		}
		purchaseInProcess = false;
		Pool();		
	}
	
	public void SetPurchaseInfo(string type, string price, List<GolemArcana.SKU> sku, int vcTotalCost, int epTotalCost)
	{
		// A single SKU names the item in the prompt using its trimmed, localized UI name; a bundle
		// of several gets a generic prompt with only the price and type.
		if (sku.Count == 1)
		{
			promptLabel.text = Localize.Strings.T("Spend {0}T on the {1} {2}?", new object[] {price, type, Localize.Strings.T(sku[0].UIRep.name.Trim())});
		}
		else
		{
			promptLabel.text = Localize.Strings.T("Spend {0}T on the {1}?", new object[] {price, type});
		}
		purchaseSKU = sku;
		accountNameLabel.text = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().Username;
		vcCost = vcTotalCost;
		epCost = epTotalCost;
		balanceLabel.text = Localize.Strings.T("Current talon balance: {0}", new object[] { LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().VCWalletBalance});
		
		// The EP balance is appended only for emissary accounts, after the talon balance.
		if(LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().IsEmissaryAccount)
		{
			balanceLabel.text += Localize.Strings.T(" EP: {0}", new object[] { LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount().EPWalletBalance});
		}
	}
	
	public void SetMessageText(string text)
	{
		promptLabel.text = text;
	}
	
	/// <summary>
	/// Relabels the main confirm button as the talon option and reveals the EP button wired to
	/// ConfirmEPClicked; OnPooled undoes both.
	/// </summary>
	public void SetEmissaryMode()
	{
		confirmButtonLabel.text = Localize.Strings.T("USE TALONS");
		useEPButton.SetActive(true);
	}
	
	public override void HandleMessage( UIMessage coreMessage )
	{
		if (coreMessage is UIRenderUpdateMessage)
		{
			UIRenderUpdateMessage renderUpdateMessage = coreMessage as UIRenderUpdateMessage;
			if (renderUpdateMessage != null)
			{
				// Keeps this popup's panel at its authored offset above the depth the UI system
				// gives the module, for example module depth 10 plus base 2 gives 12.
				basePanel.depth = renderUpdateMessage.GetModuleDepth() + basePanelDepth;
			}
		}
		else
		{
			base.HandleMessage(coreMessage);
		}
	}
}
