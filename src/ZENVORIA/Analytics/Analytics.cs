using System.Collections.Generic;

namespace ZENVORIA.Analytics
{
	/// <summary>
	/// The game's analytics hits, handed to the tracker; with no analytics service reachable, that is
	/// the tracker that writes each hit to the "Analytics" log.
	/// </summary>
	public static class Analytics
	{
		private static readonly IAnalyticsTracker tracker = new LogAnalyticsTracker();

		public static void TrackEvent(string category, string action)
		{
			tracker.TrackEvent(category, action);
		}

		public static void TrackEvent(string category, string action, IDictionary<string, string> dimensions)
		{
			tracker.TrackEvent(category, action, dimensions);
		}

		public static void TrackException(string exceptionDescription, bool fatal)
		{
			tracker.TrackException(exceptionDescription, fatal);
		}
	}
}
