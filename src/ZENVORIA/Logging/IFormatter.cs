using System.IO;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// A log formatter is responsible for writing a log event out to a stream
    /// by performing whatever string formatting is needed.
    /// </summary>
    public interface IFormatter
    {
        /// <summary>
        /// Writes a string to stream at the beginning of each block written
        /// with the <see cref="FormatMessage"/> method.
        /// </summary>
        /// <param name="writer">Output stream</param>
        void FormatHeader(TextWriter writer);

        /// <summary>
        /// Writes a string to the end of each block written
        /// with the <see cref="FormatMessage"/> method.
        /// </summary>
        /// <param name="writer">Output stream</param>
        void FormatFooter(TextWriter writer);

        /// <summary>
        /// Formats a log event or a message to a stream.
        /// </summary>
        /// <param name="writer">Output stream</param>
        /// <param name="logName">The name of the log providing the event or the given message.</param>
        /// <param name="level">The log level (ie. severity) of the event.</param>
        /// <param name="message">A log message, which is usually event data.</param>
        /// <param name="exception">An exception instance, if any, when the event refers to a faulty operation.</param>
        /// <param name="location">A call stack object, which can be used for identifying the location of a log call.</param>
        void FormatMessage(TextWriter writer, string logName, LogLevel level, object message, System.Exception exception, IStackTrace location);
    }
}
