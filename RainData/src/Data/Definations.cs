namespace Rain.Data
{
    /// <summary>
    /// Log severity and the log callback that the library's helpers take. Config derives from
    /// this class, so Config.LogLevel and Config.LOG_LEVEL are the same enum the program logs with.
    /// </summary>
    public class Definations
    {
        public enum LogLevel
        {
            DEBUG = 0,
            Debug = DEBUG,
            debug = DEBUG,
            INFO = 1,
            WARN = 2,
            WARNING = WARN,
            ERROR = 3,
            Error = ERROR,
            CRITICAL = 4
        }

        public delegate void LogHandler(string msg, LogLevel level);
    }
}
