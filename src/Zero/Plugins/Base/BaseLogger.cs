/*
 * Filters messages by a flag set of levels and writes the ones that pass to the Unity log,
 * prefixed with the level name, for example "[WARNING] text".
 */
using UnityEngine;

namespace Zero.Plugins.Base
{
    public static class BaseLogger
    {
        /// <summary>
        /// 允许输出的日志级别
        /// </summary>
        public static LogLevel currentLogLevels = LogLevel.INFO | LogLevel.WARNING | LogLevel.ERROR;

        public static void Info(string format, params object[] args)
        {
            Log(LogLevel.INFO, format, args);
        }

        public static void Log(LogLevel level, string format, params object[] args)
        {
            // A message passes when any of its level bits is enabled. With the default set, GM,
            // ERRPRC and CODE_PROFILE messages are dropped.
            if ((currentLogLevels & level) == 0) return;
            Debug.Log(string.Format("[{0}] {1}", level, LoggerStringFormat(format, args)));
        }

        /// <summary>
        /// 没有参数时原样返回，带花括号的消息也不会出错
        /// </summary>
        public static string LoggerStringFormat(string format, params object[] args)
        {
            if (args == null || args.Length == 0) return format;
            return string.Format(format, args);
        }
    }
}
