namespace ZENVORIA.Logging
{
    /// <summary>
    /// An appender can add several other behaviors to the logging framework,
    /// such as destinations for log messages and other services.
    /// </summary>
    public interface ILogAppender
    {
        /// <summary>
        /// This method is triggered before any <see cref="ILog"/> instances
        /// resend log messages to their exclusive appenders.
        /// </summary>
        /// <param name="logName">The name of the log that created the message.</param>
        /// <param name="level">The log level (or severity) of the event.</param>
        /// <param name="message">The message itself, which may be any type of object, but usually a string.</param>
        /// <param name="exception">An exception object when the event is the result of a faulty operation. May be null.</param>
        /// <param name="location">A stack trace object for retrieving call stack details about where the log call was created.</param>
        void OnLogMessage(string logName, LogLevel level, object message, System.Exception exception, IStackTrace location);
    }
}
