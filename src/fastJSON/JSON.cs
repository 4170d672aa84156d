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
        /// Parses one JSON value; throws a FormatException on text that is not JSON.
        /// </summary>
        public static object Parse(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException("json");
            }
            int index = 0;
            object value = ParseValue(json, ref index);
            SkipWhitespace(json, ref index);
            if (index < json.Length)
            {
                throw Error(json, index, "unexpected text after the value");
            }
            return value;
        }

        private static object ParseValue(string json, ref int index)
        {
            SkipWhitespace(json, ref index);
            if (index >= json.Length)
            {
                throw Error(json, index, "a value was expected");
            }
            char c = json[index];
            switch (c)
            {
                case '{': return ParseObject(json, ref index);
                case '[': return ParseArray(json, ref index);
                case '"': return ParseString(json, ref index);
                case 't': ExpectWord(json, ref index, "true"); return true;
                case 'f': ExpectWord(json, ref index, "false"); return false;
                case 'n': ExpectWord(json, ref index, "null"); return null;
            }
            if (c == '-' || (c >= '0' && c <= '9'))
            {
                return ParseNumber(json, ref index);
            }
            throw Error(json, index, "unexpected character '" + c + "'");
        }

        private static System.Collections.Hashtable ParseObject(string json, ref int index)
        {
            System.Collections.Hashtable table = new System.Collections.Hashtable();
            index++;
            SkipWhitespace(json, ref index);
            if (index < json.Length && json[index] == '}')
            {
                index++;
                return table;
            }
            while (true)
            {
                SkipWhitespace(json, ref index);
                if (index >= json.Length || json[index] != '"')
                {
                    throw Error(json, index, "a field name was expected");
                }
                string name = ParseString(json, ref index);
                SkipWhitespace(json, ref index);
                if (index >= json.Length || json[index] != ':')
                {
                    throw Error(json, index, "':' was expected");
                }
                index++;
                table[name] = ParseValue(json, ref index);
                SkipWhitespace(json, ref index);
                if (index < json.Length && json[index] == ',')
                {
                    index++;
                    continue;
                }
                if (index < json.Length && json[index] == '}')
                {
                    index++;
                    return table;
                }
                throw Error(json, index, "',' or '}' was expected");
            }
        }

        private static System.Collections.ArrayList ParseArray(string json, ref int index)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            index++;
            SkipWhitespace(json, ref index);
            if (index < json.Length && json[index] == ']')
            {
                index++;
                return list;
            }
            while (true)
            {
                list.Add(ParseValue(json, ref index));
                SkipWhitespace(json, ref index);
                if (index < json.Length && json[index] == ',')
                {
                    index++;
                    continue;
                }
                if (index < json.Length && json[index] == ']')
                {
                    index++;
                    return list;
                }
                throw Error(json, index, "',' or ']' was expected");
            }
        }

        private static string ParseString(string json, ref int index)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            index++;
            while (index < json.Length)
            {
                char c = json[index++];
                if (c == '"')
                {
                    return builder.ToString();
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (index >= json.Length)
                {
                    break;
                }
                char escaped = json[index++];
                switch (escaped)
                {
                    case '"': builder.Append('"'); break;
                    case '\\': builder.Append('\\'); break;
                    case '/': builder.Append('/'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u':
                        int code;
                        if (index + 4 > json.Length || !int.TryParse(json.Substring(index, 4), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out code))
                        {
                            throw Error(json, index, "four hex digits were expected");
                        }
                        builder.Append((char)code);
                        index += 4;
                        break;
                    default:
                        throw Error(json, index - 1, "unknown escape '\\" + escaped + "'");
                }
            }
            throw Error(json, index, "the string is not closed");
        }

        private static double ParseNumber(string json, ref int index)
        {
            int start = index;
            while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0)
            {
                index++;
            }
            double number;
            if (!double.TryParse(json.Substring(start, index - start), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                throw Error(json, start, "malformed number");
            }
            return number;
        }

        private static void ExpectWord(string json, ref int index, string word)
        {
            if (string.CompareOrdinal(json, index, word, 0, word.Length) != 0)
            {
                throw Error(json, index, "'" + word + "' was expected");
            }
            index += word.Length;
        }

        private static void SkipWhitespace(string json, ref int index)
        {
            while (index < json.Length && char.IsWhiteSpace(json[index]))
            {
                index++;
            }
        }

        private static FormatException Error(string json, int index, string what)
        {
            return new FormatException("JSON: " + what + " at position " + index);
        }
    }
}
