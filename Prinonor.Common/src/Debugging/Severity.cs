namespace Prinonor.Common.Debugging
{
    /// <summary>
    /// Levels of a log message, from the most talkative to the most severe. The other names are
    /// spellings the callers use for the same levels.
    /// </summary>
    public enum Severity
    {
        Verbose = 0,
        Trace = 1,
        Debug = 2,
        Info = 3,
        Warning = 4,
        Error = 5,
        Critical = 6,

        VERBOSE = Verbose,
        Fine = Trace,
        Information = Info,
        Message = Info,
        Notification = Info,
        Warn = Warning,
        warn = Warning,
        ERROR = Error,
        error = Error,
        Exception = Error
    }
}
