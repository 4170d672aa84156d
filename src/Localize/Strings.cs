using System.Globalization;
using System.IO;
using NGettext;
using UnityEngine;

namespace Localize
{
	/// <summary>
	/// The game's own text, translated through the gettext catalog of the current culture
	/// (StreamingAssets/Locale/&lt;culture&gt;/LC_MESSAGES/strings.mo); a text the catalog lacks is shown as written.
	/// </summary>
	public static class Strings
	{
		public enum Culture
		{
			en,
			fr,
			de,
			es,
			it
		}

		private const string DOMAIN = "strings";

		/// <summary>
		/// When set, a text with arguments is only filled in, not translated.
		/// </summary>
		public static bool dontLocalizeFormattedStrings;

		/// <summary>
		/// When set, every text shown through T is bracketed, so text that bypasses translation stands out.
		/// </summary>
		public static bool useDebugLocalization;

		private static Culture? current;
		private static ICatalog catalog;

		/// <summary>
		/// Starts as the culture saved in Settings, else the device's language; setting it loads that culture's translations.
		/// </summary>
		public static Culture culture
		{
			get
			{
				if (current == null)
				{
					Culture saved;
					current = Settings.TryGetSavedCulture(out saved) ? saved : CultureFromSystemLanguage(Application.systemLanguage);
				}
				return current.Value;
			}
			set
			{
				current = value;
				catalog = null;
			}
		}

		private static ICatalog Translations
		{
			get
			{
				if (catalog == null)
				{
					string localeDir = Path.Combine(Application.streamingAssetsPath, "Locale");
					catalog = new Catalog(DOMAIN, localeDir, new CultureInfo(CultureToString(culture)));
				}
				return catalog;
			}
		}

		/// <summary>
		/// The translation of text, with {0}, {1}, ... filled from args; also called on the text itself ("LOADING".T()).
		/// </summary>
		public static string T(this string text, params object[] args)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			string shown;
			if (args == null || args.Length == 0)
			{
				shown = Translations.GetString(text);
			}
			else if (dontLocalizeFormattedStrings)
			{
				shown = string.Format(CultureInfo.InvariantCulture, text, args);
			}
			else
			{
				shown = Translations.GetString(text, args);
			}
			return useDebugLocalization ? "[" + shown + "]" : shown;
		}

		public static string CultureToString(Culture c)
		{
			return c.ToString();
		}

		public static SystemLanguage CultureToSystemLanguage(Culture c)
		{
			switch (c)
			{
				case Culture.fr:
					return SystemLanguage.French;
				case Culture.de:
					return SystemLanguage.German;
				case Culture.es:
					return SystemLanguage.Spanish;
				case Culture.it:
					return SystemLanguage.Italian;
			}
			return SystemLanguage.English;
		}

		/// <summary>
		/// A language without a culture of its own is shown in English.
		/// </summary>
		public static Culture CultureFromSystemLanguage(SystemLanguage language)
		{
			switch (language)
			{
				case SystemLanguage.French:
					return Culture.fr;
				case SystemLanguage.German:
					return Culture.de;
				case SystemLanguage.Spanish:
					return Culture.es;
				case SystemLanguage.Italian:
					return Culture.it;
			}
			return Culture.en;
		}
	}
}
