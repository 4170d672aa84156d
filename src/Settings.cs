using UnityEngine;

/// <summary>
/// Player settings kept across runs: the chosen language, and the debug figure-number labels.
/// </summary>
public static class Settings
{
	private const string CULTURE_KEY = "Settings.Culture";

	public static bool UseDebugLabels { get; set; }

	public static void SaveCulture(Localize.Strings.Culture culture)
	{
		PlayerPrefs.SetString(CULTURE_KEY, culture.ToString());
		PlayerPrefs.Save();
	}

	public static bool TryGetSavedCulture(out Localize.Strings.Culture culture)
	{
		culture = Localize.Strings.Culture.en;
		return PlayerPrefs.HasKey(CULTURE_KEY) && System.Enum.TryParse(PlayerPrefs.GetString(CULTURE_KEY), out culture);
	}
}
