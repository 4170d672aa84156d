// Stands in for the hosted backend SDK (Parse): the backend's cloud functions that the game calls by
// name, each working on the local store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Parse
{
	internal static class CloudCode
	{
		/// <summary>
		/// Tester groups: objects of this class with a "name", the member "emails" and a "suspended" flag.
		/// </summary>
		private const string GroupClass = "TestingGroup";
		private const char NameSeparator = (char)30;

		public static JsonNode Call(string name, JsonObject parameters, string sessionToken)
		{
			return LocalStore.Run(true, root =>
			{
				string userId = LocalStore.UserForSession(root, sessionToken);
				switch (name)
				{
					case "hello":
						return (JsonNode)"Hello world!";
					case "GetUserGroups":
						return GetUserGroups(root, RequireUser(root, userId));
					case "DoesEmailBelongToGroup":
						return new JsonObject { ["inGroup"] = GroupsOf(root, Text(parameters, "email")).Any(group => !IsSuspended(group)) };
					case "VerifyUniqueCredentials":
						return VerifyUniqueCredentials(root, Text(parameters, "username"), Text(parameters, "email"));
					case "UpdateInventoryClaimedItems":
						return UpdateInventoryClaimedItems(root, RequireUser(root, userId), Text(parameters, "golems"), Text(parameters, "relics"));
					case "GetUsersWithNames":
						RequireUser(root, userId);
						return UsersWithNames(root, Text(parameters, "usernames"));
					case "GetInstallationsWithUsers":
						RequireUser(root, userId);
						return InstallationsWithUsers(root, Text(parameters, "usernames"));
					case "SendGameInviteEmail":
						RequireUser(root, userId);
						return SendGameInviteEmail(root, parameters);
					case "PurchaseSKUs":
						return PurchaseSKUs(root, RequireUser(root, userId), userId, Text(parameters, "skus"), Text(parameters, "useEP") == "true");
					case "CreditStorePurchase":
						return CreditStorePurchase(root, RequireUser(root, userId), userId, Text(parameters, "sku"));
				}
				throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
			});
		}

		private static string Text(JsonObject parameters, string key)
		{
			JsonNode value = parameters == null ? null : parameters[key];
			return value == null ? null : value.ToString();
		}

		private static JsonObject RequireUser(JsonObject root, string userId)
		{
			if (userId == null)
			{
				throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token.");
			}
			return LocalStore.Record(root, LocalStore.UserClass, userId);
		}

		private static string Field(JsonObject record, string key)
		{
			JsonNode value = record[key];
			return value == null ? null : value.ToString();
		}

		private static bool IsSuspended(KeyValuePair<string, JsonNode> group)
		{
			JsonNode suspended = group.Value["suspended"];
			return suspended != null && suspended.GetValue<bool>();
		}

		private static IEnumerable<KeyValuePair<string, JsonNode>> GroupsOf(JsonObject root, string email)
		{
			if (string.IsNullOrEmpty(email))
			{
				return Enumerable.Empty<KeyValuePair<string, JsonNode>>();
			}
			return LocalStore.Table(root, GroupClass).Where(group =>
			{
				JsonArray emails = group.Value["emails"] as JsonArray;
				return emails != null && emails.Any(member => member != null && string.Equals(member.ToString(), email, StringComparison.OrdinalIgnoreCase));
			}).ToList();
		}

		private static JsonNode GetUserGroups(JsonObject root, JsonObject user)
		{
			JsonArray groups = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> group in GroupsOf(root, Field(user, "email")))
			{
				groups.Add(new JsonObject { ["group"] = Field((JsonObject)group.Value, "name"), ["groupID"] = group.Key, ["suspended"] = IsSuspended(group) });
			}
			return groups;
		}

		private static JsonNode VerifyUniqueCredentials(JsonObject root, string username, string email)
		{
			return new JsonObject
			{
				["usernameExists"] = username != null && LocalStore.FindId(root, LocalStore.UserClass, "username", username) != null,
				["emailExists"] = email != null && LocalStore.FindId(root, LocalStore.UserClass, "email", email) != null
			};
		}

		/// <summary>
		/// Sets the claimed golems and relics of the user's inventory, making the inventory when the user has none.
		/// </summary>
		private static JsonNode UpdateInventoryClaimedItems(JsonObject root, JsonObject user, string golems, string relics)
		{
			if (golems == null || relics == null)
			{
				return "ERROR: golems and relics are required";
			}
			string username = Field(user, "username");
			string inventoryId = LocalStore.FindId(root, "Inventory", "user", username);
			JsonObject inventory;
			if (inventoryId == null)
			{
				inventory = new JsonObject { ["user"] = username, ["knights"] = "", ["ancients"] = "" };
				LocalStore.Insert(root, "Inventory", inventory, out inventoryId);
			}
			else
			{
				inventory = LocalStore.Record(root, "Inventory", inventoryId);
				inventory["updatedAt"] = LocalStore.Stamp(DateTime.UtcNow);
			}
			inventory["golems"] = golems;
			inventory["relics"] = relics;
			return "Inventory " + inventoryId + " updated";
		}

		/// <summary>
		/// The JSON of the SKU with that id, from the objects of the "SKU" class; null when none has it.
		/// </summary>
		private static JsonObject FindSku(JsonObject root, string skuId)
		{
			foreach (KeyValuePair<string, JsonNode> entry in LocalStore.Table(root, "SKU"))
			{
				JsonObject sku = JsonNode.Parse(Field((JsonObject)entry.Value, "json")) as JsonObject;
				if (sku != null && Field(sku, "skuId") == skuId)
				{
					return sku;
				}
			}
			return null;
		}

		private static int Number(JsonObject record, string key)
		{
			JsonNode value = record[key];
			return value == null ? 0 : (int)double.Parse(value.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The user's wallet (a "Wallet" object whose owner is the user), made empty when the user has none.
		/// </summary>
		private static JsonObject Wallet(JsonObject root, string userId)
		{
			JsonObject owner = new JsonObject { ["__type"] = "Pointer", ["className"] = LocalStore.UserClass, ["objectId"] = userId };
			foreach (KeyValuePair<string, JsonNode> entry in LocalStore.Table(root, "Wallet"))
			{
				if (JsonNode.DeepEquals(entry.Value["owner"], owner))
				{
					return (JsonObject)entry.Value;
				}
			}
			JsonObject wallet = new JsonObject { ["owner"] = owner, ["vc0"] = 0, ["ep"] = 0 };
			string walletId;
			LocalStore.Insert(root, "Wallet", wallet, out walletId);
			return wallet;
		}

		/// <summary>
		/// The user's inventory (by username), made empty when the user has none.
		/// </summary>
		private static JsonObject Inventory(JsonObject root, string username)
		{
			string inventoryId = LocalStore.FindId(root, "Inventory", "user", username);
			if (inventoryId != null)
			{
				return LocalStore.Record(root, "Inventory", inventoryId);
			}
			JsonObject inventory = new JsonObject { ["user"] = username, ["golems"] = "", ["relics"] = "", ["knights"] = "", ["ancients"] = "" };
			LocalStore.Insert(root, "Inventory", inventory, out inventoryId);
			return inventory;
		}

		/// <summary>
		/// Adds an item id ("K12", "A3") to an inventory string of fixed-width numbers, once.
		/// </summary>
		private static string AddItem(string items, string itemId, int width)
		{
			string number = itemId.Substring(1).PadLeft(width, '0');
			for (int i = 0; i + width <= items.Length; i += width)
			{
				if (items.Substring(i, width) == number)
				{
					return items;
				}
			}
			return items + number;
		}

		private static void Unlock(JsonObject root, JsonObject sku, JsonObject inventory, int depth)
		{
			JsonArray unlocks = sku["unlocks"] as JsonArray;
			if (unlocks == null || depth > 8)
			{
				return;
			}
			foreach (JsonNode unlock in unlocks)
			{
				string id = unlock.ToString();
				if (id.StartsWith("S"))
				{
					JsonObject chained = FindSku(root, id);
					if (chained != null)
					{
						Unlock(root, chained, inventory, depth + 1);
					}
				}
				else if (id.StartsWith("K"))
				{
					inventory["knights"] = AddItem(Field(inventory, "knights") ?? "", id, 4);
				}
				else if (id.StartsWith("A"))
				{
					inventory["ancients"] = AddItem(Field(inventory, "ancients") ?? "", id, 3);
				}
			}
		}

		/// <summary>
		/// Buys the SKUs with the user's talons (or emissary points) at the prices the backend holds,
		/// and unlocks their knights and ancient ones; answers the new balances and inventory.
		/// </summary>
		private static JsonNode PurchaseSKUs(JsonObject root, JsonObject user, string userId, string skuIds, bool useEP)
		{
			List<JsonObject> skus = new List<JsonObject>();
			foreach (string skuId in (skuIds ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				JsonObject sku = FindSku(root, skuId);
				if (sku == null || Field(sku, "type") == "AppStorePurchase")
				{
					return "ERROR: " + skuId + " can't be bought here";
				}
				skus.Add(sku);
			}
			if (skus.Count == 0)
			{
				return "ERROR: nothing to buy";
			}
			string priceKey = useEP ? "epPrice" : "vcPrice";
			string balanceKey = useEP ? "ep" : "vc0";
			int cost = skus.Sum(sku => Number(sku, priceKey));
			if (skus.Any(sku => Number(sku, priceKey) < 0))
			{
				return "ERROR: not for sale for " + (useEP ? "emissary points" : "talons");
			}
			JsonObject wallet = Wallet(root, userId);
			int balance = Number(wallet, balanceKey);
			if (balance < cost)
			{
				return "ERROR: " + (useEP ? "Not enough emissary points" : "Not enough talons");
			}
			wallet[balanceKey] = balance - cost;
			wallet["updatedAt"] = LocalStore.Stamp(DateTime.UtcNow);
			JsonObject inventory = Inventory(root, Field(user, "username"));
			foreach (JsonObject sku in skus)
			{
				Unlock(root, sku, inventory, 0);
			}
			inventory["updatedAt"] = LocalStore.Stamp(DateTime.UtcNow);
			return new JsonObject
			{
				["vc0"] = Number(wallet, "vc0").ToString(),
				["ep"] = Number(wallet, "ep").ToString(),
				["knights"] = Field(inventory, "knights"),
				["ancients"] = Field(inventory, "ancients")
			};
		}

		/// <summary>
		/// Would add a paid store product's talons to the user's wallet once the store's receipt is
		/// verified; no store can verify a receipt here, so it always refuses.
		/// </summary>
		private static JsonNode CreditStorePurchase(JsonObject root, JsonObject user, string userId, string skuId)
		{
			return "ERROR: the store purchase of " + skuId + " can't be verified";
		}

		private static List<string> Names(string usernames)
		{
			return string.IsNullOrEmpty(usernames) ? new List<string>() : usernames.Split(NameSeparator).ToList();
		}

		private static JsonNode UsersWithNames(JsonObject root, string usernames)
		{
			JsonArray users = new JsonArray();
			foreach (string name in Names(usernames))
			{
				if (LocalStore.FindId(root, LocalStore.UserClass, "username", name) != null)
				{
					users.Add(new JsonObject { ["username"] = name });
				}
			}
			return users;
		}

		/// <summary>
		/// The devices registered for push notifications ("_Installation" objects) of the named users.
		/// </summary>
		private static JsonNode InstallationsWithUsers(JsonObject root, string usernames)
		{
			List<string> names = Names(usernames);
			JsonArray installations = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> installation in LocalStore.Table(root, "_Installation"))
			{
				string user = Field((JsonObject)installation.Value, "user");
				if (user != null && names.Contains(user))
				{
					installations.Add(new JsonObject { ["user"] = user, ["installationId"] = installation.Key });
				}
			}
			return installations;
		}

		private static JsonNode SendGameInviteEmail(JsonObject root, JsonObject parameters)
		{
			int sent = 0;
			foreach (string name in Names(Text(parameters, "usernames")))
			{
				string userId = LocalStore.FindId(root, LocalStore.UserClass, "username", name);
				string email = userId == null ? null : Field(LocalStore.Record(root, LocalStore.UserClass, userId), "email");
				if (!string.IsNullOrEmpty(email))
				{
					string text = string.Format("{0} invites you to play {1} ({2} players): {3}", Text(parameters, "accountName"), Text(parameters, "scenario"), Text(parameters, "numberOfPlayers"), Text(parameters, "url"));
					LocalStore.QueueMail(root, email, "Game invitation", text);
					sent++;
				}
			}
			return sent;
		}
	}
}
