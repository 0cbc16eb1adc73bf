/*
 * A coroutine that fetches one file with WWW, either from the server prefix or from
 * StreamingAssets, and passes the WWW to the callback, or null if the fetch failed.
 */
using System.Collections;
using UnityEngine;

namespace Zero.Plugins.Common
{
    /// <summary>
    /// 从更新服务器或安装包（StreamingAssets）加载一个文件
    /// </summary>
    public static class SimpleLoader
    {
        public delegate void OnLoadFinished(object obj);

        /// <summary>
        /// 加载失败时回调参数为 null
        /// </summary>
        public static IEnumerator Load(string path, OnLoadFinished onFinished, object userData = null, bool fromServer = true)
        {
            string url = fromServer ? ResManagerConfig.urlPrefix + path
                                    : "file://" + Application.streamingAssetsPath + ResManagerConfig.pathSlash + path;
            WWW www = new WWW(url);
            yield return www;
            if (null != onFinished) onFinished(www.error == null ? www : null);
        }

        public static string GetText(object obj)
        {
            WWW www = obj as WWW;
            return www != null ? www.text : null;
        }
    }
}
