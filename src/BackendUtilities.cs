/*
 * Validates email, password and username strings against length limits and, for email, a pattern,
 * and builds the access list used for saved cloud objects. Each validator returns a bool and, on
 * failure, writes a localized message into one static field that LastError exposes, so callers
 * read LastError right after a false result. A passing call does not clear that field, and all
 * validators share it, so the message belongs to whichever check failed last.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
public static class BackendUtilities {

    public static readonly int MIN_PASSWORD_LENGTH = 4;
    public static readonly int MAX_PASSWORD_LENGTH = 256;
    public static readonly int MIN_USERNAME_LENGTH = 1;
    public static readonly int MAX_USERNAME_LENGTH = 24;
    public static readonly int MIN_EMAIL_LENGTH = 6;
    public static readonly int MAX_EMAIL_LENGTH = 254;
    //Borrowed from http://www.regular-expressions.info/regexbuddy/email.html
    public static readonly string EMAIL_REGEX = @"[\w.%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$";

    private static string lastError = string.Empty;
    public static string LastError { get { return lastError; } }

    public static bool IsValidEmailFormat(string email) {
        bool isValid = true;
        if (string.IsNullOrEmpty(email) || email.Length < BackendUtilities.MIN_EMAIL_LENGTH) {

            lastError = Localize.Strings.T("Email too short!");
            isValid = false;
        } else if (email.Length > BackendUtilities.MAX_EMAIL_LENGTH) {
            lastError = Localize.Strings.T("Email too long!");
            isValid = false;
        } else {      
            var regex = new Regex(BackendUtilities.EMAIL_REGEX, RegexOptions.IgnoreCase);
            isValid = regex.IsMatch(email);
            if (!isValid) {
                lastError = Localize.Strings.T("Invalid Email Address!");
            }
        }

        return isValid;
    }

    public static bool IsValidPasswordFormat(string password) {
        bool isValid = true;
        // Only length is checked here, four to 256 characters, with no rules on content.
        if (string.IsNullOrEmpty(password) || password.Length < BackendUtilities.MIN_PASSWORD_LENGTH) {
            lastError = Localize.Strings.T("Password too short!");
            isValid = false;
        } else if (password.Length > BackendUtilities.MAX_PASSWORD_LENGTH) {
            lastError = Localize.Strings.T("Password too long!");
            isValid = false;
        }
        return isValid;
    }

    public static bool IsValidUsernameFormat(string username) {
        bool isValid = true;
        // Whole-string limits are 1 to 24 characters, so a 25-character name fails here before the
        // space checks run.
        if (string.IsNullOrEmpty(username) || username.Length < BackendUtilities.MIN_USERNAME_LENGTH) {
            lastError = Localize.Strings.T("Username too short!");
            isValid = false;
        } else if (username.Length > BackendUtilities.MAX_USERNAME_LENGTH) {
            lastError = Localize.Strings.T("Username too long!");
            isValid = false;
        } else if (username.EndsWith(" ")) {
            lastError = Localize.Strings.T("Username can't end with spaces!");
            isValid = false;
        } else if (username.StartsWith(" ")) {
            lastError = Localize.Strings.T("Username can't start with spaces!");
            isValid = false;
        }

        // Runs even after an earlier failure, except for a null username.
        if (username != null && !username.Trim().Equals(username)) {
            //Fallback for whitespace the above didn't catch (e.g. tabs or line breaks).
            lastError = Localize.Strings.T("Please remove any leading or trailing whitespace characters.");
            isValid = false;
        }

        return isValid;
    }

    //Assumes that there is a "Admin" role on the Parse server, but who ever heard of that
    public static Parse.ParseACL GetAdminAndUserACL(string accountId) {
        if (string.IsNullOrEmpty(accountId)) {
            throw new ArgumentNullException("Cannot create ACL for NULL account id");
        }

        var account = new Parse.ParseUser();
        account.ObjectId = accountId;
        // The role object is built locally only to name the role, and it is not saved here.
        var admins = new Parse.ParseRole("Admin", new Parse.ParseACL());
        var acl = new Parse.ParseACL(account);
        // Public read and write are off, the account given to the constructor gets access, and the
        // Admin role gets read access but no write access.
        acl.PublicReadAccess = false;
        acl.PublicWriteAccess = false;
        acl.SetRoleReadAccess(admins, true);

        return acl;
    }
}
