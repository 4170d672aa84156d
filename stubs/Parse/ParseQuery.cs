// Stands in for the hosted backend SDK (Parse): a query over one class of the local store, filtering
// and ordering the stored objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseQuery<T> where T : ParseObject
	{
		private readonly string className;
		private readonly List<KeyValuePair<string, JsonNode>> equalTo = new List<KeyValuePair<string, JsonNode>>();
		private string orderKey;
		private bool descending;

		internal ParseQuery(string className)
		{
			this.className = className;
		}

		/// <summary>
		/// Each call adds a condition; a list field matches when it holds the value.
		/// </summary>
		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			equalTo.Add(new KeyValuePair<string, JsonNode>(key, LocalStore.Encode(value)));
			return this;
		}

		public ParseQuery<T> OrderByDescending(string key)
		{
			orderKey = key;
			descending = true;
			return this;
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return FindAsync(CancellationToken.None);
		}

		public Task<IEnumerable<T>> FindAsync(CancellationToken cancellationToken)
		{
			return ParseObject.Run(cancellationToken, () => Find(null));
		}

		public Task<T> GetAsync(string objectId, CancellationToken cancellationToken)
		{
			return ParseObject.Run(cancellationToken, () =>
			{
				T found = Find(objectId).FirstOrDefault();
				if (found == null)
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results found for query.");
				}
				return found;
			});
		}

		private IEnumerable<T> Find(string onlyId)
		{
			// Every matching record is returned, with sorting done here after the read; a query to
			// a Parse server with no limit set returns at most 100 results.
			List<T> found = LocalStore.Run(false, root =>
			{
				List<T> matches = new List<T>();
				foreach (KeyValuePair<string, JsonNode> pair in LocalStore.Table(root, className))
				{
					JsonObject record = (JsonObject)pair.Value;
					if ((onlyId == null || pair.Key == onlyId) && Matches(record))
					{
						T item = (T)ParseObject.Create(className);
						item.ReadRecord(pair.Key, record);
						matches.Add(item);
					}
				}
				return matches;
			});
			if (orderKey != null)
			{
				Comparison<T> byKey = (a, b) => LocalStore.Compare(Field(a, orderKey), Field(b, orderKey));
				found.Sort(descending ? (a, b) => byKey(b, a) : byKey);
			}
			return found;
		}

		private static object Field(T item, string key)
		{
			object value;
			return item.TryGetValue(key, out value) ? value : null;
		}

		private bool Matches(JsonObject record)
		{
			foreach (KeyValuePair<string, JsonNode> condition in equalTo)
			{
				JsonNode stored = record[condition.Key];
				JsonArray list = stored as JsonArray;
				bool match = JsonNode.DeepEquals(stored, condition.Value) || (list != null && list.Any(item => JsonNode.DeepEquals(item, condition.Value)));
				if (!match)
				{
					return false;
				}
			}
			return true;
		}
	}
}
