namespace ZENVORIA.Logging
{
    /// <summary>
    /// A named log. A message goes out only when its level is at or above the level in force
    /// for the log's name (see <see cref="Logger.SetLoggerLevel"/>).
    /// </summary>
    public interface ILog
    {
        /// <summary>True when Debug messages of this log are written.</summary>
        bool IsDebugEnabled { get; }

        void Debug(object message);
        void Info(object message);
        void Warn(object message);
        void Error(object message);
        void Error(object message, System.Exception exception);
    }
}
