using FSG.Log;

namespace TORBENIA.Log
{
    /// <summary>
    /// The TORBENIA name of FSGDebug: every call goes to the same logger.
    /// </summary>
    public static class TORBENIADebug
    {
        public static void Log(string message)
        {
            FSGDebug.Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            FSGDebug.LogFormat(format, args);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            FSGDebug.LogWarningFormat(format, args);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            FSGDebug.LogErrorFormat(format, args);
        }
    }
}
