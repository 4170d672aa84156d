using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// An appender that keeps the last events in memory (at most the given number of lines,
    /// oldest dropped first), for a report of what led up to a problem, and tells a callback
    /// when an error arrives.
    /// </summary>
    public class RollingLogCapture : ILogAppender
    {
        private readonly string name;
        private readonly int maxLines;
        private readonly Queue<string> lines = new Queue<string>();
        private readonly IFormatter formatter = new TextLogFormatter();
        private Action errorReceivedCallback;

        public RollingLogCapture(string name, int maxLines)
        {
            this.name = name;
            this.maxLines = Math.Max(1, maxLines);
        }

        /// <summary>
        /// The callback runs on every event of the Error level; null stops it.
        /// </summary>
        public void SetErrorReceivedCallback(Action callback)
        {
            errorReceivedCallback = callback;
        }

        public void OnLogMessage(string logName, LogLevel level, object message, Exception exception, IStackTrace location)
        {
            string text;
            using (StringWriter writer = new StringWriter())
            {
                formatter.FormatHeader(writer);
                formatter.FormatMessage(writer, logName, level, message, exception, location);
                formatter.FormatFooter(writer);
                text = writer.ToString();
            }
            lock (lines)
            {
                foreach (string line in text.TrimEnd('\n').Split('\n'))
                {
                    lines.Enqueue(line);
                }
                while (lines.Count > maxLines)
                {
                    lines.Dequeue();
                }
            }
            if (level >= LogLevel.Error && errorReceivedCallback != null)
            {
                errorReceivedCallback();
            }
        }

        /// <summary>
        /// The captured lines, oldest first, under a line with the capture's name.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(name).Append('\n');
            lock (lines)
            {
                foreach (string line in lines)
                {
                    builder.Append(line).Append('\n');
                }
            }
            return builder.ToString();
        }
    }
}
