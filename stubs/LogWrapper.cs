// Stand-in for the application's logging library (LogWrapper and its logger in namespace log):
// each call writes one line on standard error.
using System;

namespace log
{
    public class Logger
    {
        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Fatal(string message)
        {
            Write("FATAL", message);
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message));
        }
    }
}

public static class LogWrapper
{
    public static readonly log.Logger Logger = new log.Logger();
}
