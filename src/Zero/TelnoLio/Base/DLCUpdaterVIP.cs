/*
 * Static entry point that owns at most one DLCItem at a time and forwards speed, frame-delay,
 * pause and kill requests to it. DownloadDLC reuses the live item when the same version is asked
 * for again; otherwise it kills that item and starts a new one with the stored settings. DLCItem
 * calls KillDLC itself when its run finishes or fails, so loading turns false at that point.
 */
namespace Zero.TelnoLio.Base
{
    using System;
	using UnityEngine;
	using Zero.TelnoLio;
	using Zero.Plugins.Utils;
	using Zero.Plugins.Common;

    public static class DLCUpdaterVIP
    {
        public const int DLC_DownloadOK = 0;
        /// <summary>
        /// Setting waitFrame or speedLimit updates the live item at once and is applied to every
        /// new item.
        /// </summary>
        private static int _waitFrame = 0;
        public static int waitFrame
        {
            get { return _waitFrame; }
            set
            {
                _waitFrame = value;
                if(_item != null) _item.SetWaitFrame(_waitFrame);
            }
        }
        private static float _speedLimit = 512.0f; // KB/s
        public static float speedLimit
        {
            get { return _speedLimit; }
            set
            {
                _speedLimit = value;
                if(_item != null) _item.SetSpeedLimit(_speedLimit);
            }
        }
        /// <summary>
        /// Passes straight through to the value held by GameVersionMgr.
        /// </summary>
        public static int minLastTime { get => GameVersionMgr.Instance.minLastTime; set => GameVersionMgr.Instance.minLastTime = value; }

        /// <summary>
        /// When set, DLCItem reports download, file-write and MD5 failures here.
        /// </summary>
        public static LogRespondData.SimLogRespond simLogRespond = null;
        
        /// <summary>
        /// 获取当前已下载的最大版本
        /// </summary>
        /// <returns></returns>
        public static int GetCurrentDLC()
        {
            string value = GameVersionMgr.Instance.GetLocalConfigValue("dlcVersion");
            int intVal = 0;
            // TryParse leaves 0 for a missing or non-numeric value.
            int.TryParse(value, out intVal);
            return intVal;
        }

        /// <summary>
        /// 获取服务器的可宿下载的最大版本
        /// </summary>
        /// <returns></returns>
        public static int GetMaxDLC()
        {
            string value = GameVersionMgr.Instance.GetLoadConfigValue("gameVersionNum");
            int intVal = 0;
            int.TryParse(value, out intVal);
            // Server count minus one, never below 0: "5" gives 4, and "0" or a missing value gives
            // 0.
            if(intVal > 0) intVal--;
            return intVal;
        }

        private static DLCItem _item;
        public static bool loading { get { return _item != null; } }
        private static int _downDLC = 0;

        public static int downDLC
        {
            get
            {
                int max = GetMaxDLC();
                // An unset or out-of-range choice falls back to the newest version: with max 4,
                // both 0 and 7 give 4, while 2 stays 2.
                return (_downDLC == 0 || _downDLC > max) ? max : _downDLC;
            }
            set { _downDLC = value; }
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
            if(_item != null)
            {
                // alive is false after Kill, so a killed item is replaced even when the number
                // matches.
                if(_item.dlc == dlc && _item.alive)
                {
                    _item.ReSet(onSize, onDownloaded, onDownloadProgress);
                }
                else
                {
                    // Kill must come before the new StartDLC because DLCItem's callbacks are
                    // static; in the reverse order Kill would clear the new callbacks.
                    _item.Kill();
                    _item = new DLCItem();
                    _item.SetSpeedLimit(_speedLimit);
                    _item.SetWaitFrame(_waitFrame);
                    _item.StartDLC(dlc, onSize, onDownloaded, onDownloadProgress);
                }
            }
            else
            {
                _item = new DLCItem();
                _item.SetSpeedLimit(_speedLimit);
                _item.SetWaitFrame(_waitFrame);
                _item.StartDLC(dlc, onSize, onDownloaded, onDownloadProgress);
            }
        }
        
        /// <summary>
        /// Clearing _item makes loading report false.
        /// </summary>
        public static void KillDLC()
        {
            if(_item != null)
            {
                _item.Kill();
                _item = null;
            }
        }

        #region 断点
        public static void Stop()
        {
            if(_item != null)
                _item.Stop();
        }
        public static void Continue()
        {
            if(_item != null)
                _item.Continue();
        }
        #endregion
    }
}
