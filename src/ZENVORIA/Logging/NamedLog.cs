/*
 * Binds a log name to the static Logger. Each level method forwards the name, the level, the
 * message and any exception to Logger.Write, which checks the level in force for the name and
 * dispatches to the appenders. The log holds no state but its name.
 */
using System;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// The log that <see cref="Logger.GetLogger"/> hands out for a name.
    /// </summary>
    internal sealed class NamedLog : ILog
    {
        private readonly string name;

        public NamedLog(string name)
        {
            this.name = name;
        }

        public bool IsDebugEnabled
        {
            get { return Logger.IsEnabled(name, LogLevel.Debug); }
        }

        public void Debug(object message)
        {
            // The 1 counts this method's own frame. Logger.Write adds one for itself, so a stack
            // captured at Error level starts at the code that called the log.
            Logger.Write(name, LogLevel.Debug, message, null, 1);
        }

        public void Info(object message)
        {
            Logger.Write(name, LogLevel.Info, message, null, 1);
        }

        public void Warn(object message)
        {
            Logger.Write(name, LogLevel.Warn, message, null, 1);
        }

        public void Error(object message)
        {
            Logger.Write(name, LogLevel.Error, message, null, 1);
        }

        public void Error(object message, Exception exception)
        {
            Logger.Write(name, LogLevel.Error, message, exception, 1);
        }
    }
}
