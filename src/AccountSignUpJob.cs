/*
 * Registers a new account, then signs the new user in and loads their inventory, all in one
 * coroutine. JobRoutine checks the email, username and password format, can confirm through
 * DoesEmailBelongToGroup that the email is on a tester list, posts the sign-up and reads back the
 * object ID and session token. When both values come back it reads test groups, activates the user
 * with BecomeActiveParseUser and fetches inventory; the job counts as authenticated even if
 * activation fails. When either value is missing it calls VerifyUniqueCredentials to tell a taken
 * email or username from other errors.
 */
using System;
using System.Collections;

using UnityEngine;
using System.Collections.Generic;

using Localize;
using Parse;

public class AccountSignUpJob : BackendJob
{
	private string email;
	private string username;
	private string displayedUsername;
	private string password;
	private string zipcode;
	private bool requireTestChecking;

	private bool authenticated;
	private bool isZENVORIADev;
	private bool isAlpha;
	private bool isBeta;
	private bool isEmissary;
	private string parseObjectID = string.Empty;
	private string sessionToken = string.Empty;

	public AccountSignUpJob(string desiredUsername, string desiredEmail, string desiredPassword, string desiredZipcode, bool requireTestingPrivileges = false)
	{
		displayedUsername = desiredUsername;
		// Email and username are lowercased for the server while displayedUsername keeps the typed
		// casing; a null email or username throws here.
		email = desiredEmail.ToLower();
		username = desiredUsername.ToLower();
		password = desiredPassword;
		zipcode = desiredZipcode;
		requireTestChecking = requireTestingPrivileges;
	}

	public string Email { get { return email; } }
	public string Username { get { return displayedUsername; } }
	public string Zipcode { get { return zipcode; } }
	public bool Authenticated { get { return authenticated; } }
	public bool IsZENVORIADev { get { return isZENVORIADev; } }
	public bool IsAlpha { get { return isAlpha; } }
	public bool IsBeta { get { return isBeta; } }
	public bool IsEmissary { get { return isEmissary; } }
	public string ParseObjectID { get { return parseObjectID; } }
	public string SessionToken { get { return sessionToken; } }

	protected override void StopJob(bool didFail, string resultMessage)
	{
		// Every exit from JobRoutine passes through here, so the password is cleared after success
		// or failure.
		base.StopJob(didFail, resultMessage);
		// We don't want to keep our password around any more than we have to.
		password = null;
	}

	protected override IEnumerator JobRoutine(MonoBehaviour methodCaller)
	{
		progressMessage = Localize.Strings.T("Starting Job.");

		bool validEmailFormat = BackendUtilities.IsValidEmailFormat(email);
		if (!validEmailFormat)
		{
			// LastError is appended so the message names the specific problem the format check
			// just found.
			StopJob(true, Localize.Strings.T("Invalid Email Format! ") + BackendUtilities.LastError);
			yield break;
		}

		bool validUsernameFormat = BackendUtilities.IsValidUsernameFormat(username);
		if (!validUsernameFormat)
		{
			StopJob(true, Localize.Strings.T("Invalid Username Format! ") + BackendUtilities.LastError);
			yield break;
		}

		bool validPasswordFormat = BackendUtilities.IsValidPasswordFormat(password);
		if (!validPasswordFormat)
		{
			StopJob(true, Localize.Strings.T("Invalid Password Format! ") + BackendUtilities.LastError);
			yield break;
		}

		// Tester access is checked by email before any account exists; an unreadable inGroup value
		// ends the job with a retry message instead of a refusal.
		if (requireTestChecking)
		{
			Hashtable emailParameter = new Hashtable();
			emailParameter.Add("email", email);

			WWW wwwTestGroupCheck = RestHelpers.WWWCallCloudFunction("DoesEmailBelongToGroup", null, emailParameter);
			yield return wwwTestGroupCheck;
			bool inGroup = false;
			bool validValue = RestHelpers.GetBoolFromFunctionResponse(wwwTestGroupCheck, "inGroup", out inGroup);
			if (validValue)
			{
				if (inGroup)
				{
					log.Info("Email is apart of a testing group!");
				}
				else
				{
					ZENVORIA.Analytics.Analytics.TrackEvent("User", "Forbidden");
					StopJob(true, Localize.Strings.T("Sorry. The game is only available to testers at this time."));
					yield break;
				}
			}
			else
			{
				StopJob(true, Localize.Strings.T("Could not register account at this time. Try again later!"));
				yield break;
			}
		}

		progressMessage = Localize.Strings.T("Registering Account with Server.");
		
		Hashtable signUpParameters = new Hashtable();
		signUpParameters.Add("username", username);
		signUpParameters.Add("password", password);
		signUpParameters.Add("email", email);
		signUpParameters.Add("zipcode", zipcode);
		
		WWW wwwSignUp = RestHelpers.WWWUserSignUp(signUpParameters);
		yield return wwwSignUp;
		
		string sessionToken = string.Empty;
		string objectId = string.Empty;
		
		// The sign-up response is parsed with the same helpers as a login response; the && means
		// both the object ID and the token must be present.
		bool grabbedSignUpValues = RestHelpers.GetUserIDFromLogIn(wwwSignUp, out objectId) &&
			RestHelpers.GetSessionTokenFromLogIn(wwwSignUp, out sessionToken);
		
		ParseUser becomeUser = null;
		if (grabbedSignUpValues)
		{
			progressMessage = Localize.Strings.T("Checking Testing Groups");
			WWW userGroupsRequest = RestHelpers.WWWCallCloudFunction("GetUserGroups", sessionToken);
			yield return userGroupsRequest;
			
			GetUserGroupsFromResult groupsResult = new GetUserGroupsFromResult(userGroupsRequest);

			// Finding no groups is never fatal here, because tester access was already checked by
			// email.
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
                BackendJob.log.Debug( "Gathered No Groups" );
			}
			
			
			progressMessage = Localize.Strings.T("Activating User");
			var becomeUserJob = new BecomeActiveParseUser(objectId, sessionToken, null);
			yield return becomeUserJob.StartJob(methodCaller, this);
			
			becomeUser = becomeUserJob.NewActiveUser;
			// Activation failure is only logged, because the account already exists on the server;
			// the job still goes on to report success.
			if (becomeUser == null || !becomeUser.IsAuthenticated)
			{
				log.Warn("Account was created but the current Parse User was not activated. User is \"offline\" for now.");
			}
			else
			{
				var getInventory = new GetInventoryJob(username, null, true);
				yield return getInventory.StartJob(methodCaller, this);
				if (getInventory.Failed)
				{
					log.Warn("Account was created but the inventory could not be");
				}

				// Same ACL repair as at login, but here the save is started without waiting for
				// it.
				if (becomeUser.ACL == null || !becomeUser.ACL.GetReadAccess(becomeUser))
				{
					becomeUser.ACL = BackendUtilities.GetAdminAndUserACL(becomeUser.ObjectId);
					becomeUser.SaveAsync();
				}
			}
			
			progressMessage = Localize.Strings.T("Wrapping Up");
			// The token and object ID from the sign-up response are stored and authenticated is
			// set even when activation failed.
			this.sessionToken = sessionToken;
			this.parseObjectID = objectId;
			authenticated = true;
			
			StopJob(false, Localize.Strings.T("Account Created Succesfully!"));
			ZENVORIA.Analytics.Analytics.TrackEvent("User", "Registered");
			
			yield break;
		}
		
		// Reached only when the sign-up response lacked an object ID or a session token.
		progressMessage = Localize.Strings.T("Gathering Error Information.");

		Hashtable errorInfoParameters = new Hashtable();
		errorInfoParameters.Add("email", email);
		errorInfoParameters.Add("username", username);

		WWW wwwGatherErrorInfo = RestHelpers.WWWCallCloudFunction("VerifyUniqueCredentials", null, errorInfoParameters);
		yield return wwwGatherErrorInfo;

		bool usernameTaken = false;
		bool emailTaken = false;
		// Return values are ignored: a failed call leaves both flags false, which gives the
		// generic message.
		RestHelpers.GetBoolFromFunctionResponse(wwwGatherErrorInfo, "usernameExists", out usernameTaken);
		RestHelpers.GetBoolFromFunctionResponse(wwwGatherErrorInfo, "emailExists", out emailTaken);

		// Email is checked first, so when both are taken the email message is shown.
		if (emailTaken)
		{
			StopJob(true, Localize.Strings.T("This email address is already registered and cannot be used to create another account."));
			ZENVORIA.Analytics.Analytics.TrackEvent("User", "RegisterFailure", new Dictionary<string, string> { { "error", "Email Taken" } });
		}
		else if (usernameTaken)
		{
			StopJob(true, Localize.Strings.T("Username Taken!"));
			ZENVORIA.Analytics.Analytics.TrackEvent("User", "RegisterFailure", new Dictionary<string, string> { { "error", "Username Taken" } });
		}
		else
		{
			StopJob(true, Localize.Strings.T("Could not register account at this time. Try again later!"));
			ZENVORIA.Analytics.Analytics.TrackEvent("User", "RegisterFailure", new Dictionary<string, string> { { "error", "Unknown" } });
		}
	}
}
