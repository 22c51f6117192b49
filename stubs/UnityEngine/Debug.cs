// Stand-in for UnityEngine.Debug: messages go to standard error when APP_LOG is set (APP_LOG=error:
// errors only, any other value: all); errors and exceptions are kept (StandIn.Kept "error").
using System;
using StandIn;

namespace UnityEngine
{
    public class Debug
    {
        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            Write("Log", message, false);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message, false);
        }

        public static void LogError(object message)
        {
            Write("Error", message, true);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error", message, true);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception, true);
        }

        /// <summary>There is no console window to clear.</summary>
        public static void ClearDeveloperConsole()
        {
        }

        static void Write(string level, object message, bool error)
        {
            string text = message == null ? "Null" : message.ToString();
            if (error)
                Kept.Keep("error", text);
            string mode = Environment.GetEnvironmentVariable("APP_LOG");
            if (!string.IsNullOrEmpty(mode) && (error || mode != "error"))
                Console.Error.WriteLine(level + ": " + text);
        }
    }
}
