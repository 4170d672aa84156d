// Stand-in for the game engine: PlayerPrefs, small settings kept in a file in persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		// one "key<TAB>kind<TAB>value" line each, with \, tab and newline escaped
		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null)
					return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
				{
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						int tab = line.IndexOf('\t');
						if (tab < 0)
							continue;
						values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				}
				return values;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> kv in Values)
				sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}

		// Values are written through at once, so a run that ends without Save keeps them.
		static void Set(string key, string kindAndValue)
		{
			Values[key] = kindAndValue;
			Save();
		}

		static bool TryGet(string key, char kind, out string value)
		{
			string stored;
			value = null;
			if (!Values.TryGetValue(key, out stored) || stored.Length < 2 || stored[0] != kind)
				return false;
			value = stored.Substring(2);
			return true;
		}

		public static void SetString(string key, string value) { Set(key, "s:" + (value ?? "")); }
		public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture)); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return TryGet(key, 's', out v) ? v : defaultValue;
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v;
			int i;
			return TryGet(key, 'i', out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v;
			float f;
			return TryGet(key, 'f', out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			// As with Set, a deletion reaches the file at once, whereas Unity keeps changes in
			// memory until Save or a normal quit.
			if (Values.Remove(key))
				Save();
		}

	}
}
