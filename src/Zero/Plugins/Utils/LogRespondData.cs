/*
 * Error codes for failed resource updates, and the callback type that receives a code together
 * with its message.
 */
namespace Zero.Plugins.Utils
{
    /// <summary>
    /// 资源更新失败时上报的数据
    /// </summary>
    public static class LogRespondData
    {
        public const int RES_DOWNLOAD_FAILED = 1;
        public const int RES_MD5CHECK_FAILED = 2;
        public const int RES_WRITE_FAILED = 3;

        public delegate void SimLogRespond(int code, string msg);
    }
}
