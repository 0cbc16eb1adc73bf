/*
 * Downloads one DLC version's resource files in the background, one file at a time, and reports
 * the size, byte progress and a final result code through callbacks. StartDLC launches the DLC
 * coroutine. It fetches the version file, collects the files to update, then polls every frame,
 * calling DLCDown to start the next file once the previous one has finished and the frame delay
 * has run out. Each run is tied to the _lock object it was started with; Kill sets that token to
 * null, which ends the polling loop and makes pending loader callbacks do nothing. The callback
 * fields are static, so every instance shares them, and any instance's Kill clears them.
 * Completion and every failure path go through DLCUpdaterVIP.KillDLC, which kills the current
 * item.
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

    public class DLCItem
    {
        /// <summary>
        /// Values compared against the result passed to the SWDownloadFile completion callback in
        /// DLCDown.
        /// </summary>
        private const int LOAD_NO_ERROR = 0;
        private const int LOAD_ERROR_DOWNLOAD = -1;
        private const int LOAD_ERROR_MD5 = -2;
        private const int LOAD_ERROR_CREATE_FILE = -3;

        /// <summary>
        /// Codes handed to onDownloaded when a run fails; success is reported with
        /// DLCUpdaterVIP.DLC_DownloadOK instead.
        /// </summary>
        private const int DLC_CreateFileFailed = 2;
        private const int DLC_MD5Failed = 4;
        private const int DLC_DownloadFailed = 8;

        private bool _loading;
        /// <summary>
        /// Run token: a fresh object for each StartDLC, captured by the coroutine and the loader
        /// callbacks as myLock, and null once the item is killed.
        /// </summary>
        private object _lock;
        private int _dlc;
        /// <summary>
        /// _size is the total bytes to download and is -1 until the file list is known; _count
        /// holds the bytes of finished files; _index starts at -1 so the first DLCDown moves to
        /// entry 0.
        /// </summary>
        private int _size;
        private int _count;
        private int _index;
        private List<GameResVerEntry> _list;

        /// <summary>
        /// Static, so a new item's StartDLC overwrites the previous item's callbacks, and Kill on
        /// any item clears them.
        /// </summary>
        private static Action<int> _onSize;
        private static Action<int> _onDownloaded;
        private static Action<string, float> _onDownloadProgress;
        
        /// <summary>
        /// True from StartDLC until Kill; DLCUpdaterVIP uses it to decide whether an item with the
        /// same number can be reused.
        /// </summary>
        public bool alive{get { return _lock != null; }}
        public int dlc{get { return _dlc; }}

        /// <summary>
        /// Turns a byte count into a ratio and a label scaled to the unit of the total. For count
        /// 524288 and size 2097152 the ratio is 0.25 and the label is 0.50/2.00M; size 2048
        /// switches to K; size 0 gives ratio 1 and 0/0B.
        /// </summary>
        static string GenProgress(int count, int size, out float progress)
        {
            progress = size == 0 ? 1f : 1f * count / size;
            if (size > 1024 * 1024) return string.Format("{0:F}/{1:F}M", count / (1024f * 1024f), size / (1024f * 1024f));
            if (size > 1024) return string.Format("{0:F}/{1:F}K", count / (1024f), size / (1024f));
            return string.Format("{0}/{1}B", count, size);
        }

        /// <summary>
        /// Starting again replaces the token, so a coroutine from an earlier start stops at its
        /// next frame.
        /// </summary>
        public void StartDLC(int dlc, Action<int> onSize, Action<int> onDownloaded, Action<string, float> onDownloadProgress)
        {
            _dlc = dlc;
            _lock = new object();
            
            _onSize = onSize;
            _onDownloaded = onDownloaded;
            _onDownloadProgress = onDownloadProgress;
            
            _loading = true;
            // -1 marks the size as unknown; ReSet relies on this to decide between calling onSize
            // now and storing it.
            _size = -1;
            _stop = false;
            CoroutineHelper.Instance.StartCoroutine(DLC(_lock));
        }
        
        /// <summary>
        /// Attaches new callers to a running item. If the size is already known, the new onSize
        /// gets it at once and is not stored. The current progress is then reported immediately so
        /// the caller's display catches up.
        /// </summary>
        public void ReSet(Action<int> onSize, Action<int> onDownloaded, Action<string, float> onDownloadProgress)
        {
            if(_size > -1)
            {
                if(onSize != null) onSize(_size);
            }
            else
            {
                _onSize = onSize;
            }
            _onDownloaded = onDownloaded;
            _onDownloadProgress = onDownloadProgress;
            if(_onDownloadProgress != null)
            {
                float progress;
                string ss = GenProgress(_count, _size, out progress);
                _onDownloadProgress(ss, progress);
            }
        }

        #region 断点
        /// <summary>
        /// _stop pauses; _speed is applied to each new loader; _waitFrame is the frame delay set
        /// when each file starts; waitForFrame counts it down.
        /// </summary>
        private bool _stop = false;
        private float _speed = 0;
        private int _waitFrame = 0;
        private int waitForFrame = 0;
        private SWDownloadFile _loader = null;
        public void SetSpeedLimit(float speed)
        {
            _speed = speed;
            if(_loader != null) _loader.SetSpeedLimit(speed);
        }
        /// <summary>
        /// Lowering the delay also shortens a countdown already running: a countdown at 10 with a
        /// new value of 3 drops to 3.
        /// </summary>
        public void SetWaitFrame(int waitFrame)
        {
            _waitFrame = waitFrame;
            if(waitForFrame > _waitFrame) waitForFrame = _waitFrame;
        }
        /// <summary>
        /// Runs for the item's whole lifetime. If the version file can't be fetched, it reports
        /// DLC_DownloadFailed. Otherwise it polls every frame until the token changes.
        /// </summary>
        private IEnumerator DLC(object myLock)
        {
            // The version file path is a format string that takes the DLC number.
            string path = string.Format(GameTPHelper.GetTPPath(GameCommPaths.GameVersionPkgFilePath), _dlc);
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
            
            // Checking the token here drops the result if the item was killed while the version
            // file was loading.
            if (serverVersionContent != null && _lock == myLock)
            {
                GameVersionMgr.Instance.InitLoadVersion(serverVersionContent);
                // Fills _list and _size with the files this DLC still needs; the last argument is
                // true only when this DLC equals GetMaxDLC.
                GameVersionMgr.Instance.CollectNeedToUpdateGameReses(out _list, out _size, _dlc, _dlc == DLCUpdaterVIP.GetMaxDLC());
                _count = 0;
                _index = -1;
                if (_onSize != null)
                {
                    var tempOnSize = _onSize;               //防止 _onSize 被 Kill() 消除
                    // Clearing it before the call makes it fire once; later ReSet calls see _size
                    // of 0 or more and pass the size on directly.
                    _onSize = null;
                    tempOnSize(_size);
                }
                
                if (_onDownloadProgress != null)
                {
                    float progress;
                    string ss = GenProgress(_count, _size, out progress);
                    _onDownloadProgress(ss, progress);
                }
                
                // The loop ends only when the token changes, which happens through Kill. That
                // includes the KillDLC that DLCDown calls on completion or failure.
                while(_lock == myLock)
                {
                    // The countdown runs every frame, even while a file downloads or the item is
                    // paused, so the delay is measured from when the previous file started. With
                    // _waitFrame 3 and a file started at frame t, the next file starts at t+3 at
                    // the earliest, or as soon as a slower file finishes.
                    if(waitForFrame > 0) waitForFrame--;
                    if(!_stop)
                    {
                        if(_loader == null)
                        {
                            if(waitForFrame <= 0)
                                DLCDown(_lock);
                        }
                        if(_loader != null)
                        {
                            // Update returns the bytes of the current file so far; they are added
                            // to _count to give a live figure.
                            int count = _loader.Update();
                            // Re-checked after Update so progress is only reported while a loader
                            // is still set.
                            if(_loader != null)
                            {
                                if (_onDownloadProgress != null)
                                {
                                    float progress = 0;
                                    string ss = GenProgress(_count + count, _size, out progress);
                                    _onDownloadProgress(ss, progress);
                                }
                            }
                        }
                    }
                    yield return null;
                }
            }
            else if(_lock == myLock)
            {
                var temp_onDownloaded = _onDownloaded;          //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                DLCUpdaterVIP.KillDLC();
                if(temp_onDownloaded != null) temp_onDownloaded(DLC_DownloadFailed);
            }
            yield return true;
        }
        /// <summary>
        /// Moves to the next entry in _list and starts its download; past the end, it records the
        /// DLC as done.
        /// </summary>
        private void DLCDown(object myLock)
        {
            _index++;
            if(_index < _list.Count)
            {
                // Restarts the frame countdown each time a file starts.
                waitForFrame = _waitFrame;
                string filePath = _list[_index].filePath;
                // The joined URL is used as a format string, so any {0} in it receives the file's
                // load version, which is also passed to the loader.
                string url = string.Format(DriverConfig.urlList.updateUrl+"/"+filePath, GameVersionMgr.Instance.GetLoadVersion(filePath).ToString());
                _loader = new SWDownloadFile(url, GameVersionMgr.Instance.GetLoadVersion(filePath).ToString(), $"{FileUtils.resRoot}/{filePath}");
                _loader.SetSpeedLimit(_speed);
                _loader.Start((result, drInfo) =>
                {
                    // Callbacks from a killed or replaced run are ignored.
                    if(_lock == myLock)
                    {
                        switch(result)
                        {
                            case LOAD_NO_ERROR:
                                GameVersionMgr.Instance.MarkUpdatedDLC(filePath);
                                int size = _loader.GetDownloadSize();
                                // Corrects the totals by the real size: listed 1000 and received
                                // 1200 adds 200 to _size and 1200 to _count, so the final count
                                // still equals the total.
                                if(size != _list[_index].byteSize)
                                {
                                    _size += size - _list[_index].byteSize;
                                    _count += size;
                                }
                                else
                                {
                                    _count += _list[_index].byteSize;
                                }
                                if(!_stop)
                                {
                                    if (_onDownloadProgress != null)
                                    {
                                        float progress;
                                        string ss = GenProgress(_count, _size, out progress);
                                        _onDownloadProgress(ss, progress);
                                    }
                                }
                                // Clearing the loader lets the polling loop start the next file
                                // once the countdown allows.
                                _loader = null;
                                break;
                                
                            case LOAD_ERROR_DOWNLOAD:
                                ZLogger.Error("DLCUpdaterVIP [{0}] Download Failed", filePath);
                                
                                if(DLCUpdaterVIP.simLogRespond != null)
                                {
                                    DLCUpdaterVIP.simLogRespond(LogRespondData.RES_DOWNLOAD_FAILED, $"url={url} 目标资源ip信息:{drInfo}");
                                }

                                // Each failure reports to simLogRespond when it is set, then kills
                                // the run and passes its own code to the saved callback.
                                Action<int> temp_onDownloaded = _onDownloaded;  //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                                DLCUpdaterVIP.KillDLC();
                                if(temp_onDownloaded != null) temp_onDownloaded(DLC_DownloadFailed);
                                break;
                                
                            case LOAD_ERROR_CREATE_FILE:
                                ZLogger.Error("DLCUpdaterVIP [{0}] CreateBinFile Failed", filePath);

                                if(DLCUpdaterVIP.simLogRespond != null) {
                                    DLCUpdaterVIP.simLogRespond(LogRespondData.RES_WRITE_FAILED, $"url={url} localFilePath={$"{FileUtils.resRoot}/{filePath}"} 目标资源ip信息:{drInfo}");
                                }

                                temp_onDownloaded = _onDownloaded;          //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                                DLCUpdaterVIP.KillDLC();
                                if(temp_onDownloaded != null) temp_onDownloaded(DLC_CreateFileFailed);
                                break;
                                
                            case LOAD_ERROR_MD5:
                                ZLogger.Error("DLCUpdaterVIP [{0}] Download File MD5 Not Pass", filePath);
                                var ver = GameVersionMgr.Instance.GetLoadVersion(filePath);

                                if(DLCUpdaterVIP.simLogRespond != null)
                                {
                                    DLCUpdaterVIP.simLogRespond(LogRespondData.RES_MD5CHECK_FAILED, $"url={url} serverVersion={ver} 目标资源ip信息:{drInfo}");
                                }

                                temp_onDownloaded = _onDownloaded;          //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                                DLCUpdaterVIP.KillDLC();
                                if(temp_onDownloaded != null) temp_onDownloaded(DLC_MD5Failed);
                                break;
                        }
                    }
                });
                
            }
            else
            {
                // On an empty list this is reached by the first call. The DLC number is stored as
                // the local dlcVersion before the completion callback runs.
                GameVersionMgr.Instance.MarkConfig("dlcVersion", _dlc.ToString());
                GameVersionMgr.Instance.MarkLoadDone();
                
                if (_onDownloadProgress != null)
                {
                    float progress;
                    // Passing the total as both values gives ratio 1 and a full label.
                    string ss = GenProgress(_size, _size, out progress);
                    _onDownloadProgress(ss, progress);
                }
                var temp_onDownloaded = _onDownloaded;          //对象的 onDownloaded 会在 Shut函数里消除, 这样就无法使用该参数了
                DLCUpdaterVIP.KillDLC();
                if (temp_onDownloaded != null) temp_onDownloaded(DLCUpdaterVIP.DLC_DownloadOK);
            }
        }
        /// <summary>
        /// Stops the loop from starting new files or reporting progress and pauses the current
        /// loader; the frame countdown keeps running.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            if(_loader != null)
            {
                _loader.SetPauseState(true);
            }
        }
        public void Continue()
        {
            _stop = false;
            if(_loader != null)
            {
                _loader.SetPauseState(false);
            }
        }
        /// <summary>
        /// Nulling the token first ends the polling loop at its next frame and makes a pending
        /// loader callback return without action; the shared callbacks are cleared last.
        /// </summary>
        public void Kill()
        {
            _lock = null;
            if(_loading) _loading = false;
            if(_loader != null)
            {
                _loader.Cancel();
                _loader = null;
            }
            _onSize = null;
            _onDownloaded = null;
            _onDownloadProgress = null;
        }
        #endregion
    }
}
