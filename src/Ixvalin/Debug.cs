/*
 * A static logging facade that passes each call straight to UnityEngine.Debug and, once the class
 * is first touched, hooks Unity's log stream so that messages are mirrored into a native Java
 * logger class. Exception entries are also raised to any subscribers of UnhandledExceptionhandler,
 * such as UI code. SendCrashReport builds a text report from the condition, the stack trace and
 * the GetSystemInfo snapshot. It posts that report asynchronously to the configured crash report
 * URL and reports the outcome through an optional callback.
 */
using System;
using System.Net;
using UnityEngine;
using UnityEngine.SceneManagement;

// ++ Unity Crash 로그도 함께 핸들링함
namespace IxvaLin
{
    public static class Debug
    {
        /// <summary>
        /// A C# static constructor runs once, just before the first member of this class is used.
        /// Unity messages logged before that first use are therefore not mirrored to the native
        /// logger.
        /// </summary>
        static Debug()
        {
            Application.logMessageReceived += ApplicationOnLogMessageReceived;
        }

        /// <summary>
        /// Receives the condition and stack trace of each Exception-type log, raised from
        /// OnUnhandledExceptionhandler.
        /// </summary>
        public static event UnhandledExceptionThrowed UnhandledExceptionhandler;

        /// <summary>
        /// Exceptions go to the event and then to logError. Errors go only to logError. Every other
        /// type, including plain Log and Assert, goes to logWarning with the condition alone, so
        /// its stack trace is dropped.
        /// </summary>
        private static void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Unhandled Exception 발생
            if (type == LogType.Exception)
            {
                OnUnhandledExceptionhandler(condition, stackTrace);
            }

            // CrashReport를 위해 Native로 Error log 기록, condition - Error Message, stackTrace - Unity Callstack
            if (type == LogType.Exception || type == LogType.Error)
            {
                AndroidJavaClass exceptionLoggerClass = new AndroidJavaClass("com.ixvalin.util.Logger");
                // The payload joins type, message and stack trace with pipes, for example
                // "Error|Save failed|at Foo.Bar()".
                exceptionLoggerClass.CallStatic("logError", string.Format("{0}|{1}|{2}", type, condition, stackTrace));
                // Returning here keeps errors and exceptions from also being sent as warnings.
                return;
            }

            AndroidJavaClass warningLoggerClass = new AndroidJavaClass("com.ixvalin.util.Logger");
            warningLoggerClass.CallStatic("logWarning", condition);
        }

        /// <summary>
        /// These wrappers add nothing themselves. Their output returns through Unity's
        /// logMessageReceived into ApplicationOnLogMessageReceived, and from there to the native
        /// side.
        /// </summary>
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogFormat(string format, params object[] message)
        {
            UnityEngine.Debug.LogFormat(format, message);
        }

        public static void Log(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.Log(message, context);
        }

        public static void LogFormat(UnityEngine.Object context, string format, params object[] message)
        {
            UnityEngine.Debug.LogFormat(context, format, message);
        }


        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] message)
        {
            UnityEngine.Debug.LogErrorFormat(format, message);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogError(message, context);
        }

        public static void LogErrorFormat(UnityEngine.Object context, string format, params object[] message)
        {
            UnityEngine.Debug.LogErrorFormat(context, format, message);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void LogWarning(object message, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogWarning(message, context);
        }

        public static void LogWarningFormat(string format, params object[] message)
        {
            UnityEngine.Debug.LogWarningFormat(format, message);
        }

        /// <summary>
        /// Unity logs these as LogType.Exception, so they also raise UnhandledExceptionhandler.
        /// </summary>
        public static void LogException(Exception exception)
        {
            UnityEngine.Debug.LogException(exception);
        }

        public static void LogException(Exception exception, UnityEngine.Object context)
        {
            UnityEngine.Debug.LogException(exception, context);
        }

        /// <summary>
        /// Returns 23 "key: value" lines joined by "\n", with no newline after the last one. The
        /// key loadedLevelName holds the active scene's name.
        /// </summary>
        internal static string GetSystemInfo()
        {
            return string.Format("deviceModel: {0}\n" +
                        "deviceName: {1}\n" +
                        "deviceType: {2}\n" +
                        "deviceUniqueIdentifier: {3}\n" +
                        "operatingSystem: {4}\n" +
                        "systemMemorySize: {5}\n" +
                        "processorCount: {6}\n" +
                        "processorType: {7}\n" +
                        "graphicsDeviceName: {8}\n" +
                        "graphicsDeviceType: {9}\n" +
                        "graphicsDeviceVendor: {10}\n" +    
                        "graphicsMemorySize: {11}\n" +
                        "maxTextureSize: {12}\n" +
                        "loadedLevelName: {13}\n" +
                        "unityVersion: {14}\n" +
                        "internetReachability: {15}\n" +
                        "systemLanguage: {16}\n" +
                        "genuine: {17}\n" +
                        "installMode: {18}\n" +
                        "persistentDataPath: {19}\n" +
                        "currentResolution: {20}\n" +
                        "dpi: {21}\n" +
                        "orientation: {22}" ,
                    
                        SystemInfo.deviceModel,
                        SystemInfo.deviceName,
                        SystemInfo.deviceType,
                        SystemInfo.deviceUniqueIdentifier,
                        SystemInfo.operatingSystem,
                        SystemInfo.systemMemorySize,
                        SystemInfo.processorCount,
                        SystemInfo.processorType,
                        SystemInfo.graphicsDeviceName,
                        SystemInfo.graphicsDeviceType,
                        SystemInfo.graphicsDeviceVendor,    
                        SystemInfo.graphicsMemorySize,
                        SystemInfo.maxTextureSize,
                        SceneManager.GetActiveScene().name,
                        Application.unityVersion,
                        Application.internetReachability,
                        Application.systemLanguage,
                        Application.genuine,
                        Application.installMode,
                        Application.persistentDataPath,
                        Screen.currentResolution,
                        Screen.dpi,
                        Screen.orientation
            );
        }

        /// <summary>
        /// The report is the condition, the stack trace and the system info, with a blank CRLF line
        /// between each section. The device identifier and bundle identifier travel as the "id" and
        /// "bundleIdentifier" request headers.
        /// </summary>
        public static void SendCrashReport(string condition, string stacktrace, Action<bool> completeCallback = null)
        {
            string report = string.Format("{0}\r\n\r\n{1}\r\n\r\n{2}", condition, stacktrace, GetSystemInfo());
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("id", SystemInfo.deviceUniqueIdentifier);
                    client.Headers.Add("bundleIdentifier", Application.bundleIdentifier);
                    client.UploadStringCompleted += delegate(object sender, UploadStringCompletedEventArgs args)
                    {
                        // A result body exists only when the upload neither failed nor was
                        // cancelled. Otherwise the error message or "Cancelled" is logged in its
                        // place.
                        bool hasResult = args.Error == null && !args.Cancelled;
                        string result = hasResult ? args.Result : (args.Error != null ? args.Error.Message : "Cancelled");
                        if (completeCallback != null)
                        {
                            bool isSucceeded;
                            // Success means the response body parses as a boolean true, such as
                            // "true" or " True ". A body of "false", any other body, an error or a
                            // cancellation leaves isSucceeded false, because a failed TryParse
                            // outputs false.
                            bool.TryParse(hasResult ? result : null, out isSucceeded);
                            completeCallback(isSucceeded);
                        }
                        // Because this goes through Unity's logger, the result is also forwarded
                        // to the native logWarning.
                        UnityEngine.Debug.Log("CrashReport send result: " + result);
                    };
                    client.UploadStringAsync(new Uri(IxvaLin.Core.Config.Configuration.Default.Server.CrashReportUrl), "POST", report);
                }
            }
            catch (WebException e)
            {
                // Only a WebException thrown while starting the upload lands here. The message and
                // the full report are then logged as errors, which the log hook sends on to the
                // native logError.
                LogError(e.Message);
                LogError(report);
            }
        }

        // Unhandled Exception을 UI에 전단하기 위해 호출
        private static void OnUnhandledExceptionhandler(string condition, string stacktrace)
        {
            // With no subscribers the event is null, and unhandled exceptions then reach only the
            // native logger.
            if(UnhandledExceptionhandler != null)
                UnhandledExceptionhandler(condition, stacktrace);   
        }
    }
}
