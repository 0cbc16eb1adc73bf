/*
 * Maps paths into an optional custom-content folder and holds a key/value text table loaded from
 * the install package. InitTP must run before GetTPPath for the prefix to apply. The table stays
 * empty until the InitI18NContent coroutine has run and its load has succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using Zero.Plugins.Common;

namespace Zero.TelnoLio.Base
{
    /// <summary>
    /// 定制内容（TP）路径与文本表
    /// </summary>
    public static class GameTPHelper
    {
        private static string _customContent = null;
        private static Dictionary<string, string> _i18nContents = new Dictionary<string, string>();

        public static void InitTP(string versionCustomContent)
        {
            _customContent = versionCustomContent;
        }

        /// <summary>
        /// 定制内容下该文件的路径，未设置时为原路径
        /// </summary>
        public static string GetTPPath(string path)
        {
            // With custom content "abc", the path "I18N.txt" becomes "abc/I18N.txt". Null or empty
            // content leaves the path unchanged.
            return string.IsNullOrEmpty(_customContent) ? path : _customContent + ResManagerConfig.pathSlash + path;
        }

        public static string GetTPMapPath(string path)
        {
            return GetTPPath(path);
        }

        /// <summary>
        /// 从安装包加载文本表（每行 key=value）
        /// </summary>
        public static IEnumerator InitI18NContent()
        {
            return SimpleLoader.Load(GameCommPaths.I18NFilePath, (obj) =>
            {
                string content = SimpleLoader.GetText(obj);
                if (null == content) return;
                foreach (string line in content.Split('\n'))
                {
                    int index = line.IndexOf('=');
                    // A key is the text before the first '=', kept as written. Lines with no '=',
                    // or that start with one, are skipped, and a repeated key keeps its last
                    // value. The trailing '\r' is trimmed so CRLF files work.
                    if (index > 0) _i18nContents[line.Substring(0, index)] = line.Substring(index + 1).TrimEnd('\r');
                }
            }, null, false);
        }

        public static string I18NGetContent(string key)
        {
            string content;
            return _i18nContents.TryGetValue(key, out content) ? content : key;
        }
    }
}
