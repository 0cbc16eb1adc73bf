/*
 * Wrappers over BaseLogger.Log, each with a fixed level, so BaseLogger.currentLogLevels decides
 * which calls print. Format placeholders are applied only when arguments are given. Release only
 * flushes standard output.
 */
using Zero.Plugins.Base;

namespace Zero.Plugins.Utils
{
    public static class ZLogger
    {
        public static void Info(string format, params object[] args)
        {
            BaseLogger.Log(LogLevel.INFO, format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            BaseLogger.Log(LogLevel.WARNING, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            BaseLogger.Log(LogLevel.ERROR, format, args);
        }

        public static void Release()
        {
            System.Console.Out.Flush();
        }
    }
}
