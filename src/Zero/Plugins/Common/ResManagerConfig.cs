/*
 * Stores the resource server URL prefix, which is empty until SetUrlPrefix is called, and the
 * separator used to join paths.
 */
namespace Zero.Plugins.Common
{
    public static class ResManagerConfig
    {
        public const string pathSlash = "/";

        /// <summary>
        /// 资源服务器的URL前缀
        /// </summary>
        public static string urlPrefix { get; private set; } = "";

        public static void SetUrlPrefix(string prefix)
        {
            urlPrefix = prefix;
        }
    }
}
