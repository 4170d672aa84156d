/*
 * Runs a pooled popup that seats a player in a game slot as a named guest, as the device's primary
 * account, or through an online account that can be logged into, created, viewed, edited or
 * recovered. Initialize picks the first page, and every page switch goes through SetCurrentPage,
 * which records the page being left on subStateStack so CloseClicked can step back until it
 * reaches NONE and pools the module. Submit handlers validate their input fields. They then either
 * deploy a PlayerPositionMessage and pool, or add a MainMenuAccountJobWaitingV6 child that is
 * given the current page, in most cases after starting an AccountManager request. OnPooled resets
 * the seat data before running the close callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AccountSignInModuleV7 : UIModule {
	/// <summary>
	/// Each value except NONE is also the index of its page in AccountPages and of its title in
	/// titleLabel, so the order must match the serialized arrays; NONE (-1) matches no page, so
	/// every page is hidden.
	/// </summary>
	public enum SUB_STATES {
		NONE = -1,
		LOG_IN_LOCAL,
		LOG_IN_ACCOUNT,
		CREATE_ACCOUNT,
		VIEW_ACCOUNT,
		EDIT_ACCOUNT,
		FORGOT_PASSWORD,
		CREATE_LOCAL_PLAYER,
	}

	private SUB_STATES subState = SUB_STATES.NONE;
	/// <summary>
	/// Holds the pages to return to: a page switch pushes the page being left, and CloseClicked
	/// pops it. Initialize does not push, so the first page it opens pushes NONE, which
	/// CloseClicked treats as the bottom.
	/// </summary>
	private Stack<SUB_STATES> subStateStack = new Stack<SUB_STATES>();

	/// <summary>
	/// "-1" means no player id is assigned to this seat yet; ConfirmSignInLocalClicked then asks
	/// ServerManager for a new local id.
	/// </summary>
	private string playerId = "-1";
	/// <summary>
	/// -1 means no army seat; any other value names the guest Guest(armyIndex + 1) and makes
	/// SetCurrentPage move the active page to x = 0.
	/// </summary>
	private int armyIndex = -1;
	private Account currentAccount;

	private bool over13AgeConfirmation = false;

	[SerializeField] private GameObject[] AccountPages;

	[SerializeField] private UIInput[] InputFieldsLocal;

	[SerializeField] private GameObject usePrimaryAccountButton;
	[SerializeField] private UILabel usePrimaryAccountText;

	[SerializeField] private UILabel scanCodeButtonText;
	[SerializeField] private UIInput[] InputFieldsLogin;

	[SerializeField] private UIInput[] InputFieldsCreateAccount;
	[SerializeField] private UILabel EULALabel;
	[SerializeField] private GameObject over13ConfirmationGameObject;
	[SerializeField] private UISprite over13_radio_Checked;
	[SerializeField] private UISprite over13_radio_Unhecked;
	[SerializeField] private GameObject emailInputGameObject;
	[SerializeField] private GameObject zipInputGameObject;

	[SerializeField] private UIInput[] InputFieldsViewAccount;

	[SerializeField] private UIInput[] InputFieldsEditAccount;

	[SerializeField] private UIInput[] InputFieldsForgotPassword;

	[SerializeField] private UILabel[] titleLabel;
	[SerializeField] private UILabel closeButtonLabel;
	[SerializeField] private UILabel userNameLabel;
	[SerializeField] private UILabel talonBalanceLabel;

	/// <summary>
	/// IDs already seated elsewhere; if the primary account's ID is among them, the local page
	/// hides the use-primary-account button.
	/// </summary>
	private IEnumerable<string> unavailableIDs;
	private Action closeCallback;

	private QRCodeScenarioInvite scenarioInvite;

	/// <summary>
	/// Texts for the QR dialog that ConfirmQRImport opens; scanCodeSummaryText takes the one-based
	/// player position.
	/// </summary>
	private string headerText = Localize.Strings.T("GAME CODE");
	private string imageText = Localize.Strings.T("Player Joining scans");
	private string scanCodeSummaryText = Localize.Strings.T("Have Player {0} scan the following GAME QR CODE using the BATTLE > JOIN option from the Main Menu on their device.");

	private static string prefabName = "UIPrefabs/AccountSignInModuleV7";
	public static AccountSignInModuleV7 CreateMe() {
		AccountSignInModuleV7 rtn = GetModuleByType<AccountSignInModuleV7>(prefabName);
		return rtn;
	}

	/// <summary>
	/// Must be called after CreateMe and before any click handler. A null currentAccount opens the
	/// local guest page when checkForLocalAccount is true and the account log-in page otherwise; a
	/// non-null account opens its view page.
	/// </summary>
	public void Initialize(Account currentAccount, string playerId, int armyIndex, bool checkForLocalAccount, IEnumerable<string> unavailableIDs = null, Action closeCallback = null) {
		// Hides every page without pushing, so whatever subState held before is not recorded as a
		// page to return to.
		SetCurrentPage(SUB_STATES.NONE, false);
		this.currentAccount = currentAccount;
		this.playerId = playerId;
		this.armyIndex = armyIndex;

		SetAllInputFieldsToEmpty();

		bool loginLocalState = checkForLocalAccount && currentAccount == null;

		this.unavailableIDs = unavailableIDs;
		this.closeCallback = closeCallback;

		log.Debug("Initializing SignIn Module for player: " + currentAccount + ", playerid: " + playerId + ", armyindex: " + armyIndex);
		if (currentAccount != null) {
			log.Debug("SignIn Module has current account: " + currentAccount.Username);
		}

		if (loginLocalState) {
			GoToPageLocalSignIn();
		} else if (currentAccount == null) {
			GoToPageLogInToExisitingAccount();
		} else {
			GoToPageViewAccount();
		}
		SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
	}

	private void SetCurrentPage(SUB_STATES newState, bool shouldPush = true) {
		if (shouldPush) {
			// The page being left is pushed even when it equals newState, so opening the same page
			// twice needs two closes to leave it.
			subStateStack.Push(subState);
		}

		subState = newState;

		// Only the page whose index equals the state stays active; for NONE no index matches.
		for (int i = 0; i < AccountPages.Length; i++) {
			AccountPages[i].SetActive(i == (int)subState);
			// When a seat is set, the shown page is moved to world x = 0 while its y and z are
			// kept.
			if ((int)subState == i && armyIndex != -1) {
				Vector3 pos = AccountPages[i].transform.position;
				pos.x = 0;
				AccountPages[i].transform.position = pos;
			}
		}

		switch (newState) {
			case SUB_STATES.LOG_IN_LOCAL:
				titleLabel[(int)newState].text = Localize.Strings.T("ADD PLAYER");

				// Prefills the guest name from the seat, e.g. armyIndex 0 gives Guest1, and uses
				// the same text as the placeholder.
				InputFieldsLocal[0].value = Localize.Strings.T("Guest{0}", (armyIndex + 1).ToString());
				InputFieldsLocal[0].defaultText = Localize.Strings.T("Guest{0}", (armyIndex + 1).ToString());
				// Returns early so the SetAllInputFieldsToEmpty call at the end does not wipe the
				// prefilled guest name.
				return;
			case SUB_STATES.LOG_IN_ACCOUNT:
				titleLabel[(int)newState].text = Localize.Strings.T("ACCOUNT LOG IN");
				break;
			case SUB_STATES.CREATE_ACCOUNT:
				titleLabel[(int)newState].text = Localize.Strings.T("CREATE ACCOUNT");
				break;
			case SUB_STATES.VIEW_ACCOUNT:
				// VIEW_ACCOUNT and EDIT_ACCOUNT read currentAccount.Username, so currentAccount
				// must be non-null before either is entered.
				titleLabel[(int)newState].text = Localize.Strings.T("ACTIVE ACCOUNT: {0}", currentAccount.Username);
				break;
			case SUB_STATES.EDIT_ACCOUNT:
				titleLabel[(int)newState].text = Localize.Strings.T("EDIT ACCOUNT: {0}", currentAccount.Username);
				break;
			case SUB_STATES.FORGOT_PASSWORD:
				titleLabel[(int)newState].text = Localize.Strings.T("FORGOT PASSWORD");
				break;
			default:
				// NONE and CREATE_LOCAL_PLAYER have no title slot of their own and write to the
				// first title label.
				titleLabel[0].text = Localize.Strings.T("MANAGE ACCOUNTS");
				break;
		}

		SetAllInputFieldsToEmpty();
	}

	#region SWITCH PAGES

	private void GoToPageLocalSignIn() {
		log.Debug("GoToLocalSignIn");
		SetCurrentPage(SUB_STATES.LOG_IN_LOCAL);

		// The use-primary-account button is shown only when a primary account exists and its ID is
		// not in unavailableIDs; a null unavailableIDs hides nothing.
		Account primaryAccount = AccountManager.Instance.GetPrimaryAccount();
		bool hasPrimaryAccount = (primaryAccount != null);
		bool shouldShowPrimaryAccountOption = true;
		if (hasPrimaryAccount && unavailableIDs != null) {
			foreach (var id in unavailableIDs) {
				if (id == primaryAccount.ID) {
					shouldShowPrimaryAccountOption = false;
					break;
				}
			}
		}

		if (hasPrimaryAccount && shouldShowPrimaryAccountOption) {
			usePrimaryAccountText.text = Localize.Strings.T("USE: {0}", primaryAccount.Username);
			usePrimaryAccountButton.SetActive(true);
		}
		else {
			usePrimaryAccountButton.SetActive(false);
		}
	}

	private void GoToPageViewAccount() {
		log.Debug("GoToPageViewAccount");
		SetCurrentPage(SUB_STATES.VIEW_ACCOUNT);

		// These labels read the seat's account, currentAccount.
		userNameLabel.text = Localize.Strings.T("ACCOUNT: {0}", currentAccount.Username);
		talonBalanceLabel.text = Localize.Strings.T("TALON BALANCE: {0}", currentAccount.VCWalletBalance.ToString());

		SetAllInputFieldsToEmpty();
	}

	private void GoToPageEditAccount() {
		log.Debug("GoToEditAccount");
		SetCurrentPage(SUB_STATES.EDIT_ACCOUNT);
		SetAllInputFieldsToEmpty();
		// Email and zip are filled after the clear so they survive it; the password fields start
		// empty.
		InputFieldsEditAccount[3].value = currentAccount.Email;
		InputFieldsEditAccount[4].value = currentAccount.Zipcode;
	}

	private void GoToPageCreateAccount() {
		SetCurrentPage(SUB_STATES.CREATE_ACCOUNT);
		SetAllInputFieldsToEmpty();
	}

	private void GoToPageLogInToExisitingAccount() {
		SetCurrentPage(SUB_STATES.LOG_IN_ACCOUNT);
		SetAllInputFieldsToEmpty();
	}

	private void GoToPageForgotPassword() {
		SetCurrentPage(SUB_STATES.FORGOT_PASSWORD);
		SetAllInputFieldsToEmpty();
	}

	#endregion

	/// <summary>
	/// Clears the input fields on every page, not only the visible one, and unchecks the over-13
	/// box, so a page switch never carries typed values or the age confirmation over.
	/// </summary>
	private void SetAllInputFieldsToEmpty() {
		foreach (UIInput input in InputFieldsLocal) {
			ResetInputField(input);
		}

		foreach (UIInput input in InputFieldsLogin) {
			ResetInputField(input);
		}

		foreach (UIInput input in InputFieldsCreateAccount) {
			ResetInputField(input);
		}

		foreach (UIInput input in InputFieldsViewAccount) {
			ResetInputField(input);
		}

		foreach (UIInput input in InputFieldsEditAccount) {
			ResetInputField(input);
		}

		foreach (UIInput input in InputFieldsForgotPassword) {
			ResetInputField(input);
		}

		over13AgeConfirmation = false;
		SetOver13CheckboxState(over13AgeConfirmation);
	}

	private void ResetInputField(UIInput input) {
		input.value = string.Empty;
	}

	#region SIGN IN LOCAL

	public void GotoLoginLocalClicked() {
		GoToPageLocalSignIn();
	}

	#endregion

	#region SIGN IN ACCOUNT

	public void GotoLogIntoExisitingAccountClicked() {
		log.Debug("LogInToExisitingAccountClicked");
		GoToPageLogInToExisitingAccount();
	}

	#endregion

	#region CREATE ACCOUNT

	public void GotoCreateAccountClicked() {
		log.Debug("GotoCreateAccountClicked");
		GoToPageCreateAccount();
	}

	#endregion

	#region EDIT ACCOUNT
	public void GotoEditAccountClicked() {
		log.Debug("GotoEditAccountClicked");
		GoToPageEditAccount();
	}

	#endregion

	#region FORGOT PASSWORD

	public void GotoForgotPasswordClicked() {
		// Forgot password is reachable only from the account log-in page; in any other state the
		// click is logged and ignored.
		if (subState == SUB_STATES.LOG_IN_ACCOUNT) {
			GoToPageForgotPassword();
		}
		else {
			log.Error("Forgot Password clicked in an invalid state! " + subState);
		}
	}

	#endregion

	#region NAVIGATION

	public void CloseClicked() {
		SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
		// Pools the module when there is nothing to go back to, meaning the stack is empty or its
		// top is the NONE pushed by the first page. Otherwise it shows the previous page without
		// pushing, so going back never grows the stack.
		if (subStateStack.Count < 1 || subStateStack.Peek() == SUB_STATES.NONE) {
			Pool();
		}
		else {
			SUB_STATES nextState = subStateStack.Pop();
			SetCurrentPage(nextState, false);
		}
	}

	/// <summary>
	/// Closes the whole popup at once, regardless of page history.
	/// </summary>
	public void CancelClicked() {
		Pool();
	}

	#endregion

	#region INPUT SUBMITS

	public void ConfirmSignInLocalClicked() {
		string localPlayerName = InputFieldsLocal[0].value;

		if (string.IsNullOrEmpty(localPlayerName)) {
			log.Warn("ConfirmSignInLocalClicked playername is empty!");
			AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Add Player"), Localize.Strings.T("Guest Username cannot be empty."), null, null, Popup.PopupSize.Small, true));
			return;
		}
		// The id sent below is the seat's playerId, or a fresh local id when none is assigned.
		playerId = (playerId == "-1") ? ServerManager.GetNextLocalPlayerID() : playerId;
		// A guest is seated with the account id "Guest" and the typed name, then the popup closes.
		UIManager.Instance.DeployMessage(new PlayerPositionMessage("Guest", playerId, localPlayerName, armyIndex, PlayerPositionMessage.State.SELECT));
		SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
		Pool();
	}

	public void ConfirmUsePrimaryAccountClicked() {
		log.Debug("ConfirmUsePrimaryAccountClicked");
		Account usePrimaryAccount = AccountManager.Instance.GetPrimaryAccount();
		// The primary account is seated under this device's network guid rather than the seat's
		// playerId; GoToPageLocalSignIn shows the button that calls this only when
		// GetPrimaryAccount returned an account.
		UIManager.Instance.DeployMessage(new PlayerPositionMessage(usePrimaryAccount.ID, Network.player.guid, usePrimaryAccount.Username, armyIndex, PlayerPositionMessage.State.SELECT));
		SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
		Pool();
	}

	public void ConfirmSignIntoExistingClicked() {
		bool username_Empty = string.IsNullOrEmpty(InputFieldsLogin[0].value);
		bool password_Empty = string.IsNullOrEmpty(InputFieldsLogin[1].value);
		// All missing values are reported in one popup, one line each; e.g. both empty gives the
		// username line followed by the password line.
		if (username_Empty || password_Empty) {
			log.Warn("ConfirmSignIntoExistingClicked username/password is empty!");
			string usernamemEmptyMessages = username_Empty ? Localize.Strings.T("Must enter a Username\n") : string.Empty;
			string passwordEmptyMessage = password_Empty ? Localize.Strings.T("Must enter a Password\n") : string.Empty;
			AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Log In"), usernamemEmptyMessages + passwordEmptyMessage, null, null, Popup.PopupSize.Small, true));
		}
		else {
			// Starts the sign-in request, then adds a waiting module that is handed the current
			// page, LOG_IN_ACCOUNT.
			AccountManager.Instance.SignIn(InputFieldsLogin[0].value, InputFieldsLogin[1].value);
			UIModule loading = MainMenuAccountJobWaitingV6.CreateMe(this, subState);
			AddChild(loading);
			SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
		}
	}

	public void ConfirmCreateAccountClicked() {
		// The age confirmation is checked before any field, and it is cleared on every page
		// switch, so it must be ticked during this visit to the page.
		if (!over13AgeConfirmation) {
			log.Warn("Age Gate check failed!");
			AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Create Account"), Localize.Strings.T("You must be over 13 to create an account. Players under 13 may only play as a Guest account (see Scenario Selection)."), null, null, Popup.PopupSize.Small, true));
			return;
		}

		bool username_Empty = string.IsNullOrEmpty(InputFieldsCreateAccount[0].value);
		bool password_Empty = string.IsNullOrEmpty(InputFieldsCreateAccount[1].value);
		// Two empty password fields count as matching, so an empty password is reported only by
		// the empty check.
		bool password_NotMatching = (InputFieldsCreateAccount[1].value != InputFieldsCreateAccount[2].value);
		if (username_Empty || password_Empty || password_NotMatching) {
			log.Warn("ConfirmCreateAccountClicked data is empty!");
			string usernamemEmptyMessages = username_Empty ? Localize.Strings.T("Must enter a Username\n") : string.Empty;
			string passwordEmptyMessage = password_Empty ? Localize.Strings.T("Must enter a Password\n") : string.Empty;
			string passwordNoMatchMessage = password_NotMatching ? "Password Confirmation did not match\n" : string.Empty;
			AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Create Account"), usernamemEmptyMessages + passwordEmptyMessage + passwordNoMatchMessage, null, null, Popup.PopupSize.Small, true));
		}
		else {
			// Field 0 is the username and field 1 the password; fields 3 and 4 go in as the second
			// and fourth arguments and are not checked here.
			AccountManager.Instance.RegisterAccount(InputFieldsCreateAccount[0].value, InputFieldsCreateAccount[3].value, InputFieldsCreateAccount[1].value, InputFieldsCreateAccount[4].value);
			UIModule loading = MainMenuAccountJobWaitingV6.CreateMe(this, subState);
			AddChild(loading);
			SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
		}
	}

	public void ConfirmEditAccountSaveClicked() {
		// The current password is required for every save, even one that changes only the zip.
		bool currentPassword_Empty = string.IsNullOrEmpty(InputFieldsEditAccount[0].value);
		if (currentPassword_Empty) {
			AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Edit Account"), Localize.Strings.T("Please enter your current password"), null, null, Popup.PopupSize.Small, true));
			return;
		}

		string currentPassword = InputFieldsEditAccount[0].value;
		string newPassword = null;
		string newEmail = null;
		string newZip = null;

		// A new password is checked only when either new-password field has text; values left
		// empty stay null and are passed to UpdateAccount as null.
		bool shouldCheckPassword = !string.IsNullOrEmpty(InputFieldsEditAccount[1].value) || !string.IsNullOrEmpty(InputFieldsEditAccount[2].value);

		if (shouldCheckPassword && (InputFieldsEditAccount[1].value != InputFieldsEditAccount[2].value)) {
			AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Edit Account"), Localize.Strings.T("Password Confirmation did not match"), null, null, Popup.PopupSize.Small, true));
			return;
		}

		if (shouldCheckPassword) {
			newPassword = InputFieldsEditAccount[1].value;
			bool isValidPassword = BackendUtilities.IsValidPasswordFormat(newPassword);
			if (!isValidPassword) {
				// The message text is BackendUtilities.LastError, read right after the failed
				// format check.
				AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Edit Account"), Localize.Strings.T("New {0}", BackendUtilities.LastError), null, null, Popup.PopupSize.Small, true));
				return;
			}
		}

		if (!string.IsNullOrEmpty(InputFieldsEditAccount[3].value)) {
			newEmail = InputFieldsEditAccount[3].value;
			bool isValidEmail = BackendUtilities.IsValidEmailFormat(newEmail);
			if (!isValidEmail) {
				AddChild(Popup.CreateMe(Localize.Strings.T("Unable to Edit Account"), BackendUtilities.LastError, null, null, Popup.PopupSize.Small, true));
				return;
			}
		}

		// The zip value is passed on without any format check.
		if (!string.IsNullOrEmpty(InputFieldsEditAccount[4].value)) {
			newZip = InputFieldsEditAccount[4].value;
		}

		AccountManager.Instance.UpdateAccount(currentAccount, currentPassword, newEmail, newPassword, newZip);

		UIModule loading = MainMenuAccountJobWaitingV6.CreateMe(this, subState);
		AddChild(loading);
		SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
	}

	public void ConfirmForgotPasswordRequestClicked() {
		bool email_IsEmpty = string.IsNullOrEmpty(InputFieldsForgotPassword[0].value);
		// An empty email only logs a warning; no popup is shown.
		if (email_IsEmpty) {
			log.Warn("ConfirmForgotPasswordRequestClicked email is empty!");
			return;
		}
		else {
			// No AccountManager call is made here; the email is handed to the waiting module
			// together with the current page.
			UIModule loading = MainMenuAccountJobWaitingV6.CreateMe(this, subState, InputFieldsForgotPassword[0].value);
			AddChild(loading);
			SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
		}
	}

	public void ConfirmSignOutClicked() {
		// Sign out is accepted only from the view page; in any other state it logs an error.
		if (subState == SUB_STATES.VIEW_ACCOUNT) {
			// The DESELECT message is built before currentAccount is cleared, since it reads the
			// account's ID and username.
			UIManager.Instance.DeployMessage(new PlayerPositionMessage(currentAccount.ID, playerId, currentAccount.Username, armyIndex, PlayerPositionMessage.State.DESELECT));
			AccountManager.Instance.SignOut(currentAccount);
			currentAccount = null;
			GotoLogIntoExisitingAccountClicked();
			// Moving to the log-in page pushed VIEW_ACCOUNT; popping it keeps CloseClicked from
			// returning to a view page whose account is now null.
			subStateStack.Pop();
		}
		else {
			log.Error("SignOut clicked in an invalid state! " + subState);
		}
	}

	#endregion

	#region QR PLAYER INVITATION / HANDOFF
	/// <summary>
	/// Must be called before ConfirmQRImport, which needs a non-null invite.
	/// </summary>
	public void SetPlayerInvitationData(QRCodeScenarioInvite scenarioInvite) {
		this.scenarioInvite = scenarioInvite;
	}

	public void ConfirmQRImport() {
		if (scenarioInvite == null) {
			Popup.CreateMe(Localize.Strings.T("UNABLE TO INVITE"), Localize.Strings.T("UNABLE TO INVITE PEOPLE TO PLAY WITH CODES RIGHT NOW"), null, null, Popup.PopupSize.Small, true);
			return;
		}

		SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);

		// Seats the invite's player under this device's network guid before the QR dialog is
		// shown.
		UIManager.Instance.DeployMessage(new PlayerPositionMessage(scenarioInvite, Network.player.guid));

		// The parent is captured because this module is pooled at the end of the method, and both
		// the new dialog and the done callback's popup are attached to that parent.
		var savedParent = TreeParent;

		var newQrDialog = QRCodeGeneratorModule.CreateMe();
		savedParent.AddChild(newQrDialog);
		// The summary shows the position as one-based, e.g. PlayerPosition 0 reads as Player 1.
		newQrDialog.Initialize(3, scenarioInvite.ToCompactData(), headerText, string.Format(scanCodeSummaryText, scenarioInvite.PlayerPosition + 1), imageText, true);
		// The cancel callback captures this local copy because OnPooled sets scenarioInvite to
		// null once Pool runs.
		var invite = scenarioInvite;
		newQrDialog.SetCancelledCallback(() => {
			// Cancelling frees the invited slot again with an empty account, a "-1" player id and
			// an empty name.
			UIManager.Instance.DeployMessage(new PlayerPositionMessage(string.Empty, "-1", string.Empty, invite.PlayerPosition, PlayerPositionMessage.State.DESELECT));
		});
		newQrDialog.SetDoneCallback(() => {
			string infoText = Localize.Strings.T("Invitation Handoff Complete!");
			string subText = Localize.Strings.T("The person you invited will present you with a join code once they're ready. You can scan their code by selecting the Player Slot you invited them to use.");
			savedParent.AddChild(SimpleColorPopup.CreateMe(null, SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR, infoText, subText));
		});

		Pool();
	}

	#endregion

	#region AGE CHECKBOX

	/// <summary>
	/// Exactly one of the two sprites is enabled at a time.
	/// </summary>
	private void SetOver13CheckboxState(bool newState) {
		over13_radio_Checked.enabled = newState;
		over13_radio_Unhecked.enabled = !newState;
	}

	public void Over13ConfirmationClicked() {
		SoundManager.PlaySound(SoundConstants.SFX_STYLUS_POSITIVE_TAP_01);
		over13AgeConfirmation = !over13AgeConfirmation;
		SetOver13CheckboxState(over13AgeConfirmation);
	}

	public void PolicyTextClicked() {
		// Looks up the link under the last NGUI hit point on the EULA label; a tap outside a link
		// gives an empty result and does nothing.
		string url = EULALabel.GetUrlAtPosition(UICamera.lastHit.point);
		if (!string.IsNullOrEmpty(url)) {
			log.Debug("URL CLICKED: " + url);
			bool isEULASection = true;
			if (isEULASection) {
				EULAHyperlinkClicked(url);
			}
			else {
				PrivacyPolicyClicked(url);
			}
		}
	}

	public void EULAHyperlinkClicked(string url) {
		SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
		Application.OpenURL(url);
	}

	public void PrivacyPolicyClicked(string url) {
		SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
		Application.OpenURL(url);
	}

	#endregion

	/// <summary>
	/// Seat data is reset before base.OnPooled, and closeCallback runs last, after the module is
	/// already cleared.
	/// </summary>
	protected override void OnPooled() {
		SetAllInputFieldsToEmpty();

		currentAccount = null;
		playerId = "-1";
		armyIndex = -1;
		over13AgeConfirmation = false;
		scenarioInvite = null;
		base.OnPooled();

		if (closeCallback != null) {
			closeCallback();
		}
	}
}
