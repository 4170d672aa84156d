/*
 * Signs a user in over REST and then loads their account data, one step at a time inside a
 * coroutine, updating progressMessage before each step. JobRoutine checks the username and
 * password format, calls the login endpoint, reads the object ID and session token, asks the
 * GetUserGroups cloud function for test groups, and hands the ID and token to
 * BecomeActiveParseUser to make that user the current Parse user. Once authenticated it runs child
 * jobs for saved armies and events, inventory and wallet, and exposes them through properties. A
 * failed login calls a "hello" cloud function to tell a connection problem from bad credentials.
 */
using System;
using System.Collections;

using UnityEngine;

using Localize;
using Parse;

public class AccountLogInJob : BackendJob
{
	/// <summary>
	/// Public so callers can compare a finished job's Message with it; UpdateAccountJob does this
	/// to spot a wrong current password.
	/// </summary>
	public const string INVALID_LOGIN_INFORMATION_MESSAGE = "Invalid login information.";

	/// <summary>
	/// Set from the group IDs returned by GetUserGroups; all four stay false if login fails or no
	/// groups come back.
	/// </summary>
	private bool isZENVORIADev;
	private bool isBeta;
	private bool isEmissary;
	private bool isAlpha;

	private bool authenticated;

	private string displayedUsername;
	/// <summary>
	/// Lowercased copy used for every backend call, while displayedUsername keeps the caller's
	/// casing for the Username property.
	/// </summary>
	private string username;
	private string parseObjectID = string.Empty;
	private string email = string.Empty;
	private string password;
	private string zipcode;
	private string sessionToken;
	private bool requireTestChecking;
	/// <summary>
	/// When non-null the job re-verifies a known account, so the already-logged-in check and the
	/// saved-army and event sync are skipped.
	/// </summary>
	private Account associatedAccount;
	private GetSavedArmiesJob getSavedArmiesJob;
	private GetHostedEventsJob grabMyEventsJob;

	public AccountLogInJob(string user, string pass, bool requireTestingPrivileges = false)
	{
		displayedUsername = user;
		username = user.ToLower();
		password = pass;
		requireTestChecking = requireTestingPrivileges;
		canTimeOut = true;
		timeOutPeriod = 10.0f;
	}

	public AccountLogInJob(Account account, string pass, bool requireTestingPrivileges = false)
	{
		// A null account leaves the username empty, and JobRoutine hands that empty name to the
		// format check.
		string accountUsername = string.Empty;
		if (account != null)
		{
			accountUsername = account.Username;
		}
		associatedAccount = account;
		displayedUsername = accountUsername;
		username = accountUsername.ToLower();
		password = pass;
		requireTestChecking = requireTestingPrivileges;
		canTimeOut = true;
		timeOutPeriod = 10.0f;
	}

	public bool IsZENVORIADev { get { return isZENVORIADev; } }
	public bool IsBeta { get { return isBeta; } }
	public bool IsEmissary { get { return isEmissary; } }
	public bool IsAlpha { get { return isAlpha; } }
	public bool Authenticated { get { return authenticated; } }
	public string ParseObjectID { get { return parseObjectID; } }
	public string Email { get { return email; } }
	public string Zipcode { get { return zipcode; } }
	public string Username { get { return displayedUsername; } }
	public string SessionToken { get { return sessionToken; } }
	public Account AssociatedAccount { get { return associatedAccount; } }
	public GetSavedArmiesJob GetArmiesJob { get { return getSavedArmiesJob; } }
	public GetInventoryJob InventoryJob { get; private set; }
	public GetWalletJob WalletJob { get; private set; }
	public GetHostedEventsJob GrabEventsJob { get { return grabMyEventsJob; } }

	protected override void StopJob(bool didFail, string resultMessage)
	{
		// Every exit from JobRoutine goes through here, so the password is dropped after success
		// and failure alike.
		base.StopJob(didFail, resultMessage);
		// We don't want to keep our password around any more than we have to.
		password = null;
	}

	protected override IEnumerator JobRoutine(MonoBehaviour owner)
	{
		progressMessage = Localize.Strings.T("Checking Credentials");
		bool validUsernameFormat = BackendUtilities.IsValidUsernameFormat(username);
		if (!validUsernameFormat)
		{
			StopJob(true, Localize.Strings.T("Invalid Login"));
			yield break;
		}

		bool validPasswordFormat = BackendUtilities.IsValidPasswordFormat(password);
		if (!validPasswordFormat)
		{
			StopJob(true, Localize.Strings.T("Invalid Login"));
			yield break;
		}

		// Skipped when an Account is supplied, so an account that is already signed in can
		// re-authenticate, as UpdateAccountJob requires.
		if(associatedAccount == null && AccountManager.Instance.AlreadyLoggedIn(username))
		{
			StopJob(true, Localize.Strings.T("User Already Logged In"));
			yield break;
		}

		progressMessage = Localize.Strings.T("Signing In");
		WWW userLogIn = RestHelpers.WWWUserLogin(username, password);
		yield return userLogIn;

		string sessionToken = string.Empty;
		string objectId = string.Empty;

		// The && short-circuits, so the token is read only if the object ID was found; either one
		// missing leads to the failure branch below.
		bool validValue = RestHelpers.GetUserIDFromLogIn(userLogIn, out objectId) &&
			RestHelpers.GetSessionTokenFromLogIn(userLogIn, out sessionToken);

		ParseUser becomeUser = null;
		if (validValue)
		{
			progressMessage = Localize.Strings.T("Checking Testing Groups");
			WWW userGroupsRequest = RestHelpers.WWWCallCloudFunction("GetUserGroups", sessionToken);
			yield return userGroupsRequest;

			GetUserGroupsFromResult groupsResult = new GetUserGroupsFromResult(userGroupsRequest);
			// Membership in any group makes the user beta, even if no ID below matches; the three
			// checks are independent.
			if (groupsResult.GroupCount() > 0)
			{
				isBeta = true;

				foreach (var group in groupsResult.Result())
				{
					log.Debug("IN Group: " + group.GroupName);
					if (group.GroupID == "EYzXL8VehX")
					{
						log.Info("Is Dev");
						isZENVORIADev = true;
					}
					else if (group.GroupID == "Lw4mIP7K4p")
					{
						log.Info("Is Emissary");
						isEmissary = true;
					}
					else if (group.GroupID == "JatsykjNaD")
					{
						log.Info("Is Alpha");
						isAlpha = true;
					}
				}
			}
			else
			{
				BackendJob.log.Debug( "Failed To Get Groups" );
				// With no groups and requireTestChecking set, login stops before the user is
				// activated; otherwise it carries on as a non-tester.
				if (requireTestChecking)
				{
					StopJob(true, Localize.Strings.T("Sorry. The game is only available to testers at this time."));
					yield break;
				}
			}


			progressMessage = Localize.Strings.T("Activating User");
			var becomeUserJob = new BecomeActiveParseUser(objectId, sessionToken, null);
			yield return becomeUserJob.StartJob(owner, this);

			// Stays null if activation failed, which sends control to the failure branch.
			becomeUser = becomeUserJob.NewActiveUser;
		}

		if (becomeUser != null && becomeUser.IsAuthenticated)
		{
			authenticated = true;
			
			parseObjectID = ParseUser.CurrentUser.ObjectId;
			email = ParseUser.CurrentUser.Get<string>("email");
			zipcode = null;
			// The local sessionToken hides the field, so this. is needed to store it.
			this.sessionToken = sessionToken;
			ParseUser.CurrentUser.TryGetValue<string>("zipcode", out zipcode);

			if (associatedAccount == null)
			{
				progressMessage = Localize.Strings.T("Syncing Saved Armies");
				getSavedArmiesJob = new GetSavedArmiesJob(ParseUser.CurrentUser.ObjectId);
				// Armies get an explicit 10-second limit; events are fetched only for users in at
				// least one group.
				yield return getSavedArmiesJob.StartJob(owner, 10.0f, this);
			
				if (isBeta)
				{
					progressMessage = Localize.Strings.T("Syncing Events");
					grabMyEventsJob = new GetHostedEventsJob();
					yield return grabMyEventsJob.StartJob(owner);
				}
			}
			
			progressMessage = Localize.Strings.T("Syncing Inventory");
			InventoryJob = new GetInventoryJob(username, null, true);
			yield return InventoryJob.StartJob(owner, this);
			// A missing inventory is only logged, but a wallet failure below fails the whole login
			// with the wallet job's message.
			if (InventoryJob.Failed)
			{
				log.Warn("User has no inventory");
			}

			progressMessage = Localize.Strings.T("Syncing Wallet");
			WalletJob = new GetWalletJob(username, null, true);
			yield return WalletJob.StartJob(owner, this);
			if (WalletJob.Failed)
			{
				StopJob(true, WalletJob.Message);
				yield break;
			}

			progressMessage = Localize.Strings.T("Wrapping Up");
			
			ZENVORIA.Analytics.Analytics.TrackEvent("User", "Login", new System.Collections.Generic.Dictionary<string, string>
			{
				{ "appPlatform", Application.platform.ToString() },
				{ "appVersion", AppVersionInfo.BundleVersion }
			});
			
			// With no ACL, or one that denies the user read access, an admin-and-user ACL is
			// assigned and the routine waits frame by frame for the save before reporting success.
			if (becomeUser.ACL == null || !becomeUser.ACL.GetReadAccess(becomeUser))
			{
				becomeUser.ACL = BackendUtilities.GetAdminAndUserACL(becomeUser.ObjectId);
				var saveUser = becomeUser.SaveAsync();
				while (!saveUser.IsCompleted) { yield return null; }
			}
			
			StopJob(false, Localize.Strings.T("User Logged In!"));
		}
		else
		{
			// Reached when the response lacked an ID or token, or activation failed; an error from
			// this plain call means no connection, a clean reply means bad credentials.
			WWW helloTest = RestHelpers.WWWCallCloudFunction("hello");
			yield return helloTest;
			if (RestHelpers.WWWHasError(helloTest))
			{
				ZENVORIA.Analytics.Analytics.TrackEvent("User", "LoginFailed", new System.Collections.Generic.Dictionary<string, string> { { "reason", "Unknown" } });
				StopJob(true, Localize.Strings.T("Couldn't log in at this time. Please try again and make sure\nyou're connected to the internet."));
			}
			else
			{
				ZENVORIA.Analytics.Analytics.TrackEvent("User", "LoginFailed", new System.Collections.Generic.Dictionary<string, string> { { "reason", "Invalid login" } });
				StopJob(true, INVALID_LOGIN_INFORMATION_MESSAGE);
			}
		}
	}
}
