/*
 * Reads the install-time config JSON from StreamingAssets once, on the first use of the class, and
 * exposes its URL list and update flag as static fields.
 */
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Zero.Plugins.Common
{
    /// <summary>
    /// 安装包内的启动配置（StreamingAssets/DriverConfig.json）
    /// </summary>
    public static class DriverConfig
    {
        public const string CONFIG_FILE = "DriverConfig.json";

        public class UrlList
        {
            public string gameReleaseVersion = "";
            public string versionCustomContent = "";
            public string updateUrl = "";
            public string updatePacakgeUrl = "";
        }

        class ConfigFile
        {
            public UrlList urlList = new UrlList();
            public bool isCheckUpdate = false;
        }

        public static UrlList urlList;
        public static bool isCheckUpdate;

        static DriverConfig()
        {
            // A missing file or bad JSON throws inside the static constructor, and every later use
            // of the class then fails with TypeInitializationException.
            string text = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, CONFIG_FILE));
            // IncludeFields is required because both classes use public fields. Keys missing from
            // the JSON keep the defaults set above.
            ConfigFile config = JsonSerializer.Deserialize<ConfigFile>(text, new JsonSerializerOptions { IncludeFields = true });
            urlList = config.urlList;
            isCheckUpdate = config.isCheckUpdate;
        }
    }
}
