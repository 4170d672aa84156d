/// <summary>
/// Settings of this build that the debug module changes once an account is known.
/// </summary>
public static class BuildConfiguration
{
	/// <summary>
	/// When set, a logged error opens the debug interface.
	/// </summary>
	public static bool ERRORS_OPEN_DEBUG_INTERFACE = false;

	/// <summary>
	/// The NewsFeed object that holds the message of the day; the live one until an account picks another.
	/// </summary>
	public static string MESSAGE_OF_THE_DAY_OBJECT_ID = "dlnEmvDzA1";
}
