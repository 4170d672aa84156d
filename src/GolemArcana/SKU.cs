/*
 * Describes one shop entry (an SKU). It can be built from a parsed JSON hashtable, from a store
 * `PurchasableItem`, or as a copy of another SKU. Availability and "new" status are computed only
 * by the copy constructor that takes a date, which caches both. The getters report Unknown when no
 * cache exists. Store purchases (AppStorePurchase) skip the date, tag and unlock logic. They
 * always count as available and never as new, and they match no tags or unlocks.
 */
using System.Collections;
using System.Collections.Generic;

namespace GolemArcana
{
	public class SKU
	{
		/// <summary>
		/// Several names share one value, so parsing "GolemModel", "GolemStuff" or "PlayerContent"
		/// from JSON all give Knight (0), and "Bundle" gives AncientOne.
		/// </summary>
		public enum GolemSKUType
		{
			Knight = 0,
			AncientOne = 1,
			AppStorePurchase = 2,
			// Other names the store lists use for the same kinds.
			GolemModel = Knight,
			GolemStuff = Knight,
			PlayerContent = Knight,
			Bundle = AncientOne
		}

		public enum NewSKU
		{
			New = 0,
			NotNew = 1,
			Unknown = 2
		}

		/// <summary>
		/// The newness values under the name the ancient one list uses.
		/// </summary>
		public static class SKUStatus
		{
			public const NewSKU New = NewSKU.New;
		}

		public enum Availability
		{
			Availiable = 0,
			Unavailable = 1,
			Unknown = 2
		}


		public SKU()
		{
		
		}
		public SKU(Hashtable json)
		{
			FromJSON(json);
		}
		public SKU(PurchasableItem item, int value)
		{
			FromUnibillerItem(item, value);
		}
		public SKU(SKU copy)
		{
			CopyFrom(copy);
		}

		// Used to add in the "New" status
		// by comparing the availaibility start date with the current local date
		public SKU(SKU copy, System.DateTime currentDate)
		{
			CopyFrom(copy);
			// `IsAvailable` also returns true when there is no start date, but then the else
			// branch leaves the SKU marked not new.
			cachedAvailability = IsAvailable(currentDate);

			// Should be new is we are in the first month or the start of the sales date
			if (cachedAvailability.Value == true &&
			    availableFrom.HasValue == true)
			{
				// `TimeSpan.Days` keeps only whole days, so a start 30 days and 23 hours ago gives
				// 30 and still counts as new, while 31 days does not. A negative diff cannot reach
				// here, because `IsAvailable` already rejects a start in the future.
				int diff = currentDate.Subtract(availableFrom.Value).Days;
				cachedNew = diff >= 0 && diff <= 30;
			}
			else
			{
				cachedNew = false;
			}
		}


		#region ZENVORIA_LOGGING
		/// <summary>
		/// One logger is shared by every SKU and is used only for warnings about missing unlocks or
		/// dates.
		/// </summary>
		private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("IAP.SKU");
		#endregion

		public string Id { get; private set; }
		public GolemSKUType Type { get; private set; }
		public UIRep UIRep { get; private set; }
		public Faction Faction { get; private set; }
		public Codex Arcanum { get; private set; }

		public int VCPrice { get; private set; }
		public int EPPrice { get; private set; }
		public string CashPrice { get; private set; }
		public float CashValue { get; private set; }
		public string CashType { get; private set; }
		public int VCAward { get; private set; }
		private string[] tags;
		private string[] unlocksItems;
		private string[] unlocksSKUs;
		private System.DateTime? availableFrom;
		private System.DateTime? availableTo;
		private bool? cachedAvailability;
		private bool? cachedNew;

		/// <summary>
		/// Copies the fields field by field. `UIRep` and the three string arrays are rebuilt so the
		/// copy does not share them with the source. The cached availability and newness are not
		/// copied.
		/// </summary>
		private void CopyFrom(SKU copy)
		{
			Id = copy.Id;
			Type = copy.Type;
			UIRep = new UIRep(copy.UIRep.name, copy.UIRep.icon, copy.UIRep.flipX, copy.UIRep.description, copy.UIRep.tooltip);
			Faction = copy.Faction;
			Arcanum = copy.Arcanum;

			VCPrice = copy.VCPrice;
			EPPrice = copy.EPPrice;
			CashPrice = copy.CashPrice;

			VCAward = copy.VCAward;

			if (copy.tags != null)
			{
				tags = new string[copy.tags.Length];
				System.Array.Copy(copy.tags, tags, copy.tags.Length);
			}
			if (copy.unlocksItems != null)
			{
				unlocksItems = new string[copy.unlocksItems.Length];
				System.Array.Copy(copy.unlocksItems, unlocksItems, copy.unlocksItems.Length);
			}
			if (copy.unlocksSKUs != null)
			{
				unlocksSKUs = new string[copy.unlocksSKUs.Length];
				System.Array.Copy(copy.unlocksSKUs, unlocksSKUs, copy.unlocksSKUs.Length);
			}

			availableFrom = copy.availableFrom;
			availableTo = copy.availableTo;
		}

		/// <summary>
		/// Throws if the JSON is null. `Enum.Parse` throws on an unknown type, faction or arcanum
		/// name, and a cast throws if a field has the wrong runtime type.
		/// </summary>
		public void FromJSON(Hashtable json)
		{
			if (json == null)
			{
				throw new System.ArgumentNullException("Cannot create a SKU with NULL JSON");
			}

			this.Id = (string)json["skuId"];

			UIRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable)json["uiRep"]);

			Type = (GolemSKUType)System.Enum.Parse(typeof(GolemSKUType), (string)json["type"]);
			Faction = (Faction)System.Enum.Parse(typeof(Faction), (string)json["faction"]);
			Arcanum = (Codex)System.Enum.Parse(typeof(Codex), (string)json["arcanum"]);

			// Numbers arrive from the JSON as double and are truncated to int, so 12.9 becomes 12.
			VCPrice = (int)((double)json["vcPrice"]);
			EPPrice = (int)((double)json["epPrice"]);

			// Check to see if we already have a cash price from an accompnaending Cornerstone
			if (json.ContainsKey("cashPrice"))
			{
				CashPrice = (string)json["cashPrice"];
			}

			// Tags
			ArrayList temp = (ArrayList)json["tags"];
			// An absent or empty tag list is stored as null, and `ContainsTag` then returns false
			// for every tag.
			if (temp != null && temp.Count > 0)
			{
				tags = System.Array.ConvertAll(temp.ToArray(), x => { return (string)x; });
			}
			else
			{
				tags = null;
			}

			// Unlocks = IDs of Golem Data Items & SKUs
			temp = (ArrayList)json["unlocks"];
			if (temp != null && temp.Count > 0)
			{
				string[] allUnlocks = System.Array.ConvertAll(temp.ToArray(), x => { return (string)x; });
				List<string> unlockItems = new List<string>();
				List<string> unlockSKus = new List<string>();
				for (int i = 0; i < allUnlocks.Length; i++)
				{
					string unlockID = allUnlocks[i];
					// Splits the IDs by prefix: with ["S12", "X5"], "S12" goes to `unlocksSKUs`
					// and "X5" goes to `unlocksItems`. The check is case-sensitive, so "s12"
					// counts as an item.
					if (unlockID.StartsWith("S"))
					{
						// SKU unlock
						unlockSKus.Add(unlockID);
					}
					else
					{
						// Item unlock
						unlockItems.Add(unlockID);
					}
				}

				unlocksItems = unlockItems.ToArray();
				unlocksSKUs = unlockSKus.ToArray();
			}
			else
			{
				// No Unlocks
				log.Warn(string.Format("SKU {0} contains no unlocks, this may cause unwanted behavior", Id));
			}


			// Check to see if the SKU is currently available
			// The rest of the SKU dates are checked in GetIsAvailable
			string temp2 = (string)json["availableFrom"];
			System.DateTime parseDate;
			// `DateTime.TryParse` uses the current culture. A missing or unparsable start leaves
			// `availableFrom` null, which `IsAvailable` treats as available.
			if (string.IsNullOrEmpty(temp2) == true ||
				System.DateTime.TryParse(temp2, out parseDate) == false)
			{
				log.Warn(string.Format("SKU {0} has no valid availability starting date", Id));
				availableFrom = null;
			}
			else
			{
				availableFrom = parseDate;
			}

			temp2 = (string)json["availableTo"];
			// The literal "-" means the SKU never expires. It returns early so the warning below
			// is not logged for it.
			bool noExpiry = "-".Equals(temp2);
			if (noExpiry == true)
			{
				availableTo = null;
				return;
			}

			if (string.IsNullOrEmpty(temp2) == true ||
			    System.DateTime.TryParse(temp2, out parseDate) == false)
			{
				log.Warn(string.Format("SKU {0} has no valid availability ending date", Id));
				availableTo = null;
			}
			else
			{
				availableTo = parseDate;
			}
		}

		/// <summary>
		/// Marks the SKU as a store purchase. Faction and arcanum become their None values, and the
		/// VC and EP prices are set to -1. The value passed in becomes the VC award.
		/// </summary>
		public void FromUnibillerItem(PurchasableItem item, int value)
		{
			Faction = Faction.Faction_None;
			Arcanum = Codex.Codex_None;
			VCPrice = -1;
			EPPrice = -1;
			Type = GolemSKUType.AppStorePurchase;

			Id = item.Id;
			UIRep = new UIRep(item.name, string.Empty, string.Empty, item.description, null);
			CashValue = (float)item.priceInLocalCurrency;
			CashPrice = item.localizedPriceString;

			// ===DEBUG===
			if (string.IsNullOrEmpty(CashPrice) == true)
			{
				CashPrice ="$" + item.priceInLocalCurrency.ToString("G");
			}

			CashType = item.isoCurrencySymbol;
			VCAward = value;
		}

		/// <summary>
		/// Gives Unknown for any non-store SKU that was not built with the dated copy constructor.
		/// </summary>
		public Availability GetAvailability()
		{
			if (this.Type == GolemSKUType.AppStorePurchase)
			{
				return Availability.Availiable;
			}

			if (cachedAvailability != null)
			{
				return cachedAvailability.Value == true ? Availability.Availiable : Availability.Unavailable;
			}

			return Availability.Unknown;
		}

		public NewSKU GetIsNew()
		{
			if (this.Type == GolemSKUType.AppStorePurchase)
			{
				return NewSKU.NotNew;
			}

			if (cachedNew != null)
			{
				return cachedNew.Value == true ? NewSKU.New : NewSKU.NotNew;
			}

			return NewSKU.Unknown;
		}

		/// <summary>
		/// The window includes both ends: `currentDate` equal to `availableFrom` or `availableTo`
		/// counts as available. A null `availableTo` leaves the window open-ended.
		/// </summary>
		public bool IsAvailable(System.DateTime currentDate)
		{
			if (this.Type == GolemSKUType.AppStorePurchase)
			{
				return true;
			}

			if (availableFrom == null)
			{
				log.Warn(string.Format("SKU {0} has no valid availability starting date", Id));
				return true;
			}

			if (availableTo != null)
			{
				bool valid = availableFrom != null &&
				             currentDate >= availableFrom.Value &&
				             availableTo != null &&
				             currentDate <= availableTo.Value;
				return valid;
			}
			else
			{
				return availableFrom != null && currentDate >= availableFrom.Value;
			}
		}

		/// <summary>
		/// Compares without regard to case. The tag must not be null when tags exist, because
		/// `Equals` is called on it.
		/// </summary>
		public bool ContainsTag(string tag)
		{
			if (this.Type == GolemSKUType.AppStorePurchase)
			{
				return false;
			}

			if (tags != null)
			{
				for (int i = 0; i < tags.Length; i++)
				{
					if (tag.Equals(tags[i], System.StringComparison.InvariantCultureIgnoreCase) == true)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Matches the ID without regard to case, and a null ID matches nothing.
		/// </summary>
		public bool UnlocksItem(string id)
		{
			if (this.Type == GolemSKUType.AppStorePurchase)
			{
				return false;
			}

			if (this.unlocksItems != null)
			{
				for (int i = 0; i < this.unlocksItems.Length; i++)
				{
					if (this.unlocksItems[i].Equals(id, System.StringComparison.InvariantCultureIgnoreCase) == true)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns a new list, so callers can change it without touching the SKU.
		/// </summary>
		public List<string> GetItemUnlocks()
		{
			List<string> list = new List<string>();
			if (this.unlocksItems != null)
			{
				list.AddRange(this.unlocksItems);
			}

			return list;
		}

		public bool UnlocksSKU(string id)
		{
			if (this.Type == GolemSKUType.AppStorePurchase)
			{
				return false;
			}

			if (this.unlocksSKUs != null)
			{
				for (int i = 0; i < this.unlocksSKUs.Length; i++)
				{
					if (this.unlocksSKUs[i].Equals(id, System.StringComparison.InvariantCultureIgnoreCase) == true)
					{
						return true;
					}
				}
			}

			return false;
		}

		public List<string> GetSKUUnlocks()
		{
			List<string> list = new List<string>();
			if (this.unlocksItems != null)
			{
				list.AddRange(this.unlocksSKUs);
			}

			return list;
		}

		/// <summary>
		/// Unlike `UnlocksItem` and `UnlocksSKU`, this does not check the SKU type. It only tests
		/// whether either unlock array is non-empty.
		/// </summary>
		public bool UnlocksAnyGolemItems
		{
			get
			{
				bool unlocksItems = this.unlocksItems != null && this.unlocksItems.Length > 0;
				bool unlocksSKUs = this.unlocksSKUs != null && this.unlocksSKUs.Length > 0;

				return unlocksItems || unlocksSKUs;
			}
		}
	}
}
