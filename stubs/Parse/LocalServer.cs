// Stands in for the hosted backend SDK (Parse): the backend's REST address, served in this process on
// this machine: log-in, sign-up and the cloud functions, all on the local store.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Parse
{
	internal static class LocalServer
	{
		private static readonly object sync = new object();
		private static string url;

		/// <summary>
		/// Starts serving on a free port of the loopback address once, and gives the REST base address.
		/// </summary>
		public static string Start()
		{
			lock (sync)
			{
				if (url == null)
				{
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					HttpListener listener = new HttpListener();
					listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
					listener.Start();
					Thread serve = new Thread(() => Serve(listener));
					serve.IsBackground = true;
					serve.Start();
					url = "http://127.0.0.1:" + port + "/1/";
				}
				return url;
			}
		}

		private static void Serve(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(state => Handle(context));
			}
		}

		private static void Handle(HttpListenerContext context)
		{
			// Requests are served without checking any application id or key header, whereas Parse
			// Server turns away a request that lacks its application id.
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.TrimEnd('/');
			int status = 200;
			JsonNode reply;
			try
			{
				if (path == "/1/login")
				{
					// Credentials are read only from the query string, and any HTTP method is
					// accepted; Parse Server also takes the username and password from a POST
					// body.
					reply = LogIn(request.QueryString["username"], request.QueryString["password"]);
				}
				else if (path == "/1/users" && request.HttpMethod == "POST")
				{
					reply = SignUp(ReadBody(request));
					status = 201;
				}
				else if (path.StartsWith("/1/functions/") && request.HttpMethod == "POST")
				{
					JsonNode result = CloudCode.Call(path.Substring("/1/functions/".Length), ReadBody(request), request.Headers["X-Parse-Session-Token"]);
					reply = new JsonObject { ["result"] = result };
				}
				else
				{
					// Routes other than log-in, sign-up and cloud functions, such as object
					// queries, fail here with code 101 and status 404, where Parse Server serves
					// them.
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Not found: " + request.HttpMethod + " " + path);
				}
			}
			catch (Exception e)
			{
				ParseException parseError = e as ParseException;
				ParseException.ErrorCode code = parseError == null ? ParseException.ErrorCode.ScriptFailed : parseError.Code;
				status = code == ParseException.ErrorCode.ObjectNotFound ? 404 : 400;
				reply = new JsonObject { ["code"] = (int)code, ["error"] = e.Message };
			}
			byte[] body = Encoding.UTF8.GetBytes(reply == null ? "null" : reply.ToJsonString());
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		private static JsonObject ReadBody(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				string text = reader.ReadToEnd();
				return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject;
			}
		}

		/// <summary>
		/// Checks the password against the stored hash and opens a new session for the user.
		/// </summary>
		private static JsonNode LogIn(string username, string password)
		{
			return LocalStore.Run(true, root =>
			{
				string userId = string.IsNullOrEmpty(username) ? null : LocalStore.FindId(root, LocalStore.UserClass, "username", username);
				JsonObject user = LocalStore.Record(root, LocalStore.UserClass, userId);
				if (user == null || !LocalStore.CheckPassword(user, password))
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
				}
				return UserReply(userId, user, LocalStore.CreateSession(root, userId));
			});
		}

		/// <summary>
		/// Creates the user from the posted fields, refusing a taken username or email.
		/// </summary>
		private static JsonNode SignUp(JsonObject fields)
		{
			string username = fields["username"] == null ? null : fields["username"].ToString();
			string password = fields["password"] == null ? null : fields["password"].ToString();
			if (string.IsNullOrEmpty(username))
			{
				throw new ParseException(ParseException.ErrorCode.UsernameMissing, "Bad or missing username.");
			}
			if (string.IsNullOrEmpty(password))
			{
				throw new ParseException(ParseException.ErrorCode.PasswordMissing, "Password is required.");
			}
			return LocalStore.Run(true, root =>
			{
				if (LocalStore.FindId(root, LocalStore.UserClass, "username", username) != null)
				{
					throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
				}
				string email = fields["email"] == null ? null : fields["email"].ToString();
				if (email != null && LocalStore.FindId(root, LocalStore.UserClass, "email", email) != null)
				{
					throw new ParseException(ParseException.ErrorCode.EmailTaken, "Account already exists for this email address.");
				}
				JsonObject user = new JsonObject();
				foreach (var field in fields)
				{
					if (field.Key != "password" && !field.Key.StartsWith("_") && field.Value != null)
					{
						user[field.Key] = field.Value.DeepClone();
					}
				}
				user["_hashed_password"] = LocalStore.HashPassword(password);
				string userId;
				LocalStore.Insert(root, LocalStore.UserClass, user, out userId);
				return UserReply(userId, user, LocalStore.CreateSession(root, userId));
			});
		}

		private static JsonObject UserReply(string userId, JsonObject user, string sessionToken)
		{
			JsonObject reply = new JsonObject();
			foreach (var field in user)
			{
				if (!field.Key.StartsWith("_") && field.Key != "ACL")
				{
					reply[field.Key] = field.Value == null ? null : field.Value.DeepClone();
				}
			}
			reply["objectId"] = userId;
			reply["sessionToken"] = sessionToken;
			return reply;
		}
	}
}
