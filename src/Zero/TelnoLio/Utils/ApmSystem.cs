using Zero.Plugins.Utils;

namespace Zero.TelnoLio.Utils
{
    /// <summary>
    /// 性能与异常上报（写入日志）
    /// </summary>
    public static class ApmSystem
    {
        public static string gameVersion = "";

        public static void Send(int code, string msg)
        {
            ZLogger.Warning("[ApmSystem] {0} code={1} {2}", gameVersion, code, msg);
        }
    }
}
