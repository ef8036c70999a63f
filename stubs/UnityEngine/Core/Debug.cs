// Stand-in for the Unity engine: Debug logging (standard output + Application.logMessageReceived).
using System;
using System.Diagnostics;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public partial interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    /// <summary>The default log handler: one line on standard output, then Application.logMessageReceived.</summary>
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        /// <summary>
        /// The context argument is ignored here and only the text reaches the output, whereas Unity
        /// uses the context object to highlight that object when the Console entry is selected.
        /// </summary>
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            string trace = logType == LogType.Log ? "" : new StackTrace(3, false).ToString();
            Debug.Emit(msg, trace, logType);
        }

        public void LogException(Exception exception, Object context)
        {
            Debug.Emit($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public sealed partial class Debug
    {
        private static readonly object s_Lock = new object();
        private static readonly ILogHandler unityLogger = new ConsoleLogHandler();
        /// <summary>
        /// This stub always reports a debug build, whereas Unity returns false in non-development
        /// player builds.
        /// </summary>
        public static bool isDebugBuild => true;

        internal static string Str(object message) => message == null ? "Null" : message.ToString();

        /// <summary>Writes the line and raises the log event (what every log call ends in).</summary>
        internal static void Emit(string condition, string stackTrace, LogType type)
        {
            lock (s_Lock)
            {
                string prefix = type == LogType.Log ? "" : type + ": ";
                // Each entry goes to standard output as one line with embedded newlines escaped,
                // rather than to Unity's Console and log file.
                Console.Out.WriteLine(prefix + condition.Replace("\r", "").Replace("\n", "\\n"));
                Console.Out.Flush();
            }
            Application.RaiseLog(condition, stackTrace, type);
        }

        private static void Log(LogType type, object message, Object context) => unityLogger.LogFormat(type, context, "{0}", Str(message));

        public static void Log(object message) => Log(LogType.Log, message, null);
        public static void Log(object message, Object context) => Log(LogType.Log, message, context);
        public static void LogWarning(object message) => Log(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Log(LogType.Warning, message, context);
        public static void LogError(object message) => Log(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Log(LogType.Error, message, context);
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Log, context, format, args);
        public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, null, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, context, format, args);
        public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, null, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Error, context, format, args);
    }
}
