/*
 * Asks the user to confirm a scenario purchase without performing it: each button calls the
 * matching callback given to CreateMe and then pools the popup. The prompt, account name and
 * balances are passed in as ready-made strings through SetMessageText, so the caller decides what
 * is shown and does any purchasing. SetEmissaryMode adds a separate EP button, and OnPooled clears
 * the callbacks and restores the default button state.
 */
using UnityEngine;

public class PurchaseScenarioConfirmPopup : UIModule 
{
	private static string prefab = "UIPrefabs/PurchaseScenarioConfirmPopup";

	[SerializeField] private UILabel cancelButtonLabel;
	[SerializeField] private UILabel confirmButtonLabel;
	[SerializeField] private UILabel promptLabel;
	[SerializeField] private UILabel accountNameLabel;
	[SerializeField] private UILabel balanceLabel;
	
	[SerializeField] private GameObject useEPButton;
	
	private UIPanel basePanel = null;
	/// <summary>
	/// Authored panel depth, captured once so render updates set an offset from it rather than
	/// accumulating.
	/// </summary>
	private int basePanelDepth;
	
	private System.Action cancelClickCallback = null;
	private System.Action confirmClickCallback = null;
	private System.Action useEPClickCallback = null;
	
	public static PurchaseScenarioConfirmPopup CreateMe(System.Action confirmCallback, System.Action cancelCallback, System.Action useEPCallback)
	{
		PurchaseScenarioConfirmPopup module = UIModule.GetModuleByType<PurchaseScenarioConfirmPopup>(prefab);
		module.SetCallbacks(confirmCallback, cancelCallback, useEPCallback);
		return module;
	}

	private void Awake()
	{
		basePanel = GetComponent<UIPanel>();
		basePanelDepth = basePanel.depth;
		cancelButtonLabel.text = Localize.Strings.T("CANCEL");
		confirmButtonLabel.text = Localize.Strings.T("YES");
	}
	
	public void SetMessageText(string text, string balance, string name, string epBalace)
	{
		promptLabel.text = text;
		balanceLabel.text = Localize.Strings.T("Current talon balance: {0}", new object[] { balance });
		
		// Callers pass an empty string to leave the EP balance off the label.
		if(epBalace!=string.Empty)
		{
			balanceLabel.text += Localize.Strings.T(" EP: {0}", new object[] { epBalace });
		}
		
		accountNameLabel.text = name;
	}

	private void SetCallbacks(System.Action confirmCallback, System.Action cancelCallback, System.Action useEPCallback)
	{
		cancelClickCallback = cancelCallback;
		confirmClickCallback = confirmCallback;
		useEPClickCallback = useEPCallback;
	}
	
	private void ClearCallbacks()
	{
		cancelClickCallback = null;
		confirmClickCallback = null;
		useEPClickCallback = null;
	}
	
	protected override void OnPooled()
	{
		ClearCallbacks();
		// Restores the label SetEmissaryMode may have changed and hides the EP button, so a reused
		// instance starts in talon-only mode.
		confirmButtonLabel.text = Localize.Strings.T("YES");
		useEPButton.SetActive(false);
		base.OnPooled();
	}
	
	public void CancelClicked()
	{
		if (cancelClickCallback != null)
		{
			cancelClickCallback();
		}
		Pool();
	}
	
	public void ConfirmClicked()
	{
		if (confirmClickCallback != null)
		{
			confirmClickCallback();
		}
		Pool();
	}

	public void ConfirmEPClicked()
	{
		if (useEPClickCallback != null)
		{
			useEPClickCallback();
		}
		Pool();
	}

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
				// Module depth plus the prefab's own depth keeps this panel ordered relative to
				// its module.
				basePanel.depth = renderUpdateMessage.GetModuleDepth() + basePanelDepth;
			}
		}
		else
		{
			base.HandleMessage(coreMessage);
		}
	}
}
