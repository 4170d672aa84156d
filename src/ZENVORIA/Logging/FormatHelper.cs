namespace ZENVORIA.Logging
{
    /// <summary>
    /// Text forms of logging values, as they appear in log output.
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// The upper-case name of a level, at most five characters ("DEBUG", "INFO", "WARN", "ERROR", "OFF").
        /// </summary>
        public static string ToString(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return "DEBUG";
                case LogLevel.Info: return "INFO";
                case LogLevel.Warn: return "WARN";
                case LogLevel.Error: return "ERROR";
                case LogLevel.Off: return "OFF";
            }
            return level.ToString().ToUpperInvariant();
        }
    }
}
