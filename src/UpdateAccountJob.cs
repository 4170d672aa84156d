/*
 * Changes a signed-in account's email, password or zipcode after checking its current password
 * again. JobRoutine logs out any current Parse user, runs AccountLogInJob with the Account and
 * password, checks that the new current user has the Account's ID, validates the new values and
 * checks a new email for uniqueness through VerifyUniqueCredentials. It then saves the user record
 * and, if that succeeds, the local Account copy. A null new value leaves that field unchanged.
 */
using System.Collections;
using UnityEngine;
using System.Threading.Tasks;

using Localize;
using Parse;

public class UpdateAccountJob : BackendJob
{
	private Account account;
	private string password;
	private string newEmail;
	private string newPassword;
	private string newZipcode;

	public UpdateAccountJob(Account account, string password, string newEmail, string newPassword, string newZipcode)
	{
		if (account == null)
		{
			log.Error("Account is NULL");
		}

		this.account = account;
		this.password = password;
		this.newEmail = newEmail;
		this.newPassword = newPassword;
		this.newZipcode = newZipcode;
	}

	protected override void StopJob(bool didFail, string resultMessage)
	{
		// We don't want to keep our password around any more than we have to.
		password = null;
		// Both secrets are cleared before base.StopJob, unlike the other jobs, which clear
		// afterwards.
		newPassword = null;

		base.StopJob(didFail, resultMessage);
	}

	protected override IEnumerator JobRoutine(MonoBehaviour methodCaller)
	{
		if (account == null)
		{
			StopJob(true, Localize.Strings.T("Failed to update account at this time."));
			yield break;
		}

		// log out current user
		// log in requested user
		// check if current user == requested

		ParseUser currentParseUser = ParseUser.CurrentUser;
		if (currentParseUser != null)
		{
			// With no current user, BecomeActiveParseUser inside the login job cannot reuse a
			// session and must call BecomeAsync with the new token.
			ParseUser.LogOut();
		}

		progressMessage = Localize.Strings.T("Verifying Credentials");
		AccountLogInJob logInJob = new AccountLogInJob(account, password);
		yield return logInJob.StartJob(methodCaller, this);

		if (logInJob.Failed)
		{
			// The login job's bad-credentials message becomes a hint about the current password;
			// other failures are passed through unchanged.
			if (logInJob.Message == AccountLogInJob.INVALID_LOGIN_INFORMATION_MESSAGE)
			{
				StopJob(true, Localize.Strings.T("Please make sure your current password is correct!"));
			}
			else
			{
				StopJob(true, logInJob.Message);
			}
			yield break;
		}

		currentParseUser = ParseUser.CurrentUser;

		// check that user is = to current user
		if (currentParseUser.ObjectId != account.ID)
		{
			log.Error("Account does not match current parse user!");
			StopJob(true, Localize.Strings.T("Failed to update account at this time."));
			yield break;
		}
		
		// The password format is checked before the email, so a bad password fails without any
		// network call.
		if (newPassword != null && !BackendUtilities.IsValidPasswordFormat(newPassword))
		{
			StopJob(true, BackendUtilities.LastError);
			yield break;
		}

		if (newEmail != null)
		{
			// Lowercased to match how sign-up stores emails; an unchanged email skips validation
			// and the uniqueness check.
			newEmail = newEmail.ToLower();
			if (account.Email != newEmail)
			{
				if (!BackendUtilities.IsValidEmailFormat(newEmail))
				{
					StopJob(true, BackendUtilities.LastError);
					yield break;
				}

				Hashtable vucParameters = new Hashtable();
				vucParameters.Add("email", newEmail);
				WWW vucWWW = RestHelpers.WWWCallCloudFunction("VerifyUniqueCredentials", null, vucParameters);
				yield return vucWWW;

				bool emailExists = false;
				var validValue = RestHelpers.GetBoolFromFunctionResponse(vucWWW, "emailExists", out emailExists);
				// emailExists is tested first; a failed call leaves it false and then ends on the
				// generic message.
				if (emailExists)
				{
					StopJob(true, Localize.Strings.T("This email address is already associated with an account."));
					yield break;
				}
				else if (!validValue)
				{
					StopJob(true, Localize.Strings.T("Failed to update account at this time."));
					yield break;
				}
			}
			else
			{
				log.Debug("Email is the same!");
			}
		}
		

		if (newEmail != null)
		{
			currentParseUser.Email = newEmail;
		}

		if (newPassword != null)
		{
			currentParseUser.Password = newPassword;
		}

		if (newZipcode != null)
		{
			currentParseUser["zipcode"] = newZipcode;
		}

		Task saveTask = currentParseUser.SaveAsync();
		while (!saveTask.IsCompleted)
		{
			yield return null;
		}

		// On a failed save the routine exits, so the local Account keeps its old values.
		if (!TaskFailed(saveTask, Localize.Strings.T("Failed to update account at this time.")))
		{
			StopJob(false, Localize.Strings.T("Account Updated!"));
		}
		else
		{
			yield break;
		}

		// save local account copy
		account.SetEmail(newEmail);
		account.SetZipcode(newZipcode);
		account.Save();
	}
}
