// Stands in for the hosted backend SDK (Parse): who may read and write an object, kept with the
// object in the local store.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Parse
{
	public class ParseACL
	{
		private const string Public = "*";

		private readonly Dictionary<string, bool> read = new Dictionary<string, bool>();
		private readonly Dictionary<string, bool> write = new Dictionary<string, bool>();

		public ParseACL()
		{
		}

		/// <summary>
		/// Gives the owner read and write access.
		/// </summary>
		public ParseACL(ParseUser owner)
		{
			read[owner.ObjectId] = true;
			write[owner.ObjectId] = true;
		}

		public bool PublicReadAccess
		{
			get { return Allowed(read, Public); }
			set { read[Public] = value; }
		}

		public bool PublicWriteAccess
		{
			set { write[Public] = value; }
		}

		public void SetRoleReadAccess(ParseRole role, bool allowed)
		{
			read["role:" + role.Name] = allowed;
		}

		/// <summary>
		/// True when the user, or everyone, may read.
		/// </summary>
		public bool GetReadAccess(ParseUser user)
		{
			return PublicReadAccess || (user != null && user.ObjectId != null && Allowed(read, user.ObjectId));
		}

		private static bool Allowed(Dictionary<string, bool> access, string key)
		{
			bool allowed;
			return access.TryGetValue(key, out allowed) && allowed;
		}

		internal JsonObject ToJson()
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<string, bool> entry in read)
			{
				if (entry.Value)
				{
					json[entry.Key] = new JsonObject { ["read"] = true };
				}
			}
			foreach (KeyValuePair<string, bool> entry in write)
			{
				if (entry.Value)
				{
					JsonObject rights = json[entry.Key] as JsonObject;
					if (rights == null)
					{
						rights = new JsonObject();
						json[entry.Key] = rights;
					}
					rights["write"] = true;
				}
			}
			return json;
		}

		internal static ParseACL FromJson(JsonObject json)
		{
			if (json == null)
			{
				return null;
			}
			ParseACL acl = new ParseACL();
			foreach (KeyValuePair<string, JsonNode> entry in json)
			{
				acl.read[entry.Key] = entry.Value["read"] != null && entry.Value["read"].GetValue<bool>();
				acl.write[entry.Key] = entry.Value["write"] != null && entry.Value["write"].GetValue<bool>();
			}
			return acl;
		}
	}
}
