/*
 * Shows a selector that lets a developer, alpha or beta account switch the application's
 * development state, plus a banner naming the state in use. CreateMe runs Init, which fills the
 * list from the primary account, and HandleMessage refreshes it when that account signs in or is
 * validated. HandleDevState maps a selection back to a state value. That value is applied to the
 * account, DebugModule and ContentManager at once, or by a coroutine once ContentManager allows a
 * content update, and the selector then fades out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ApplicationStateModuleV7 : UIModule {
	private const string RELEASE_VALUE = "RELEASE";
	private const string BETA_VALUE 	 = "BETA";
	private const string ALPHA_VALUE 	 = "ALPHA";
	private const string DEVELOPMENT_VALUE = "DEVELOPMENT";
	private const string MIXED_VALUE 	 = "MIXED";

	/// <summary>
	/// Values stored in DebugModule.activeDevelopmentStates for each list choice; any other stored
	/// value is shown as MIXED.
	/// </summary>
	private const int releaseState = 8;
	private const int betaState = 12;
	private const int alphaState = 14;
	private const int devState = 15;

	[SerializeField] private GameObject selectionSection;
	[SerializeField] private GameObject notificationSection;
	[SerializeField] private UIPopupList popupList;
	[SerializeField] private UILabel titleLabel;
	[SerializeField] private UILabel stateLabel;
	[SerializeField] private Collider optionsCollider;
	[SerializeField] private UIWidget mainWidget;

	/// <summary>
	/// Set before code assigns popupList.value so the OnSelectionChanged that follows skips the
	/// fade-out once; OnSelectionChanged clears it again.
	/// </summary>
	private bool cancelHide = false;

	private string releaseLocValue;
	private string betaLocValue;
	private string alphaLocValue;
	private string devLocValue;
	private string mixedLocValue;

	private static string prefab = "UIPrefabs/ApplicationStateModuleV7";
	public static ApplicationStateModuleV7 CreateMe() {
		ApplicationStateModuleV7 rtn = GetModuleByType<ApplicationStateModuleV7>(prefab);
		rtn.Init();
		return rtn;
	}

	private void Awake() {
		// If the collider is already disabled, ShowOptions returns without touching alpha or the
		// section.
		ShowOptions(false);
	}

	private void Init() {
		selectionSection.SetActive(false);
		notificationSection.SetActive(false);
		releaseLocValue = Localize.Strings.T(RELEASE_VALUE);
		betaLocValue = Localize.Strings.T(BETA_VALUE);
		alphaLocValue = Localize.Strings.T(ALPHA_VALUE);
		devLocValue = Localize.Strings.T(DEVELOPMENT_VALUE);
		mixedLocValue = Localize.Strings.T(MIXED_VALUE);
		SetOptions(AccountManager.Instance.GetPrimaryAccount());
		titleLabel.text = Localize.Strings.T("SELECT APPLICATION STATE");
		cancelHide = true;
	}

	public void ShowOptions(bool show) {
		// The collider's enabled flag serves as the shown/hidden state, so a repeated request is
		// ignored.
		if (optionsCollider.enabled == show) {
			return;
		}

		if (show) {
			mainWidget.alpha = 1.0f;
			// Stops a running fade; stopping by name works because HideSelection is started with
			// its name string.
			StopCoroutine("HideSelection");
		} else {
			mainWidget.alpha = 0.0f;
		}
		
		optionsCollider.enabled = show;
		selectionSection.SetActive(show);
	}
	#region HANDLE MESSAGES

	public override void HandleMessage(UIMessage coreMessage) {
		AccountStateChangedMessage accountMessage = coreMessage as AccountStateChangedMessage;
		if (accountMessage != null && accountMessage.IsFromAccount(AccountManager.Instance.GetPrimaryAccount())) {
			if (accountMessage.AccountState == AccountStateChangedMessage.State.SIGN_IN || accountMessage.AccountState == AccountStateChangedMessage.State.VALIDATE) {
				if (accountMessage.Account.IsDevAccount || accountMessage.Account.IsBetaAccount) {
					SetOptions(accountMessage.Account);
				}
			}
		}

		base.HandleMessage(coreMessage);
	}

	#endregion 

	private void SetOptions(Account account) {
		if (account == null) {
			notificationSection.SetActive(false);
			return;
		}
		else {
			// The banner is shown only for developer or beta accounts.
			notificationSection.SetActive(account.IsDevAccount || account.IsBetaAccount);
		}

		// Each higher tier also lists every lower choice; an account with none of the flags keeps
		// the previous list.
		if (account.IsDevAccount) {
			List<string> items = new List<string>();
			items.Add(releaseLocValue);
			items.Add(betaLocValue);
			items.Add(alphaLocValue);
			items.Add(devLocValue);
			popupList.items = items;
		}
		else if (account.IsAlphaAccount) {
			List<string> items = new List<string>();
			items.Add(releaseLocValue);
			items.Add(betaLocValue);
			items.Add(alphaLocValue);
			popupList.items = items;
		}
		else if (account.IsBetaAccount && !account.IsAlphaAccount) {
			List<string> items = new List<string>();
			items.Add(releaseLocValue);
			items.Add(betaLocValue);
			popupList.items = items;
		}
		cancelHide = true;

		// Selects the list entry for the stored state, e.g. 12 selects BETA.
		int activeState = DebugModule.activeDevelopmentStates;
		switch (activeState) {
			case releaseState: popupList.value = releaseLocValue; break;
			case betaState: popupList.value = betaLocValue; break;
			case alphaState: popupList.value = alphaLocValue; break;
			case devState: popupList.value = devLocValue; break;
			default: popupList.value = mixedLocValue; break;
		}

		HandleDevState();
	}

	public void OnSelectionChanged() {
		Account primaryAccount = AccountManager.Instance.GetPrimaryAccount();
		if (primaryAccount == null) {
		    notificationSection.SetActive(false);
		    return;
		}

		int activedState = HandleDevState();

		// When ContentManager blocks updates, ChangedDuringContentManagerBlock applies the same
		// value later, checking once per frame.
		if (ContentManager.Instance.CanDoContentUpdate(false)) {
			primaryAccount.SetDevState(activedState);
			DebugModule.activeDevelopmentStates = activedState;
			ContentManager.Instance.OnDevBitMaskChange();
		}
		else {
			StartCoroutine(ChangedDuringContentManagerBlock(activedState));
		}

		if (!cancelHide) {
			StartCoroutine("HideSelection");
		}
		cancelHide = false;
	}

	private IEnumerator ChangedDuringContentManagerBlock(int value) {
		while (!ContentManager.Instance.CanDoContentUpdate(false)) {
			yield return null;
		}

		// The primary account is re-read after the wait and skipped if null; DebugModule and
		// ContentManager are updated either way.
		Account primaryAccount = AccountManager.Instance.GetPrimaryAccount();
		if (primaryAccount != null) {
			primaryAccount.SetDevState(value);
		}
		DebugModule.activeDevelopmentStates = value;
		ContentManager.Instance.OnDevBitMaskChange();
	}

	private int HandleDevState() {
		// Starts from the stored value, so the MIXED choice returns it unchanged and leaves the
		// banner's visibility as it was.
		int active = DebugModule.activeDevelopmentStates;
		// Maps the translated list text back to the untranslated constants before comparing.
		switch (ToStateKey(popupList.value)) {
			case RELEASE_VALUE: {
				active = releaseState;
				notificationSection.SetActive(false);
				break;
			}
			case BETA_VALUE: {
				active = betaState;
				stateLabel.text = Localize.Strings.T("APPLICATION IN BETA MODE");
				notificationSection.SetActive(true);
				break;
			}
			case ALPHA_VALUE: {
				active = alphaState;
				stateLabel.text = Localize.Strings.T("APPLICATION IN ALPHA MODE");
				notificationSection.SetActive(true);
				break;
			}
			case DEVELOPMENT_VALUE: {
				active = devState;
				stateLabel.text = Localize.Strings.T("APPLICATION IN DEVELOPMENT MODE");
				notificationSection.SetActive(true);
				break;
			}
			default: {
				stateLabel.text = Localize.Strings.T("APPLICATION IN MIXED DEVELOPMENT MODE");
				break;
			}
		}

		return active;
	}

	private string ToStateKey(string value) {
		// Text matching no translated value, such as the MIXED label, is returned unchanged and
		// falls to the default case.
		if (value == releaseLocValue) return RELEASE_VALUE;
		if (value == betaLocValue) return BETA_VALUE;
		if (value == alphaLocValue) return ALPHA_VALUE;
		if (value == devLocValue) return DEVELOPMENT_VALUE;
		return value;
	}

	private IEnumerator HideSelection() {
		// Input is blocked during the half-second pause and the fade, which lowers alpha by 0.05
		// per step, about 19 steps from 1.0.
		optionsCollider.enabled = false;
		yield return new WaitForSeconds(0.5f);
		while (mainWidget.alpha > .05f) {
			mainWidget.alpha -= .05f;
			yield return new WaitForSeconds(.0025f);
		}
		// Re-enabling the collider first lets ShowOptions(false) pass its early-return check and
		// finish hiding the section.
		optionsCollider.enabled = true;
		ShowOptions(false);
	}
}
