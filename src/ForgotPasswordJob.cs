using System.Collections;
using UnityEngine;

/// <summary>
/// Asks the backend to send a reset email and, on failure, queries users to tell a bad address from
/// a server error.
/// </summary>
public class ForgotPasswordJob : BackendJob {

    string email = string.Empty;

    public ForgotPasswordJob(string email) {
        this.email = email;
        if (!string.IsNullOrEmpty(this.email)) {
            // The address is lowercased because the lookup below matches the "email" field
            // exactly.
            this.email = this.email.ToLower();
        }
    }

    protected override IEnumerator JobRoutine(MonoBehaviour owner) {
        var passwordResetTask = Parse.ParseUser.RequestPasswordResetAsync(email);
        this.progressMessage = Localize.Strings.T("Reseting Password");
        // Waits without a timeout, unlike the jobs that use WaitForTask.
        while(!passwordResetTask.IsCompleted) {
            yield return null;
        }

        string error;
        if(!TaskSuccess(passwordResetTask, out error)) {
            //Reset failed, check whether the email is tied to any account
            var queryTask = Parse.ParseUser.Query.WhereEqualTo("email", email).FindAsync();
            while(!queryTask.IsCompleted) {
                yield return null;
            }
            if(TaskSuccess(queryTask, out error)) {
                var enumerator = queryTask.Result.GetEnumerator();
                if(enumerator != null && enumerator.MoveNext()) {
                    //The email belongs to an account, but the reset still failed
                    StopJob(true, Localize.Strings.T("Could not reset password at this time"));
                    log.Warn("Found Email To Reset But Password Reset Failed!");
                } else {
                    //No, the email isn't tied to any account
                    StopJob(true, Localize.Strings.T("Invalid Email Address"));
                }
            } else {
                StopJob(true, Localize.Strings.T("Could not reset password at this time"));
                log.Debug("Failed to reset password and verify email address");
            }
        } else {
            //Separate flow to verify the email is "valid" if this succeeds, assume it is
            StopJob(false, Localize.Strings.T("Password Reset Request Sent"));            
        }

        yield break;
    }
}
