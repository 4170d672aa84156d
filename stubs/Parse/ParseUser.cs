// Stands in for the hosted backend SDK (Parse): a user of the local store, and the user this device
// is signed in as (kept in a file beside the store, so it lasts from one run to the next).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseUser : ParseObject
	{
		private static ParseUser currentUser;
		private static bool currentUserLoaded;

		private string password;

		public ParseUser() : base(LocalStore.UserClass)
		{
		}

		internal string SessionToken { get; set; }

		public string Username
		{
			get
			{
				string name;
				return TryGetValue("username", out name) ? name : null;
			}
		}

		public string Email
		{
			get
			{
				string email;
				return TryGetValue("email", out email) ? email : null;
			}
			set { this["email"] = value; }
		}

		/// <summary>
		/// Kept only until the next save, which stores its hash.
		/// </summary>
		public string Password
		{
			set { password = value; }
		}

		/// <summary>
		/// True for the user this device is signed in as.
		/// </summary>
		public bool IsAuthenticated
		{
			get
			{
				ParseUser current = CurrentUser;
				return !string.IsNullOrEmpty(SessionToken) && current != null && current.ObjectId == ObjectId;
			}
		}

		public static ParseQuery<ParseUser> Query
		{
			get { return new ParseQuery<ParseUser>(LocalStore.UserClass); }
		}

		private static string CurrentUserPath
		{
			get { return Path.Combine(LocalStore.Folder, "backend_current_user.json"); }
		}

		public static ParseUser CurrentUser
		{
			get
			{
				if (!currentUserLoaded)
				{
					currentUserLoaded = true;
					string path = CurrentUserPath;
					if (File.Exists(path))
					{
						JsonObject saved = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
						string token = saved == null || saved["sessionToken"] == null ? null : saved["sessionToken"].GetValue<string>();
						currentUser = FromSession(token);
					}
				}
				return currentUser;
			}
		}

		private static void SetCurrentUser(ParseUser user)
		{
			currentUser = user;
			currentUserLoaded = true;
			if (user == null)
			{
				File.Delete(CurrentUserPath);
			}
			else
			{
				File.WriteAllText(CurrentUserPath, new JsonObject { ["sessionToken"] = user.SessionToken }.ToJsonString());
			}
		}

		/// <summary>
		/// The stored user that a session token belongs to, or null.
		/// </summary>
		private static ParseUser FromSession(string sessionToken)
		{
			return LocalStore.Run(false, root =>
			{
				string userId = LocalStore.UserForSession(root, sessionToken);
				if (userId == null)
				{
					return null;
				}
				ParseUser user = new ParseUser();
				user.ReadRecord(userId, LocalStore.Record(root, LocalStore.UserClass, userId));
				user.SessionToken = sessionToken;
				return user;
			});
		}

		public static Task<ParseUser> BecomeAsync(string sessionToken, CancellationToken cancellationToken)
		{
			return Run(cancellationToken, () =>
			{
				ParseUser user = FromSession(sessionToken);
				if (user == null)
				{
					throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
				}
				SetCurrentUser(user);
				return user;
			});
		}

		public static void LogOut()
		{
			SetCurrentUser(null);
		}

		/// <summary>
		/// Fails when no user has the email; otherwise the reset mail goes to the store's outbox.
		/// </summary>
		public static Task RequestPasswordResetAsync(string email)
		{
			return Run(CancellationToken.None, () => LocalStore.Run(true, root =>
			{
				string userId = string.IsNullOrEmpty(email) ? null : LocalStore.FindId(root, LocalStore.UserClass, "email", email);
				if (userId == null)
				{
					throw new ParseException(ParseException.ErrorCode.EmailNotFound, "No user found with email " + email + ".");
				}
				string username = LocalStore.Record(root, LocalStore.UserClass, userId)["username"].GetValue<string>();
				LocalStore.QueueMail(root, email, "Password reset", "A new password was asked for the account " + username + ".");
				return true;
			}));
		}

		internal override void WriteRecord(JsonObject root, JsonObject record)
		{
			string name = Username;
			string ownId = ObjectId;
			string other = name == null ? null : LocalStore.FindId(root, LocalStore.UserClass, "username", name);
			if (other != null && other != ownId)
			{
				throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
			}
			string email = Email;
			other = email == null ? null : LocalStore.FindId(root, LocalStore.UserClass, "email", email);
			if (other != null && other != ownId)
			{
				throw new ParseException(ParseException.ErrorCode.EmailTaken, "Account already exists for this email address.");
			}
			base.WriteRecord(root, record);
			if (password != null)
			{
				record["_hashed_password"] = LocalStore.HashPassword(password);
			}
		}

		internal override void OnSaved()
		{
			base.OnSaved();
			password = null;
		}
	}
}
