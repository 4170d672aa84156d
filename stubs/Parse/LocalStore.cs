// Stands in for the hosted backend SDK (Parse): the backend's data, kept in one JSON file under the
// game's data folder ($GAME_DATA when set, else a folder under $HOME) and read afresh for every call,
// so every call of the program, and every run, sees the same users, sessions and objects. A new store
// starts from the objects in ServerData.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Parse
{
	internal static class LocalStore
	{
		public const string UserClass = "_User";
		public const string SessionClass = "_Session";
		public const string MailClass = "_Mail";

		private static readonly object sync = new object();

		public static string Folder
		{
			get { return UnityEngine.Application.persistentDataPath; }
		}

		private static string StorePath
		{
			get { return Path.Combine(Folder, "backend.json"); }
		}

		/// <summary>
		/// The objects a new store starts with, as the server holds them: the news feed and the app's versions.
		/// </summary>
		private static string StartData
		{
			get { return Path.Combine(AppContext.BaseDirectory, "ServerData.json"); }
		}

		/// <summary>
		/// Runs work on the stored data under one lock; when write is set the changed data is written back.
		/// </summary>
		public static T Run<T>(bool write, Func<JsonObject, T> work)
		{
			lock (sync)
			{
				string path = StorePath;
				JsonObject root = JsonNode.Parse(File.ReadAllText(File.Exists(path) ? path : StartData)) as JsonObject;
				T result = work(root);
				if (write)
				{
					string temp = path + ".tmp";
					File.WriteAllText(temp, root.ToJsonString());
					File.Move(temp, path, true);
				}
				return result;
			}
		}

		public static JsonObject Table(JsonObject root, string className)
		{
			JsonObject table = root[className] as JsonObject;
			if (table == null)
			{
				table = new JsonObject();
				root[className] = table;
			}
			return table;
		}

		public static JsonObject Record(JsonObject root, string className, string objectId)
		{
			if (string.IsNullOrEmpty(objectId))
			{
				return null;
			}
			return Table(root, className)[objectId] as JsonObject;
		}

		public static JsonObject Insert(JsonObject root, string className, JsonObject record, out string objectId)
		{
			JsonObject table = Table(root, className);
			do
			{
				objectId = NewId(10);
			} while (table.ContainsKey(objectId));
			string now = Stamp(DateTime.UtcNow);
			record["createdAt"] = now;
			record["updatedAt"] = now;
			table[objectId] = record;
			return record;
		}

		public static string NewId(int length)
		{
			return RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
		}

		public static string Stamp(DateTime time)
		{
			return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
		}

		public static DateTime? ReadStamp(JsonNode node)
		{
			string text = node == null ? null : node.GetValue<string>();
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		#region Values

		/// <summary>
		/// Writes a field value the way the backend keeps it: dates, pointers and files as typed objects.
		/// </summary>
		public static JsonNode Encode(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is JsonNode)
			{
				return ((JsonNode)value).DeepClone();
			}
			if (value is string)
			{
				return JsonValue.Create((string)value);
			}
			if (value is bool)
			{
				return JsonValue.Create((bool)value);
			}
			if (value is DateTime)
			{
				return new JsonObject { ["__type"] = "Date", ["iso"] = Stamp((DateTime)value) };
			}
			ParseObject pointer = value as ParseObject;
			if (pointer != null)
			{
				if (string.IsNullOrEmpty(pointer.ObjectId))
				{
					throw new InvalidOperationException("An object must be saved before it can be referenced.");
				}
				return new JsonObject { ["__type"] = "Pointer", ["className"] = pointer.ClassName, ["objectId"] = pointer.ObjectId };
			}
			ParseFile file = value as ParseFile;
			if (file != null)
			{
				if (file.Url == null)
				{
					throw new InvalidOperationException("A file must be saved before it can be referenced.");
				}
				return new JsonObject { ["__type"] = "File", ["name"] = file.Name, ["url"] = file.Url.ToString() };
			}
			if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
			{
				return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (value is float || value is double || value is decimal || value is ulong)
			{
				return JsonValue.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			IDictionary map = value as IDictionary;
			if (map != null)
			{
				JsonObject obj = new JsonObject();
				foreach (DictionaryEntry entry in map)
				{
					obj[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Encode(entry.Value);
				}
				return obj;
			}
			IEnumerable list = value as IEnumerable;
			if (list != null)
			{
				JsonArray array = new JsonArray();
				foreach (object item in list)
				{
					array.Add(Encode(item));
				}
				return array;
			}
			throw new ArgumentException("The backend can't store a value of type " + value.GetType().Name);
		}

		/// <summary>
		/// Reads a stored field value back: whole numbers as long, dates as UTC DateTime, pointers as
		/// objects whose data is not yet fetched.
		/// </summary>
		public static object Decode(JsonNode node)
		{
			if (node == null)
			{
				return null;
			}
			JsonArray array = node as JsonArray;
			if (array != null)
			{
				List<object> list = new List<object>();
				foreach (JsonNode item in array)
				{
					list.Add(Decode(item));
				}
				return list;
			}
			JsonObject obj = node as JsonObject;
			if (obj != null)
			{
				string type = obj["__type"] == null ? null : obj["__type"].GetValue<string>();
				if (type == "Date")
				{
					return ReadStamp(obj["iso"]).Value;
				}
				if (type == "Pointer")
				{
					ParseObject pointer = ParseObject.Create(obj["className"].GetValue<string>());
					pointer.ObjectId = obj["objectId"].GetValue<string>();
					pointer.IsDataAvailable = false;
					return pointer;
				}
				if (type == "File")
				{
					return new ParseFile(obj["name"].GetValue<string>(), new Uri(obj["url"].GetValue<string>()));
				}
				Dictionary<string, object> map = new Dictionary<string, object>();
				foreach (KeyValuePair<string, JsonNode> pair in obj)
				{
					map[pair.Key] = Decode(pair.Value);
				}
				return map;
			}
			JsonValue value = (JsonValue)node;
			switch (value.GetValueKind())
			{
				case System.Text.Json.JsonValueKind.String:
					return value.GetValue<string>();
				case System.Text.Json.JsonValueKind.True:
				case System.Text.Json.JsonValueKind.False:
					return value.GetValue<bool>();
				case System.Text.Json.JsonValueKind.Number:
					long whole;
					return value.TryGetValue<long>(out whole) ? (object)whole : value.GetValue<double>();
			}
			return null;
		}

		/// <summary>
		/// Converts a stored value to the type a caller asks for (numbers between widths, lists, maps).
		/// </summary>
		public static bool TryConvert<T>(object value, out T result)
		{
			if (value is T)
			{
				result = (T)value;
				return true;
			}
			result = default(T);
			if (value == null)
			{
				return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
			}
			Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			try
			{
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !(value is string && target != typeof(string)))
				{
					result = (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Orders stored values: missing first, then numbers, dates and text by their value.
		/// </summary>
		public static int Compare(object a, object b)
		{
			if (a == null || b == null)
			{
				return a == null ? (b == null ? 0 : -1) : 1;
			}
			if (a is DateTime && b is DateTime)
			{
				return ((DateTime)a).CompareTo((DateTime)b);
			}
			if ((a is long || a is double) && (b is long || b is double))
			{
				return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
			}
			if (a is bool && b is bool)
			{
				return ((bool)a).CompareTo((bool)b);
			}
			return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
		}

		#endregion

		#region Users and sessions

		public static string FindId(JsonObject root, string className, string field, string value)
		{
			foreach (KeyValuePair<string, JsonNode> pair in Table(root, className))
			{
				JsonNode stored = pair.Value[field];
				if (stored != null && stored.GetValueKind() == System.Text.Json.JsonValueKind.String && stored.GetValue<string>() == value)
				{
					return pair.Key;
				}
			}
			return null;
		}

		public static string HashPassword(string password)
		{
			byte[] salt = RandomNumberGenerator.GetBytes(16);
			byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
			return "pbkdf2-sha256$10000$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
		}

		public static bool CheckPassword(JsonObject user, string password)
		{
			JsonNode stored = user["_hashed_password"];
			if (stored == null || password == null)
			{
				return false;
			}
			string[] parts = stored.GetValue<string>().Split('$');
			int rounds = int.Parse(parts[1], CultureInfo.InvariantCulture);
			byte[] salt = Convert.FromBase64String(parts[2]);
			byte[] expected = Convert.FromBase64String(parts[3]);
			byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, rounds, HashAlgorithmName.SHA256, expected.Length);
			return CryptographicOperations.FixedTimeEquals(hash, expected);
		}

		public static string CreateSession(JsonObject root, string userId)
		{
			string token = "r:" + NewId(32);
			JsonObject session = new JsonObject();
			session["sessionToken"] = token;
			session["user"] = new JsonObject { ["__type"] = "Pointer", ["className"] = UserClass, ["objectId"] = userId };
			string sessionId;
			Insert(root, SessionClass, session, out sessionId);
			return token;
		}

		/// <summary>
		/// The id of the user a session token belongs to, or null when no stored session has it.
		/// </summary>
		public static string UserForSession(JsonObject root, string sessionToken)
		{
			if (string.IsNullOrEmpty(sessionToken))
			{
				return null;
			}
			foreach (KeyValuePair<string, JsonNode> pair in Table(root, SessionClass))
			{
				if (pair.Value["sessionToken"].GetValue<string>() == sessionToken)
				{
					string userId = pair.Value["user"]["objectId"].GetValue<string>();
					return Record(root, UserClass, userId) == null ? null : userId;
				}
			}
			return null;
		}

		/// <summary>
		/// Mail the backend would send is kept in an outbox of the store, as no mail server is at hand.
		/// </summary>
		public static void QueueMail(JsonObject root, string to, string subject, string text)
		{
			JsonObject mail = new JsonObject();
			mail["to"] = to;
			mail["subject"] = subject;
			mail["text"] = text;
			string mailId;
			Insert(root, MailClass, mail, out mailId);
		}

		#endregion
	}
}
