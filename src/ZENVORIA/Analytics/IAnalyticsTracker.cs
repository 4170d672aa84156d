namespace ZENVORIA.Analytics
{
    /// <summary>
    /// Interface for Analytic Trackers
    /// </summary>
	public interface IAnalyticsTracker
    {
        /// <summary>
        /// Track app open
        /// </summary>
        void TrackAppOpened();

        /// <summary>
        /// Track a screen/view in the app, such as the PVE menu screens
        /// </summary>
        /// <param name="contentDescription">Description of the content being viewed - should be readable strings</param>
        void TrackAppView(string contentDescription);

        /// <summary>
        /// Track an event in the app - this is a simple key value pair call
        /// </summary>
        /// <param name="category">The category for this event - e.g. PlayerAction</param>
        /// <param name="action">The action id for this event - e.g. Click</param>
        void TrackEvent(string category, string action);
        
        /// <summary>
        /// Track an event in the app - this call tracks event + dimensions as custom variables
        /// </summary>
        /// <param name="category">The category for this event - e.g. PlayerAction</param>
        /// <param name="action">The action id for this event - e.g. Click</param>
        /// <param name="dimensions">The dimensions to send along with the event</param>
        void TrackEvent(string category, string action, System.Collections.Generic.IDictionary<string, string> dimensions);

        /// <summary>
        /// Track a timing call - will log in the app as a timing event with a category, name, and amount of milliseconds
        /// </summary>
        /// <param name="category">The category for this event - e.g. PlayerAction</param>
        /// <param name="name">Name of the timing event</param>
        /// <param name="milliseconds">Amount of time in miliseconds this timing event may have taken</param>
        /// <param name="label">String label that may describe the timing for the event</param>
        void TrackTiming(string category, string name, long milliseconds, string label);

        /// <summary>
        /// Track an exception given a description
        /// </summary>
        /// <param name="exceptionDescription">Description of the exception</param>
        /// <param name="fatal">Whether this exception caused the app to shut down</param>
		void TrackException(string exceptionDescription, bool fatal);
	}
}
