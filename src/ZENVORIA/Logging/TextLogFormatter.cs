using System;
using System.IO;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// The program's own formatter: one block per event, "time LEVEL [log] message", then the
    /// exception and the call site when there are any, ended by a line break.
    /// </summary>
    internal sealed class TextLogFormatter : IFormatter
    {
        public void FormatHeader(TextWriter writer)
        {
            writer.Write(DateTime.Now.ToString("HH:mm:ss.fff"));
            writer.Write(' ');
        }

        public void FormatFooter(TextWriter writer)
        {
            writer.Write('\n');
        }

        public void FormatMessage(TextWriter writer, string logName, LogLevel level, object message, Exception exception, IStackTrace location)
        {
            writer.Write(string.Format("{0,-5} [{1}] {2}", FormatHelper.ToString(level), logName, message == null ? "null" : message.ToString()));
            if (exception != null)
            {
                writer.Write('\n');
                writer.Write(exception.ToString());
            }
            if (location != null && location.FrameCount > 0)
            {
                writer.Write('\n');
                writer.Write(location.ToString().TrimEnd('\n'));
            }
        }
    }
}
