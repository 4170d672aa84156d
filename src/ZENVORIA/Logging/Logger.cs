using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// Hands out named logs and holds the level and the appenders of each name.
    /// Names form a tree by their dots ("Actor.Golem" is under "Actor", every name is under
    /// the root ""): a log without a level of its own follows the nearest name above it, and
    /// an appender added to a name gets the events of that name and of every name under it.
    /// Every event also goes to the program's own appender, which writes it through the
    /// engine's Debug log.
    /// </summary>
    public static class Logger
    {
        private const string UnityLogName = "Unity";
        private const LogLevel DefaultRootLevel = LogLevel.Info;

        private static readonly object sync = new object();
        private static readonly Dictionary<string, NamedLog> logs = new Dictionary<string, NamedLog>();
        private static readonly Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel>();
        private static readonly Dictionary<string, List<ILogAppender>> appenders = new Dictionary<string, List<ILogAppender>>();
        private static readonly ILogAppender consoleAppender = new UnityConsoleAppender(new TextLogFormatter());
        private static bool capturingUnityLogs;

        [ThreadStatic]
        private static bool writingToConsole;

        static Logger()
        {
            levels[string.Empty] = DefaultRootLevel;
        }

        public static ILog GetLogger(string name)
        {
            name = name ?? string.Empty;
            lock (sync)
            {
                NamedLog log;
                if (!logs.TryGetValue(name, out log))
                {
                    log = new NamedLog(name);
                    logs.Add(name, log);
                }
                return log;
            }
        }

        /// <summary>
        /// Sets the level of the named log and of the names under it that have none of their own.
        /// </summary>
        public static void SetLoggerLevel(string name, LogLevel level)
        {
            lock (sync)
            {
                levels[name ?? string.Empty] = level;
            }
        }

        /// <summary>
        /// Gives the level in force for a log that has been obtained or given a level (the root
        /// always has one). False, with <see cref="LogLevel.Off"/>, for a name nothing has used.
        /// </summary>
        public static bool GetLoggerLevel(string name, out LogLevel level)
        {
            name = name ?? string.Empty;
            lock (sync)
            {
                if (!logs.ContainsKey(name) && !levels.ContainsKey(name))
                {
                    level = LogLevel.Off;
                    return false;
                }
                level = EffectiveLevel(name);
                return true;
            }
        }

        /// <summary>
        /// Adds an appender for the events of the named log and the names under it.
        /// </summary>
        public static void AddAppender(string name, ILogAppender appender)
        {
            name = name ?? string.Empty;
            lock (sync)
            {
                List<ILogAppender> list;
                if (!appenders.TryGetValue(name, out list))
                {
                    list = new List<ILogAppender>();
                    appenders.Add(name, list);
                }
                if (!list.Contains(appender))
                {
                    list.Add(appender);
                }
            }
        }

        /// <summary>
        /// Removes every appender added for the name (the program's own appender stays).
        /// </summary>
        public static void ClearAppender(string name)
        {
            lock (sync)
            {
                appenders.Remove(name ?? string.Empty);
            }
        }

        /// <summary>
        /// While true, what the engine logs by other means (Debug.Log and the like) is passed to
        /// the added appenders as events of the log "Unity".
        /// </summary>
        public static bool IsCapturingUnityLogs
        {
            get { return capturingUnityLogs; }
            set
            {
                if (value == capturingUnityLogs)
                {
                    return;
                }
                capturingUnityLogs = value;
                if (value)
                {
                    Application.RegisterLogCallback(OnUnityLog);
                }
                else
                {
                    Application.RegisterLogCallback(null);
                }
            }
        }

        /// <summary>Writes an error as the root log.</summary>
        public static void Error(object message)
        {
            Write(string.Empty, LogLevel.Error, message, null, 1);
        }

        /// <summary>Writes a warning as the root log.</summary>
        public static void Warn(object message)
        {
            Write(string.Empty, LogLevel.Warn, message, null, 1);
        }

        internal static bool IsEnabled(string name, LogLevel level)
        {
            lock (sync)
            {
                return level >= EffectiveLevel(name);
            }
        }

        /// <param name="skipFrames">Frames between the caller of the log and this method.</param>
        internal static void Write(string name, LogLevel level, object message, Exception exception, int skipFrames)
        {
            if (!IsEnabled(name, level))
            {
                return;
            }
            IStackTrace location = level >= LogLevel.Error ? new LogStackTrace(skipFrames + 1) : null;
            Dispatch(name, level, message, exception, location, true);
        }

        private static void OnUnityLog(string condition, string stackTrace, LogType type)
        {
            if (writingToConsole)
            {
                // our own output coming back from the engine's log
                return;
            }
            LogLevel level;
            switch (type)
            {
                case LogType.Log: level = LogLevel.Info; break;
                case LogType.Warning: level = LogLevel.Warn; break;
                default: level = LogLevel.Error; break;
            }
            if (!IsEnabled(UnityLogName, level))
            {
                return;
            }
            Dispatch(UnityLogName, level, condition, null, null, false);
        }

        private static void Dispatch(string name, LogLevel level, object message, Exception exception, IStackTrace location, bool toConsole)
        {
            List<ILogAppender> targets = new List<ILogAppender>();
            lock (sync)
            {
                // the root's appenders first, then each name down to the log's own
                string prefix = string.Empty;
                int start = 0;
                while (true)
                {
                    List<ILogAppender> list;
                    if (appenders.TryGetValue(prefix, out list))
                    {
                        targets.AddRange(list);
                    }
                    if (prefix.Length == name.Length)
                    {
                        break;
                    }
                    int dot = name.IndexOf('.', start);
                    prefix = dot < 0 ? name : name.Substring(0, dot);
                    start = dot + 1;
                }
            }

            if (toConsole)
            {
                writingToConsole = true;
                try
                {
                    consoleAppender.OnLogMessage(name, level, message, exception, location);
                }
                finally
                {
                    writingToConsole = false;
                }
            }
            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].OnLogMessage(name, level, message, exception, location);
            }
        }

        /// <summary>Caller holds the lock.</summary>
        private static LogLevel EffectiveLevel(string name)
        {
            string current = name;
            while (true)
            {
                LogLevel level;
                if (levels.TryGetValue(current, out level))
                {
                    return level;
                }
                if (current.Length == 0)
                {
                    return DefaultRootLevel;
                }
                int dot = current.LastIndexOf('.');
                current = dot < 0 ? string.Empty : current.Substring(0, dot);
            }
        }
    }
}
