using System.Collections.Generic;
using Zero.Plugins.Common;
using Zero.Plugins.Utils;

namespace Zero.TelnoLio.UI
{
    /// <summary>
    /// 游戏加载界面。没有渲染器，界面内容变化时写入日志
    /// </summary>
    public class GameLoadingView
    {
        #region VAR
        private static GameLoadingView _instance = null;
        public static GameLoadingView Instance
        {
            get
            {
                if (null == _instance) _instance = new GameLoadingView();
                return _instance;
            }
        }

        private Dictionary<string, string> _shown = new Dictionary<string, string>();
        private GameLoadingTaskType[] _tasks = new GameLoadingTaskType[0];
        private float[] _weights = new float[0];
        private float[] _taskProgs = new float[0];
        #endregion

        private GameLoadingView()
        {
            EventDispatcher.AddEventListener<GameLoadingTaskType, float>(GameLoadingEvent.TaskProgUpdated, OnTaskProgUpdated);
        }

        #region API
        public void Init()
        {
            _shown.Clear();
            SetActive(true, false);
        }

        public void SetProgress(float progress, string text)
        {
            Show("Progress", text);
        }

        public void SetNotice(string notice)
        {
            Show("Notice", notice);
        }

        public void SetShowNoticeState(bool show)
        {
            Show("NoticeShown", show.ToString());
        }

        public void SetVersion(string version)
        {
            Show("Version", version);
        }

        public void SetActive(bool active, bool immediately)
        {
            Show("Active", active.ToString());
        }

        /// <summary>
        /// 各任务的进度 0..1 按权重合成总进度
        /// </summary>
        public void SetTaskProgresses(GameLoadingTaskType[] tasks, float[] weights)
        {
            _tasks = tasks;
            _weights = weights;
            _taskProgs = new float[tasks.Length];
        }
        #endregion

        #region TOOL
        private void OnTaskProgUpdated(GameLoadingTaskType task, float progress)
        {
            int index = System.Array.IndexOf(_tasks, task);
            if (index < 0) return;
            _taskProgs[index] = progress;
            float total = 0f;
            for (int i = 0; i < _tasks.Length; i++) total += _weights[i] * _taskProgs[i];
            SetProgress(total, string.Format("{0} {1:F0}%", task, total * 100));
        }

        private void Show(string part, string text)
        {
            string old;
            if (_shown.TryGetValue(part, out old) && old == text) return;
            _shown[part] = text;
            ZLogger.Info("[GameLoadingView] {0}: {1}", part, text);
        }
        #endregion
    }
}
