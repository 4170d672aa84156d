namespace ZENVORIA.Logging
{
    /// <summary>
    /// Log level is an enumeration indicating the severity of a log event or descriptions of application trace messages.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Indicates greater details useful for debugging an application.</summary>
        Debug,
        /// <summary>Indicates information with the intent of documenting the application's common behavior.</summary>
        Info,
        /// <summary>Indicates significant impacts in the availability of the application's features.</summary>
        Warn,
        /// <summary>Indicates binary decisions that lead to unrecoverable behavior in a given task.</summary>
        Error,
        /// <summary>Above every severity: a logger set to it reports nothing.</summary>
        Off
    }
}
