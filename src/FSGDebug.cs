using System;
using System.Text;
using UnityEngine;

namespace FSG.Log
{
    /// <summary>
    /// The game's logger: writes through UnityEngine.Debug and keeps the most recent text, which
    /// FSGDebugManager.SendLogs posts to the log service.
    /// </summary>
    public static class FSGDebug
    {
        /// <summary>
        /// The oldest lines are dropped once the captured text grows past this many characters.
        /// </summary>
        const int MAX_CAPTURED_CHARS = 64 * 1024;
        static readonly StringBuilder _captured = new StringBuilder();

        public static string CapturedLog
        {
            get { lock (_captured) { return _captured.ToString(); } }
        }

        public static void Log(string message)
        {
            Capture("Log", message);
            Debug.Log(message);
        }

        public static void LogWarning(string message)
        {
            Capture("Warning", message);
            Debug.LogWarning(message);
        }

        public static void LogError(string message)
        {
            Capture("Error", message);
            Debug.LogError(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(Format(format, args));
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(Format(format, args));
        }

        /// <summary>
        /// Without arguments the text is taken as it is, so braces in it need no escaping.
        /// </summary>
        static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        static void Capture(string level, string message)
        {
            lock (_captured)
            {
                _captured.AppendFormat("[{0:yyyy-MM-dd HH:mm:ss}] {1}: {2}", DateTime.Now, level, message).AppendLine();
                if (_captured.Length > MAX_CAPTURED_CHARS)
                {
                    _captured.Remove(0, _captured.Length - MAX_CAPTURED_CHARS);
                }
            }
        }
    }
}
