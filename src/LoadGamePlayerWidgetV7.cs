/*
 * A player slot on the load-game screen that shows whether that player is signed in. SetData
 * stores the player's saved state and calls LogIn. LogIn decides whether a login is still needed
 * and switches the labels, ready markers and button to match. Clicking the enabled button opens
 * the sign-in module for this slot.
 */
using UnityEngine;
using GolemArcana;

public class LoadGamePlayerWidgetV7 : UIModuleWidget
{

    public string AccountId { get; private set; }
    [SerializeField]
    private UISprite shieldSprite;
    [SerializeField]
    private UILabel usernameLabel;
    [SerializeField]
    private UILabel armyInfoLabel;
    [SerializeField]
    private UIButton button;
    [SerializeField]
    private GameObject readyAnchor;
    [SerializeField]
    private GameObject notReadyAnchor;

    private Account account;
    private int playerIdx;
    private string playerName;
    private int vp, vpLimit;

    private bool requiresLogin = false;
    public bool WaitingForLogin { get { return requiresLogin; } }

    public void SetData(Account account, PlayerState vpState, int playerIdx)
    {
        this.account = account;
        this.playerIdx = playerIdx;
        AccountId = vpState.accountId;
        playerName = vpState.playerName;
        vp = vpState.vp;
        vpLimit = vpState.vpLimit;

        this.shieldSprite.color = GolemUtils.GetColorForFaction(vpState.faction);

        LogIn(account);
    }

	public void LogIn(Account account)
    {
        // A login is needed only when no account is given and the saved player is not "Guest".
        requiresLogin = account == null && AccountId != "Guest";
        if (account != null)
        {
            usernameLabel.text = account.Username;
            // Shows victory points against the limit. For example, vp 3 and vpLimit 10 give
            // "3/10".
            armyInfoLabel.text = vp + "/" + vpLimit;
        }
        else
        {
            usernameLabel.text = playerName;
            armyInfoLabel.text = requiresLogin ? Localize.Strings.T("Please Login") : Localize.Strings.T("Guest");
        }

        readyAnchor.SetActive(!requiresLogin);
        notReadyAnchor.SetActive(requiresLogin);
        // The button is enabled only while a login is pending, so ready slots cannot be clicked.
        button.isEnabled = requiresLogin;
    }

    public void OnClicked()
    {
        Account primary = AccountManager.Instance.GetPrimaryAccount();
        // Slot 0 with a primary account already signed in first asks for confirmation. That
        // account is signed out before the sign-in screen opens, and cancelling leaves everything
        // unchanged.
        if (playerIdx == 0 && primary != null)
        {
            Popup.ShowPopup(ParentUIModule, Localize.Strings.T("WARNING"), Localize.Strings.T("This will log out the current primary account"), delegate ()
            {
                AccountManager.Instance.SignOut(primary);
                ShowLogin();
            }, delegate ()
            {
                //do nothing
            });
        }
        else
        {
            ShowLogin();
        }
    }

    private void ShowLogin()
    {
        AccountSignInModuleV7 accountSignInModule = AccountSignInModuleV7.CreateMe();
        // The stored account, this device's network GUID and the slot index are passed to the
        // sign-in module.
        accountSignInModule.Initialize(this.account, Network.player.guid, playerIdx, false);
        ParentUIModule.AddChild(accountSignInModule);
    }
}
