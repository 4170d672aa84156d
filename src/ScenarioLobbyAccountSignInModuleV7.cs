/*
 * Runs a multi-page popup that assigns an account to one army slot in a scenario lobby. Each
 * SUB_STATES value above NONE indexes a GameObject in AccountPages. SetCurrentPage shows that
 * page, fills in its localized text, and pushes the previous state onto a stack that CloseClicked
 * pops to go back. The confirm handlers either deploy a PlayerPositionMessage through UIManager
 * and pool the module, or open a ScenarioLobbyAccountJobWaitingV7 child whose OK handler for
 * success pools this module. ConfirmQRImport instead hands off to a QR code module added to the
 * parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScenarioLobbyAccountSignInModuleV7 : UIModule
{
    public enum SUB_STATES
    {
        NONE = -1,
        PLAYER_ACCOUNT_CHOICE,
        GUEST_ACCOUNT,
        LOG_IN_OTHER_ACCOUNT,
        QR_SCAN_WAIT,
        FORGOT_PASSWORD
    }

    /// <summary>
    /// Only used to choose the starting page and in log output.
    /// </summary>
    private Account currentAccount;

    /// <summary>
    /// Holds one page per SUB_STATES value, indexed by the enum's integer. NONE is -1 and matches
    /// no index, so it hides every page.
    /// </summary>
    [SerializeField]
    private GameObject[] AccountPages;

    [SerializeField]
    private GameObject inviteButton;

    [SerializeField]
    private UILabel invitationLabel;

    [SerializeField]
    private GameObject listItemPrefab;

    [SerializeField]
    private GameObject usePrimaryAccountButton;

    [SerializeField]
    private GameObject useGuestAccountButton;

    [SerializeField]
    private UILabel usePrimaryAccountText;

    [SerializeField]
    private UILabel useGuestAccountText;

    [SerializeField]
    private UILabel loginToOtherAccountText;

    [SerializeField]
    private UILabel scanCodeButtonText;

    [SerializeField]
    private UILabel guestTitleLabel;

    [SerializeField]
    private UIInput InputFieldGuestName;

    [SerializeField]
    private UILabel doneButtonText;

    [SerializeField]
    private UILabel guestInstructionsLabel;

    [SerializeField]
    private UILabel guestBackButtonText;

    [SerializeField]
    private UILabel loginTitleLabel;

    [SerializeField]
    private UIInput InputFieldUserName;

    [SerializeField]
    private UIInput InputFieldPassword;

    [SerializeField]
    private UILabel loginButtonText;

    [SerializeField]
    private UILabel forgotButtonText;

    [SerializeField]
    private UILabel loginBackButtonText;

    [SerializeField]
    private UILabel forgotTitleLabel;

    [SerializeField]
    private UIInput InputFieldForgotPassword;

    [SerializeField]
    private UILabel forgotInstructionsText;

    [SerializeField]
    private UILabel requestButtonText;

    [SerializeField]
    private UILabel forgotBackButtonText;

    /// <summary>
    /// "-1" means no player ID has been assigned yet. In that case ConfirmSignInLocalClicked asks
    /// ServerManager for the next local ID, and OnPooled restores this value.
    /// </summary>
    private string playerId = "-1";

    /// <summary>
    /// Zero-based slot index. It is shown to the user plus one, as in the default guest name.
    /// </summary>
    private int armyIndex = -1;

    private string scenarioName;

    private int numberOfArmies;

    private IEnumerable<string> unavailableIDs;

    /// <summary>
    /// Run by CloseClicked and CancelClicked before pooling. The confirm paths do not run it.
    /// </summary>
    private System.Action closeCallback;

    /// <summary>
    /// Localized once when the field is initialized and passed to the QR code module in
    /// ConfirmQRImport. scanCodeSummaryText takes the one-based player number as {0}.
    /// </summary>
    private string headerText = Localize.Strings.T("GAME CODE");

    private string imageText = Localize.Strings.T("Player Joining scans");

    private string scanCodeSummaryText = Localize.Strings.T("Have Player {0} scan the following GAME QR CODE using the BATTLE > JOIN option from the Main Menu on their device.");

    private List<string> pushNotificationUsers = new List<string>();

    private Hashtable userHash = new Hashtable();

    /// <summary>
    /// History for Back navigation. SetCurrentPage pushes the outgoing state, and CloseClicked pops
    /// it.
    /// </summary>
    private Stack<SUB_STATES> subStateStack = new Stack<SUB_STATES>();

    /// <summary>
    /// The page currently shown. It is passed to the job waiting module so that module can choose
    /// its header and which job to poll.
    /// </summary>
    private SUB_STATES subState = SUB_STATES.NONE;

    /// <summary>
    /// Set by SetPlayerInvitationData. ConfirmQRImport shows an error popup instead of proceeding
    /// while it is null.
    /// </summary>
    private QRCodeScenarioInvite scenarioInvite;

    private static string prefabName = "UIPrefabs/ScenarioLobbyAccountSignInModuleV7";

    public static ScenarioLobbyAccountSignInModuleV7 CreateMe()
    {
        return UIModule.GetModuleByType<ScenarioLobbyAccountSignInModuleV7>(ScenarioLobbyAccountSignInModuleV7.prefabName);
    }

    /// <summary>
    /// SetCurrentPage(NONE, false) hides every page and leaves NONE as the outgoing state. The
    /// first real page therefore pushes NONE, and Back from that page closes the module.
    /// loginLocalState can be true only when currentAccount is null, so the branch below opens the
    /// login page exactly when there is no current account and the account choice page otherwise.
    /// </summary>
    public void Initialize(Account currentAccount, string playerId, int armyIndex, bool checkForLocalAccount, int numArmies, string scenarioName, IEnumerable<string> unavailableIDs = null, System.Action closeCallback = null)
    {
        SetCurrentPage(SUB_STATES.NONE, false);
        this.currentAccount = currentAccount;
        this.playerId = playerId;
        this.armyIndex = armyIndex;
        numberOfArmies = numArmies;
        this.scenarioName = scenarioName;
        SetAllInputFieldsToEmpty();
        bool loginLocalState = checkForLocalAccount && currentAccount == null;
        this.unavailableIDs = unavailableIDs;
        this.closeCallback = closeCallback;
        log.Debug("Initializing SignIn Module for player: " + currentAccount + ", playerid: " + playerId + ", armyindex: " + armyIndex);
        if (currentAccount != null)
        {
            log.Debug("SignIn Module has current account: " + currentAccount.Username);
        }
        if (loginLocalState || currentAccount == null)
        {
            GoToPageLogInToExisitingAccount();
        }
        else
        {
            GoToPagePlayerAccountChoice();
        }
        SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
    }

    /// <summary>
    /// shouldPush is false when CloseClicked goes back or Initialize hides everything, so going
    /// back does not record the page being left. Example: opening login and then forgot password
    /// leaves the stack as NONE, LOG_IN_OTHER_ACCOUNT. Back pops LOG_IN_OTHER_ACCOUNT and shows it,
    /// and a second Back finds NONE and closes.
    /// </summary>
    private void SetCurrentPage(SUB_STATES newState, bool shouldPush = true)
    {
        if (shouldPush)
        {
            subStateStack.Push(subState);
        }
        subState = newState;
        for (int i = 0; i < AccountPages.Length; i++)
        {
            AccountPages[i].SetActive((int)subState == i);
        }
        // The choice and guest cases return before the SetAllInputFieldsToEmpty call at the end,
        // so the prefilled guest name survives. The other cases fall through and clear all four
        // inputs.
        switch (newState)
        {
            case SUB_STATES.PLAYER_ACCOUNT_CHOICE:
                {
                    Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
                    string username = (primaryAccount != null) ? primaryAccount.Username : string.Empty;
                    usePrimaryAccountText.text = Localize.Strings.T("USE ") + username;
                    useGuestAccountText.text = Localize.Strings.T("GUEST of ") + username;
                    loginButtonText.text = Localize.Strings.T("LOGIN to your account");
                    scanCodeButtonText.text = Localize.Strings.T("QR IMPORT");
                    return;
                }
            case SUB_STATES.GUEST_ACCOUNT:
                guestTitleLabel.text = Localize.Strings.T("ENTER GUEST NAME");
                // Prefills a one-based default, so armyIndex 0 gives "Guest 1".
                InputFieldGuestName.value = Localize.Strings.T("Guest ") + (armyIndex + 1);
                InputFieldGuestName.defaultText = Localize.Strings.T("Guest ") + (armyIndex + 1);
                doneButtonText.text = Localize.Strings.T("DONE");
                guestBackButtonText.text = Localize.Strings.T("BACK");
                guestInstructionsLabel.text = Localize.Strings.T("You can play as a guest to share this account's armies. Data for this guest will not be saved or tracked for Living World play. Download the Golem Arcana App on your device and sign up to create your own account and personalized armies!");
                return;
            case SUB_STATES.LOG_IN_OTHER_ACCOUNT:
                loginTitleLabel.text = Localize.Strings.T("LOG IN TO IMPORT YOUR ARMIES");
                InputFieldUserName.defaultText = Localize.Strings.T("Username");
                InputFieldPassword.defaultText = Localize.Strings.T("Password");
                loginButtonText.text = Localize.Strings.T("LOG IN");
                forgotButtonText.text = Localize.Strings.T("FORGOT PASSWORD?");
                loginBackButtonText.text = Localize.Strings.T("BACK");
                break;
            case SUB_STATES.QR_SCAN_WAIT:
                break;
            case SUB_STATES.FORGOT_PASSWORD:
                forgotTitleLabel.text = Localize.Strings.T("RESET PASSWORD");
                InputFieldForgotPassword.defaultText = Localize.Strings.T("E-Mail Address");
                forgotInstructionsText.text = Localize.Strings.T("ENTER THE EMAIL ADDRESS ASSOCIATED WITH YOUR ACCOUNT TO REQUEST A PASSWORD RESET.");
                requestButtonText.text = Localize.Strings.T("REQUEST PASSWORD RESET");
                forgotBackButtonText.text = Localize.Strings.T("BACK");
                break;
        }
        SetAllInputFieldsToEmpty();
    }

    private void GoToPagePlayerAccountChoice()
    {
        // Exactly one of the primary and guest buttons ends up active. The primary option is
        // hidden when there is no primary account or its ID appears in unavailableIDs, and the
        // guest option takes its place. The label set here replaces the text SetCurrentPage wrote.
        SetCurrentPage(SUB_STATES.PLAYER_ACCOUNT_CHOICE);
        Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
        bool hasPrimaryAccount = primaryAccount != null;
        bool shouldShowPrimaryAccountOption = true;
        if (hasPrimaryAccount && unavailableIDs != null)
        {
            foreach (string unavailableID in unavailableIDs)
            {
                if (unavailableID == primaryAccount.ID)
                {
                    shouldShowPrimaryAccountOption = false;
                    break;
                }
            }
        }
        if (hasPrimaryAccount && shouldShowPrimaryAccountOption)
        {
            usePrimaryAccountText.text = Localize.Strings.T("USE: {0}", primaryAccount.Username);
            usePrimaryAccountButton.SetActive(true);
            useGuestAccountButton.SetActive(false);
        }
        else
        {
            usePrimaryAccountButton.SetActive(false);
            useGuestAccountButton.SetActive(true);
        }
    }

    private void GoToPageUseGuest()
    {
        SetCurrentPage(SUB_STATES.GUEST_ACCOUNT);
    }

    private void GoToPageLogInToExisitingAccount()
    {
        SetCurrentPage(SUB_STATES.LOG_IN_OTHER_ACCOUNT);
        SetAllInputFieldsToEmpty();
    }

    private void GoToPageQRScanWait()
    {
        SetCurrentPage(SUB_STATES.QR_SCAN_WAIT);
    }

    private void GoToPageForgotPassword()
    {
        SetCurrentPage(SUB_STATES.FORGOT_PASSWORD);
        SetAllInputFieldsToEmpty();
    }

    private void SetAllInputFieldsToEmpty()
    {
        InputFieldForgotPassword.value = string.Empty;
        InputFieldGuestName.value = string.Empty;
        InputFieldPassword.value = string.Empty;
        InputFieldUserName.value = string.Empty;
    }

    /// <summary>
    /// Besides changing page, also deploys a canceled_position text message through UIManager.
    /// </summary>
    public void GoToPlayerAccountChoiceClicked()
    {
        GoToPagePlayerAccountChoice();
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("canceled_position"));
    }

    public void GotoLogIntoExisitingAccountClicked()
    {
        GoToPageLogInToExisitingAccount();
    }

    public void GotoGuestAccountClicked()
    {
        GoToPageUseGuest();
    }

    public void GoToQRScanWaitClicked()
    {
        GoToPageQRScanWait();
    }

    public void GotoForgotPasswordClicked()
    {
        GoToPageForgotPassword();
    }

    /// <summary>
    /// Acts as Back. When the history is empty or its top is NONE, the module is on its first page,
    /// so closeCallback runs and the module pools. Otherwise the previous page is popped and shown
    /// without pushing.
    /// </summary>
    public void CloseClicked()
    {
        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
        if (subStateStack.Count < 1 || subStateStack.Peek() == SUB_STATES.NONE)
        {
            if (closeCallback != null)
            {
                closeCallback();
            }
            Pool();
        }
        else
        {
            SUB_STATES newState = subStateStack.Pop();
            SetCurrentPage(newState, false);
        }
    }

    /// <summary>
    /// Closes at once, whatever the page history holds.
    /// </summary>
    public void CancelClicked()
    {
        if (closeCallback != null)
        {
            closeCallback();
        }
        Pool();
    }

    /// <summary>
    /// An empty name is refused with a child popup, and the module stays open. A playerId still at
    /// "-1" is replaced with ServerManager's next local ID before the guest is placed in
    /// armyIndex's slot.
    /// </summary>
    public void ConfirmSignInLocalClicked()
    {
        string value = InputFieldGuestName.value;
        if (string.IsNullOrEmpty(value))
        {
            log.Warn("ConfirmSignInLocalClicked playername is empty!");
            AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Add Player"), Localize.Strings.T("Guest Username cannot be empty."), null, null, Popup.PopupSize.Small));
        }
        else
        {
            playerId = ((playerId == "-1") ? ServerManager.GetNextLocalPlayerID() : playerId);
            LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage("Guest", playerId, value, armyIndex, PlayerPositionMessage.State.SELECT));
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            Pool();
        }
    }

    /// <summary>
    /// Places the primary account in the slot, using this device's network GUID as the player ID.
    /// GoToPagePlayerAccountChoice activates usePrimaryAccountButton only when a primary account
    /// exists.
    /// </summary>
    public void ConfirmUsePrimaryAccountClicked()
    {
        Account primaryAccount = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(primaryAccount.ID, Network.player.guid, primaryAccount.Username, armyIndex, PlayerPositionMessage.State.SELECT));
        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
        Pool();
    }

    /// <summary>
    /// Has three outcomes. Missing fields open a popup with one line per missing field, so two
    /// empty fields give two lines. A username that AccountManager reports as already logged in
    /// goes straight into the slot, and the module pools. Otherwise SignIn starts an AccountManager
    /// job and a waiting module is added as a child, given the current page, while this module
    /// stays open behind it.
    /// </summary>
    public void ConfirmSignIntoExistingClicked()
    {
        bool username_Empty = string.IsNullOrEmpty(InputFieldUserName.value);
        bool password_Empty = string.IsNullOrEmpty(InputFieldPassword.value);
        if (username_Empty || password_Empty)
        {
            log.Warn("ConfirmSignIntoExistingClicked username/password is empty!");
            string message = (username_Empty ? Localize.Strings.T("Must enter a Username\n") : string.Empty) + (password_Empty ? Localize.Strings.T("Must enter a Password\n") : string.Empty);
            AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Log In"), message, null, null, Popup.PopupSize.Small));
        }
        else if (LazySingletonBehavior<AccountManager>.Instance.AlreadyLoggedIn(InputFieldUserName.value))
        {
            Account accountByUserName = LazySingletonBehavior<AccountManager>.Instance.GetAccountByUserName(InputFieldUserName.value);
            LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(accountByUserName.ID, Network.player.guid, accountByUserName.Username, armyIndex, PlayerPositionMessage.State.SELECT));
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            Pool();
        }
        else
        {
            LazySingletonBehavior<AccountManager>.Instance.SignIn(InputFieldUserName.value, InputFieldPassword.value);
            UIModule uIModule = ScenarioLobbyAccountJobWaitingV7.CreateMe(this, subState);
            AddChild(uIModule);
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
        }
    }

    /// <summary>
    /// An empty email only logs a warning and shows no popup. Otherwise the email goes to the
    /// waiting module, which starts a ForgotPasswordJob with it only when the subState passed is
    /// FORGOT_PASSWORD.
    /// </summary>
    public void ConfirmForgotPasswordRequestClicked()
    {
        if (string.IsNullOrEmpty(InputFieldForgotPassword.value))
        {
            log.Warn("ConfirmForgotPasswordRequestClicked email is empty!");
            return;
        }

        UIModule uIModule = ScenarioLobbyAccountJobWaitingV7.CreateMe(this, subState, InputFieldForgotPassword.value);
        AddChild(uIModule);
        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
    }

    public void SetPlayerInvitationData(QRCodeScenarioInvite scenarioInvite)
    {
        this.scenarioInvite = scenarioInvite;
    }

    /// <summary>
    /// Needs SetPlayerInvitationData to have been called first; without an invite, a child popup
    /// reports the failure. Otherwise the slot is claimed from the invite, and a QR code module is
    /// added to TreeParent rather than to this module. realParent is captured so the callbacks can
    /// add popups there later. The summary shows PlayerPosition plus one, so position 2 reads as
    /// Player 3.
    /// </summary>
    public void ConfirmQRImport()
    {
        if (scenarioInvite == null)
        {
            AddChild(Popup.CreateMe(Localize.Strings.T("UNABLE TO INVITE"), Localize.Strings.T("UNABLE TO INVITE PEOPLE TO PLAY WITH CODES RIGHT NOW"), null, null, Popup.PopupSize.Small));
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            int playerPosition = scenarioInvite.PlayerPosition;
            LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(scenarioInvite, Network.player.guid));
            UIModule realParent = TreeParent;
            QRCodeGeneratorModule qRCodeGeneratorModule = QRCodeGeneratorModule.CreateMe();
            realParent.AddChild(qRCodeGeneratorModule);
            qRCodeGeneratorModule.Initialize(3, scenarioInvite.ToCompactData(), headerText, string.Format(scanCodeSummaryText, playerPosition + 1), imageText, true, false);
            // Cancelling returns to the account choice page and deploys a DESELECT for the same
            // position, with empty IDs and a "-1" player ID.
            qRCodeGeneratorModule.SetCancelledCallback(delegate
            {
                GoToPagePlayerAccountChoice();
                LazySingletonBehavior<UIManager>.Instance.DeployMessage(new PlayerPositionMessage(string.Empty, "-1", string.Empty, scenarioInvite.PlayerPosition, PlayerPositionMessage.State.DESELECT));
            });
            qRCodeGeneratorModule.SetDoneCallback(delegate
            {
                SimpleColorPopup module = SimpleColorPopup.CreateMe(null, SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR, Localize.Strings.T("Invitation Handoff Complete!"),
                                Localize.Strings.T("The person you invited will present you with a join code once they're ready. You can scan their code by selecting the Player Slot you invited them to use."));
                realParent.AddChild(module);
            });
        }
    }

    /// <summary>
    /// Only deploys qr_scan_pressed. This module neither changes page nor pools here.
    /// </summary>
    public void ConfirmCompleteQRImport()
    {
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("qr_scan_pressed"));
    }

    /// <summary>
    /// Asks for confirmation on the UIManager root rather than as a child of this module.
    /// Confirming runs GoToPlayerAccountChoiceClicked, which changes page and deploys
    /// canceled_position. The second handler does nothing.
    /// </summary>
    public void BackFromQRScanClicked()
    {
        Popup popup = Popup.CreateMe(Localize.Strings.T("CANCEL QR IMPORT?"), Localize.Strings.T("Are you sure you want to abandon this position?"), delegate
        {
            GoToPlayerAccountChoiceClicked();
        }, delegate
        {
        }, Popup.PopupSize.Small);
        LazySingletonBehavior<UIManager>.Instance.Root.AddChild(popup);
    }

    /// <summary>
    /// Clears the inputs and restores the same placeholder values the field initializers use, so a
    /// reused instance starts from them until Initialize sets new ones.
    /// </summary>
    protected override void OnPooled()
    {
        SetAllInputFieldsToEmpty();
        currentAccount = null;
        playerId = "-1";
        armyIndex = -1;
        base.OnPooled();
    }
}
