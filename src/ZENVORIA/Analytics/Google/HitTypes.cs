namespace ZENVORIA.Analytics.Google
{
    /// <summary>
    /// Hit types for events sent to Google Analytics
    /// </summary>
    public static class HitTypes
    {
        ///<summary>Event hit type for logging events</summary>
        public const string EVENT = "event";

        ///<summary>App view hit type for logging app-views</summary>
        public const string APP_VIEW = "appview";

        ///<summary>Exception hit type for logging app exceptions</summary>
        public const string EXCEPTION = "exception";

        ///<summary>Item hit type for logging line (external) items</summary>
        public const string ITEM = "item";

        ///<summary>Social hit type for logging social network actions (such as likes, tweets, subscribes, etc)</summary>
        public const string SOCIAL = "social";

        ///<summary>Timing hit type for logging app timing events</summary>
        public const string TIMING = "timing";

        ///<summary>Transaction hit type for logging transaction-based data (such as eCommerce or in-app items sold)</summary>
        public const string TRANSACTION = "transaction";
    }
}
