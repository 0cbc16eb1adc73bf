/*
 * Downloads a URL as a coroutine and reports WWW progress once per frame until done. It then calls
 * onDone with a success flag and the WWW, which is passed even when the download failed.
 */
using System.Collections;
using UnityEngine;

namespace Zero.Plugins.SimpleWebClient
{
    public static class SimpleDownloader
    {
        /// <summary>
        /// 用 WWW 下载一个URL，每帧回报进度，结束时回调是否成功
        /// </summary>
        public static IEnumerator DownloadURFile(string url, object version, System.Action<bool, WWW> onDone, System.Action<float> onProgress)
        {
            WWW www = new WWW(url);
            while (!www.isDone)
            {
                if (null != onProgress) onProgress(www.progress);
                yield return null;
            }
            if (null != onDone) onDone(www.error == null, www);
        }
    }
}
