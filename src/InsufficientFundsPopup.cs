/*
 * A popup with cancel and confirm buttons. CreateMe stores the caller's callbacks, and each button
 * runs its callback before pooling the popup. Awake localizes the button labels, SetBalanceInfo
 * fills the balance and account name, and render update messages restack the panel depth.
 */
using UnityEngine;
using System;
using GolemArcana;

public class InsufficientFundsPopup : UIModule 
{
    #region Set In Prefab

	[SerializeField] UILabel cancelButtonLabel = null;
	[SerializeField] UILabel confirmButtonLabel = null;
	[SerializeField] UILabel balanceLabel;
	[SerializeField] UILabel accountNameLabel;

	#endregion
    
    UIPanel basePanel = null;
    /// <summary>
    /// The prefab's own depth, read once in Awake. Each render update sets depth to module depth
    /// plus this value, so repeated updates never accumulate; for example, a base of 5 and a module
    /// depth of 20 give 25.
    /// </summary>
    int basePanelDepth = 0;
    
    System.Action cancelClickCallback = null;
    System.Action confirmClickCallback = null;
    
    private static string prefab = "UIPrefabs/InsufficientFundsPopup";
    public static InsufficientFundsPopup CreateMe(System.Action confirmCallback, System.Action cancelCallback)
    {
          InsufficientFundsPopup retModule = GetModuleByType<InsufficientFundsPopup>(prefab);
          retModule.SetCallbacks(confirmCallback, cancelCallback);
          return retModule;
    }

    void Awake()
    {
        basePanel = GetComponent<UIPanel>();
        basePanelDepth = basePanel.depth;
	    cancelButtonLabel.text = Localize.Strings.T("NOT NOW");
	    confirmButtonLabel.text = Localize.Strings.T("YES");
    }

    void SetCallbacks(System.Action confirmCallback, System.Action cancelCallback)
    {
        cancelClickCallback = cancelCallback;
        confirmClickCallback = confirmCallback;
    }
    
    void ClearCallbacks()
    {
        cancelClickCallback = null;
        confirmClickCallback = null;
    }

    /// <summary>
    /// Clearing the callbacks on pooling keeps a reused popup from running an earlier caller's
    /// actions.
    /// </summary>
    protected override void OnPooled()
    {
        ClearCallbacks();
        base.OnPooled();
    }

    #region Public api
    
    /// <summary>
    /// The callback runs before Pool, which is when OnPooled clears it. A null callback just pools
    /// the popup.
    /// </summary>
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

	public void SetBalanceInfo(string balance)
	{
		// The balance string is substituted into the localized template as given.
		balanceLabel.text = Localize.Strings.T("You have {0} Talons.", balance);
		accountNameLabel.text = AccountManager.Instance.GetPrimaryAccount().Username;
    }

    #endregion  Public api

    public override void HandleMessage(UIMessage coreMessage)
    {
        if (coreMessage is UIRenderUpdateMessage)
        {
            UIRenderUpdateMessage renderUpdateMessage = coreMessage as UIRenderUpdateMessage;
            if (renderUpdateMessage != null)
            {
                basePanel.depth = renderUpdateMessage.GetModuleDepth() + basePanelDepth;
            }
        }
        else
        {
            base.HandleMessage(coreMessage);
        }
    }
}
