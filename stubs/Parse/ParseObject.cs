// Stands in for the hosted backend SDK (Parse): an object of a backend class, saved, fetched and
// deleted in the local store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		private readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		private readonly HashSet<string> dirty = new HashSet<string>();
		private ParseACL acl;
		private bool aclDirty;

		public ParseObject(string className)
		{
			ClassName = className;
			IsDataAvailable = true;
		}

		internal static ParseObject Create(string className)
		{
			return className == LocalStore.UserClass ? new ParseUser() : new ParseObject(className);
		}

		internal string ClassName { get; private set; }

		public string ObjectId { get; set; }

		public DateTime? UpdatedAt { get; private set; }

		/// <summary>
		/// False for an object known only by its id (a reference read from another object) until it is fetched.
		/// </summary>
		public bool IsDataAvailable { get; internal set; }

		public ParseACL ACL
		{
			get { return acl; }
			set
			{
				acl = value;
				aclDirty = true;
			}
		}

		public object this[string key]
		{
			get
			{
				object value;
				if (!fields.TryGetValue(key, out value))
				{
					throw new KeyNotFoundException("The object has no field " + key);
				}
				return value;
			}
			set
			{
				fields[key] = value;
				dirty.Add(key);
			}
		}

		public T Get<T>(string key)
		{
			T value;
			if (!fields.ContainsKey(key))
			{
				throw new KeyNotFoundException("The object has no field " + key);
			}
			if (!LocalStore.TryConvert(fields[key], out value))
			{
				throw new InvalidCastException("Field " + key + " is not a " + typeof(T).Name);
			}
			return value;
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			if (fields.TryGetValue(key, out value) && LocalStore.TryConvert(value, out result))
			{
				return true;
			}
			result = default(T);
			return false;
		}

		public void AddToList(string key, object value)
		{
			object current;
			List<object> list = new List<object>();
			if (fields.TryGetValue(key, out current) && current is IEnumerable && !(current is string))
			{
				foreach (object item in (IEnumerable)current)
				{
					list.Add(item);
				}
			}
			// The whole list, rebuilt from this local copy, is set and marked changed, so the next
			// save writes it over the stored list; the Parse SDK's AddToList instead sends an
			// atomic add that the server applies to the list it holds.
			list.Add(value);
			this[key] = list;
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		#region Store

		/// <summary>
		/// Takes the stored record's fields; names starting with "_" are the backend's own and stay hidden.
		/// </summary>
		internal void ReadRecord(string objectId, JsonObject record)
		{
			ObjectId = objectId;
			fields.Clear();
			dirty.Clear();
			acl = null;
			aclDirty = false;
			foreach (KeyValuePair<string, JsonNode> pair in record)
			{
				// The stored createdAt is dropped and this stub offers no CreatedAt property,
				// unlike the Parse SDK's ParseObject, which exposes one.
				if (pair.Key == "createdAt" || pair.Key.StartsWith("_"))
				{
					continue;
				}
				if (pair.Key == "updatedAt")
				{
					UpdatedAt = LocalStore.ReadStamp(pair.Value);
				}
				else if (pair.Key == "ACL")
				{
					acl = ParseACL.FromJson(pair.Value as JsonObject);
				}
				else
				{
					fields[pair.Key] = LocalStore.Decode(pair.Value);
				}
			}
			IsDataAvailable = true;
		}

		/// <summary>
		/// Writes the changed fields into the record; a user checks its name and email are free and hashes a new password.
		/// </summary>
		internal virtual void WriteRecord(JsonObject root, JsonObject record)
		{
			foreach (string key in dirty)
			{
				record[key] = LocalStore.Encode(fields[key]);
			}
			if (aclDirty)
			{
				record["ACL"] = acl == null ? null : acl.ToJson();
			}
		}

		internal virtual void OnSaved()
		{
			dirty.Clear();
			aclDirty = false;
		}

		public Task SaveAsync()
		{
			return SaveAsync(CancellationToken.None);
		}

		public Task SaveAsync(CancellationToken cancellationToken)
		{
			return Run(cancellationToken, () =>
			{
				DateTime? saved = LocalStore.Run(true, root =>
				{
					JsonObject record;
					if (string.IsNullOrEmpty(ObjectId))
					{
						if (ClassName == LocalStore.UserClass)
						{
							throw new ParseException(ParseException.ErrorCode.SessionMissing, "A new user is created by signing up.");
						}
						record = new JsonObject();
						WriteRecord(root, record);
						string objectId;
						LocalStore.Insert(root, ClassName, record, out objectId);
						ObjectId = objectId;
					}
					else
					{
						record = LocalStore.Record(root, ClassName, ObjectId);
						if (record == null)
						{
							throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found for update.");
						}
						WriteRecord(root, record);
						record["updatedAt"] = LocalStore.Stamp(DateTime.UtcNow);
					}
					return LocalStore.ReadStamp(record["updatedAt"]);
				});
				UpdatedAt = saved;
				OnSaved();
				return true;
			});
		}

		public Task<ParseObject> FetchAsync(CancellationToken cancellationToken)
		{
			return Run(cancellationToken, () =>
			{
				JsonObject record = LocalStore.Run(false, root => LocalStore.Record(root, ClassName, ObjectId));
				if (record == null)
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
				}
				ReadRecord(ObjectId, record);
				return this;
			});
		}

		public Task DeleteAsync(CancellationToken cancellationToken)
		{
			return Run(cancellationToken, () =>
			{
				bool removed = LocalStore.Run(true, root => !string.IsNullOrEmpty(ObjectId) && LocalStore.Table(root, ClassName).Remove(ObjectId));
				if (!removed)
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found for delete.");
				}
				return true;
			});
		}

		/// <summary>
		/// Backend calls complete later on another thread, as a network call does; a failure is carried
		/// by the task, as callers poll it.
		/// </summary>
		internal static Task<T> Run<T>(CancellationToken cancellationToken, Func<T> work)
		{
			return Task.Run(work, cancellationToken);
		}

		#endregion
	}
}
