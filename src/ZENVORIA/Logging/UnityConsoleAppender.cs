/*
 * Turns each event into one string with the given formatter's header, message and footer. It then
 * hands that string to the engine's Debug log at the matching severity. Logger calls it for every
 * event that passes the level check, with a per-thread flag set so that captured engine output
 * ignores these lines.
 */
using System;
using System.IO;
using UnityEngine;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// The program's own appender: writes each event through the engine's Debug log, as a
    /// warning or an error where the level says so.
    /// </summary>
    internal sealed class UnityConsoleAppender : ILogAppender
    {
        private readonly IFormatter formatter;

        public UnityConsoleAppender(IFormatter formatter)
        {
            this.formatter = formatter;
        }

        public void OnLogMessage(string logName, LogLevel level, object message, Exception exception, IStackTrace location)
        {
            string text;
            using (StringWriter writer = new StringWriter())
            {
                formatter.FormatHeader(writer);
                formatter.FormatMessage(writer, logName, level, message, exception, location);
                formatter.FormatFooter(writer);
                // The footer's trailing line break is trimmed, so the console entry ends with the
                // text itself.
                text = writer.ToString().TrimEnd('\n');
            }
            switch (level)
            {
                case LogLevel.Error:
                    UnityEngine.Debug.LogError(text);
                    break;
                case LogLevel.Warn:
                    UnityEngine.Debug.LogWarning(text);
                    break;
                // Debug, Info and any other level go out as a plain Log entry.
                default:
                    UnityEngine.Debug.Log(text);
                    break;
            }
        }
    }
}
