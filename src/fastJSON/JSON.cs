#pragma warning disable 1591

using System;
using UnityEngine;

namespace fastJSON
{
    /// <summary>
    /// Used to make fastJSON use Deserialize(string) instead of constructors. This is handy in situations where you don't control object construction, and hence they don't contain the default constructor.
    /// </summary>
    /// <param name="data">The serialized JSON representation of the object</param>
    public delegate object Deserialize(string data);

    /// <summary>
    /// Use it to override the default serialization of objects and component types you specify
    /// </summary>
    public delegate string Serialize(object data);

    /// <summary>
    /// Pairs a member name with its cached getter, so each read avoids reflection.
    /// </summary>
    internal struct Getters
    {
        public string Name;
        public FastJSONReflection.GenericGetter Getter;
    }

    /// <summary>
    /// Bit values: a property info may be both Filled and CanWrite.
    /// </summary>
    [Flags]
    internal enum myPropInfoFlags : int
    {
        /// <summary>
        /// Set once the property info is populated.
        /// </summary>
        Filled = 1,
        /// <summary>
        /// Set when the member accepts assignment during deserialization.
        /// </summary>
        CanWrite = 2,
    }

    /// <summary>
    /// Reads JSON text into plain values: an object becomes a Hashtable, an array an ArrayList,
    /// a number a double, and strings, true, false and null their own values.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Parses one JSON value with System.Text.Json; throws a FormatException on text that is not JSON.
        /// </summary>
        public static object Parse(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException("json");
            }
            try
            {
                using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(json))
                {
                    return ToValue(document.RootElement);
                }
            }
            catch (System.Text.Json.JsonException e)
            {
                throw new FormatException("JSON: " + e.Message, e);
            }
        }

        private static object ToValue(System.Text.Json.JsonElement element)
        {
            switch (element.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    System.Collections.Hashtable table = new System.Collections.Hashtable();
                    foreach (System.Text.Json.JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = ToValue(property.Value);
                    }
                    return table;
                case System.Text.Json.JsonValueKind.Array:
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    foreach (System.Text.Json.JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToValue(item));
                    }
                    return list;
                case System.Text.Json.JsonValueKind.String: return element.GetString();
                case System.Text.Json.JsonValueKind.Number: return element.GetDouble();
                case System.Text.Json.JsonValueKind.True: return true;
                case System.Text.Json.JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
