/*
 * Downloads the files a DLC version needs through one static coroutine and reports size, byte
 * progress and a result code through callbacks held in static fields. DownloadDLC starts
 * StartToUpdate for a new version; for the version already running, it only swaps the callbacks
 * and clears the pause. StartToUpdate fetches the version file, collects the files, then downloads
 * them one after another through GameUpdater.UpdateFile, waiting on a local flag for each.
 * HoldDownload and ResumeDownload toggle a flag that is checked before each file starts.
 * ShutDownloadDLC stops the coroutine and clears the callbacks, so every ending path saves
 * onDownloaded before shutting down and then reports.
 */
namespace Zero.TelnoLio.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Zero.TelnoLio;
    using Zero.Plugins.Utils;
    using Zero.Plugins.Common;

    /// <summary>
    /// 全版本更新
    /// </summary>
    public static class DLCUpdater
    {
        /// <summary>
        /// Result codes passed to onDownloaded.
        /// </summary>
        public const int DLC_DownloadOK = 0;
        public const int DLC_DownloadFailed = 1;
        public const int DLC_NoVersion = 2;
        
        /// <summary>
        /// Handle of the running StartToUpdate, kept so ShutDownloadDLC can stop it.
        /// </summary>
        private static Coroutine _download;
        /// <summary>
        /// True while StartToUpdate is active; ShutDownloadDLC does nothing unless it is set, and
        /// the file loop exits when it is cleared.
        /// </summary>
        private static bool _loading;
        public static bool loading { get { return _loading; } }
        private static int _loadDLC;
        /// <summary>
        /// -1 until the file list is known.
        /// </summary>
        private static int _loadSize;
        /// <summary>
        /// Checked only before each file starts, so holding lets the current file finish.
        /// </summary>
        private static bool _hold;

        private static Action<int> _onSize;
        private static Action<int> _onDownloaded;
        private static Action<string, float> _onDownloadProgress;
        
        /// <summary>
        /// 获取当前已下载的最大版本
        /// </summary>
        /// <returns></returns>
        public static int GetCurrentDLC()
        {
            // A missing key gives 0; Convert.ToInt32 throws on a non-numeric value.
            string value = GameVersionMgr.Instance.GetLocalConfigValue("dlcVersion");
            if (value != null) return Convert.ToInt32(value);

            return 0;
        }

        /// <summary>
        /// 获取服务器的可宿下载的最大版本
        /// </summary>
        /// <returns></returns>
        public static int GetMaxDLC()
        {
            string value = GameVersionMgr.Instance.GetLoadConfigValue("gameVersionNum");
            // The server count is one above the highest version: "5" gives 4. A missing key gives
            // 0.
            if (value != null) return Convert.ToInt32(value) - 1;

            return 0;
        }

        /// <summary>
        /// 下载分包(协程)
        /// </summary>
        /// <param name="dlc">下载版本</param>
        /// <param name="onSize">获取到需要更新的大小</param>
        /// <param name="onDownloaded">下载完成, 参数为下载结果</param>
        /// <param name="onDownloadProgress">下载进度回调(用流量来计算)</param>
        public static void DownloadDLC(int dlc, Action<int> onSize, Action<int> onDownloaded, Action<string, float> onDownloadProgress)
        {
            // ShutDownloadDLC resets _loadDLC to 0, so after a shutdown any nonzero version takes
            // this branch.
            if (dlc != _loadDLC) //新的版本下载
            {
                ShutDownloadDLC();
                
                _hold = false; //新开始下载,不管之前有没有暂停,都取下暂停指示
                
                _loadDLC = dlc;
                _loadSize = -1;
                
                _onSize = onSize;
                _onDownloaded = onDownloaded;
                _onDownloadProgress = onDownloadProgress;
                
                _download = CoroutineHelper.Instance.StartCoroutine(StartToUpdate(dlc));
            }
            //同个DLC
            else
            {
                _hold = false;
                
                // If the size is not known yet, the new onSize replaces the stored one and receives
                // the size when the file list arrives.
                if (onSize!=null && _loadSize != -1)    //要求更新SIZE, 并且已经知道SIZE
                    onSize(_loadSize);
                else if (_loadSize == -1)
                    _onSize = onSize;
                
                _onDownloaded = onDownloaded;
                _onDownloadProgress = onDownloadProgress;
            }
        }

        /// <summary>
        /// 暂停补丁
        /// </summary>
        public static void HoldDownload()
        {
            _hold = true;
        }

        /// <summary>
        /// 回复已经暂停的补丁
        /// </summary>
        public static void ResumeDownload()
        {
            _hold = false;
        }

        /// <summary>
        /// Resets _loadDLC to 0 so the next DownloadDLC starts a new run, and sets _hold so a
        /// stopped loop cannot advance.
        /// </summary>
        public static void ShutDownloadDLC()
        {
            if (_loading)
            {
                CoroutineHelper.Instance.StopCoroutine(_download);
                _loadDLC = 0;
                _hold = true;
                _loading = false;
                _download = null;
                _onSize = null;
                _onDownloaded = null;
                _onDownloadProgress = null;
            }
        }

        /// <summary>
        /// Same scaling as in DLCItem: count 512 and size 2048 give 0.25 and 0.50/2.00K.
        /// </summary>
        static string GenProgress(int count, int size, out float progress)
        {
            progress = size == 0 ? 1f : 1f * count / size;
            if (size > 1024 * 1024) return string.Format("{0:F}/{1:F}M", count / (1024f * 1024f), size / (1024f * 1024f));
            if (size > 1024) return string.Format("{0:F}/{1:F}K", count / (1024f), size / (1024f));
            return string.Format("{0}/{1}B", count, size);
        }

        /// <summary>
        /// Unity runs a coroutine up to its first yield inside StartCoroutine, so _loading is
        /// already true when DownloadDLC returns.
        /// </summary>
        static IEnumerator StartToUpdate(int dlc)
        {
            _loading = true;
            string path = string.Format(GameTPHelper.GetTPPath(GameCommPaths.GameVersionPkgFilePath), dlc);
            string serverVersionContent = null;
            yield return CoroutineHelper.Instance.StartCoroutine(SimpleLoader.Load(path, (obj) =>
            {
                if (obj != null)
                {
                    serverVersionContent = SimpleLoader.GetText(obj);
                    if (serverVersionContent != null)
                    {
                        return;
                    }
                    ZLogger.Error("GameVersion文件数据获取错误 ({0})", obj.GetType());
                }
            }));
            if (serverVersionContent != null)
            {
                int size, count = 0;
                List<GameResVerEntry> files;

                GameVersionMgr.Instance.InitLoadVersion(serverVersionContent);
                // Collects with 0 and false, unlike DLCItem; size and count are locals shared by
                // the callbacks below.
                GameVersionMgr.Instance.CollectNeedToUpdateGameReses(out files, out size, 0, false);
                _loadSize = size;
                if (_onSize != null)
                {
                    var tempOnSize = _onSize;               //防止 _onSize 被 Kill() 消除
                    _onSize = null;
                    tempOnSize(size);
                }
                
                if (_onDownloadProgress != null)
                {
                    float progress;
                    string ss = GenProgress(count, size, out progress);
                    _onDownloadProgress(ss, progress);
                }

                //下载单文件
                for (int i = 0, max_i = files.Count; i < max_i; i++)
                {
                    // Waits frame by frame while held, before the next file starts.
                    while (_hold)
                        yield return null;
                    if (!_loading)
                        break;

                    var resEntry = files[i];

                    var fileByteSize = resEntry.byteSize;
                    // Local flag cleared by the success or failure callback; the loop below waits
                    // on it, so files download strictly one at a time.
                    var loading = true;
                    
                    CoroutineHelper.Instance.StartCoroutine(GameUpdater.UpdateFile(resEntry.filePath, (content) =>
                        {
                            var downloadedSize = content.Length;
                            if (fileByteSize != downloadedSize)
                            {
                                ZLogger.Warning("下载的文件与版本信息中的文件大小不一致：filePath：{0}，下载大小：{1}，版本信息中的大小：{2}",
                                    resEntry.filePath, downloadedSize, fileByteSize);
                                // Same correction as in DLCItem: listed 1000 and received 1200
                                // raises size by 200, while count grows by 1200.
                                size += downloadedSize - fileByteSize;
                            }

                            count += downloadedSize;

                            if (_onDownloadProgress != null)
                            {
                                float progress;
                                string ss = GenProgress(count, size, out progress);
                                _onDownloadProgress(ss, progress);
                            }
                            loading = false;
                        },
                        (failedReason) => //下载失败
                        {
                            Action<int> temp_onDownloaded = _onDownloaded;  //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                            ShutDownloadDLC();  //保存record, 要停止此协程
                            if (temp_onDownloaded != null) temp_onDownloaded(DLC_DownloadFailed);
                            loading = false;
                        }, 
                        (progress) =>
                        {
                            if (_onDownloadProgress != null)
                            {
                                float pro;
                                // Partial progress is estimated from the listed size: count 4096,
                                // byteSize 2000 and progress 0.5 give 5096.
                                string ss = GenProgress(count + Mathf.FloorToInt(progress*resEntry.byteSize), size, out pro);
                                _onDownloadProgress(ss, pro);
                            }
                        }));

                    while (loading)
                        yield return null;
                }
                
                // Still true only if no failure shut the run down; the local dlcVersion is
                // recorded before the success callback.
                if (_loading)
                {
                    GameVersionMgr.Instance.MarkConfig("dlcVersion", dlc.ToString());
                    var temp_onDownloaded = _onDownloaded;          //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                    ShutDownloadDLC();
                    if (temp_onDownloaded != null) temp_onDownloaded(DLC_DownloadOK);
                }
            }
            else
            {
                // A missing or unreadable version file ends with DLC_NoVersion rather than
                // DLC_DownloadFailed.
                var temp_onDownloaded = _onDownloaded;          //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                ShutDownloadDLC();
                if(temp_onDownloaded != null) temp_onDownloaded(DLC_NoVersion);
            }
        }
    }
}
