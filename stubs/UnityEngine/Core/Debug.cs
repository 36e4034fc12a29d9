// Stand-in for Unity's Debug and Application (Unity is not available here): logs go to standard output and to Application.logMessageReceivedThreaded.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();

        internal static void Write(string condition, string stackTrace, LogType type)
        {
            lock (gate)
            {
                Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
                if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert) Console.WriteLine(stackTrace);
            }
            Application.Raise(condition, stackTrace, type);
        }

        static string Trace() => Environment.StackTrace;
        public static void Log(object message) => Write(message?.ToString() ?? "Null", Trace(), LogType.Log);
        public static void LogError(object message) => Write(message?.ToString() ?? "Null", Trace(), LogType.Error);
        public static void LogException(Exception exception)
        {
            string[] frames = (exception.StackTrace ?? "").Split('\n');
            string trace = string.Join("\n", frames.TakeWhile(f => !f.Contains(" System.Reflection.") && !f.Contains(" UnityEngine.MessageCache.")));
            Write(exception.GetType().Name + ": " + exception.Message, trace, LogType.Exception);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceivedThreaded;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static bool quitRequested;
        /// <summary>
        /// isEditor always answers false in this stub, whereas Unity answers true inside the
        /// editor.
        /// </summary>
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Quit(0);
        /// <summary>
        /// Quit only sets quitRequested and ignores exitCode, whereas Unity closes the player with
        /// that code.
        /// </summary>
        public static void Quit(int exitCode) => quitRequested = true;
    }
}
