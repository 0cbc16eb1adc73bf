/*
 * Lazily created singleton that asks ResManager for the startup font and loading view and keeps
 * the assets it gets back. Each method is a coroutine that starts a load and then yields a single
 * frame.
 */
using System.Collections;
using Zero.Plugins.Utils;
using Zero.TelnoLio.Manager;

namespace Zero.Plugins.UI
{
    /// <summary>
    /// 启动阶段的字体与加载界面资源
    /// </summary>
    public class UIResLoadMgr
    {
        private static UIResLoadMgr _instance = null;
        public static UIResLoadMgr Instance
        {
            get
            {
                if (null == _instance) _instance = new UIResLoadMgr();
                return _instance;
            }
        }

        private UnityEngine.Object _font = null;
        private UnityEngine.Object _loadView = null;

        public IEnumerator IEPrepareFont(string path)
        {
            ResManager.Instance.SimLoadRes(path, (asset) =>
            {
                // Both fields are set only inside these callbacks, so they stay null until
                // ResManager answers.
                _font = asset;
                ZLogger.Info("[UIResLoadMgr] Font {0} prepared", path);
            });
            yield return null;
        }

        /// <summary>
        /// 加载界面准备好后调用 onSwitch 完成切换
        /// </summary>
        public IEnumerator IEPrepareLoadView(string path, System.Action onSwitch)
        {
            ResManager.Instance.SimLoadRes(path, (asset) =>
            {
                _loadView = asset;
                ZLogger.Info("[UIResLoadMgr] LoadView {0} prepared", path);
            });
            yield return null;
            // onSwitch runs after that one frame, whether or not the load callback has stored
            // _loadView yet.
            if (null != onSwitch) onSwitch();
        }
    }
}
