/*
 * Turns each analytics hit into one Info line in the "Analytics" log: every public method builds a
 * text from its arguments and passes it, with a hit type, to Hit, which writes the hit type, a
 * space, then the text.
 */
using System.Collections.Generic;
using System.Text;
using ZENVORIA.Analytics.Google;
using ZENVORIA.Logging;

namespace ZENVORIA.Analytics
{
    /// <summary>
    /// A tracker that records each hit, by its hit type, in the log "Analytics": there is no
    /// analytics service to send them to.
    /// </summary>
    internal sealed class LogAnalyticsTracker : IAnalyticsTracker
    {
        private static readonly ILog log = Logger.GetLogger("Analytics");

        public void TrackAppOpened()
        {
            // App opening is logged as an app view with the fixed text "opened".
            Hit(HitTypes.APP_VIEW, "opened");
        }

        public void TrackAppView(string contentDescription)
        {
            Hit(HitTypes.APP_VIEW, contentDescription);
        }

        public void TrackEvent(string category, string action)
        {
            Hit(HitTypes.EVENT, category + "/" + action);
        }

        public void TrackEvent(string category, string action, IDictionary<string, string> dimensions)
        {
            StringBuilder builder = new StringBuilder(category + "/" + action);
            // With null dimensions only "category/action" is logged; otherwise each pair follows
            // as " key=value" in the dictionary's enumeration order, e.g. "Menu/Tap mode=lobby".
            if (dimensions != null)
            {
                foreach (KeyValuePair<string, string> dimension in dimensions)
                {
                    builder.Append(' ').Append(dimension.Key).Append('=').Append(dimension.Value);
                }
            }
            Hit(HitTypes.EVENT, builder.ToString());
        }

        public void TrackTiming(string category, string name, long milliseconds, string label)
        {
            // E.g. "Battle", "Load", 250, "intro" gives "Battle/Load 250 ms intro".
            Hit(HitTypes.TIMING, category + "/" + name + " " + milliseconds + " ms " + label);
        }

        public void TrackException(string exceptionDescription, bool fatal)
        {
            Hit(HitTypes.EXCEPTION, (fatal ? "fatal: " : string.Empty) + exceptionDescription);
        }

        private static void Hit(string hitType, string text)
        {
            log.Info(hitType + " " + text);
        }
    }
}
