using UnityEngine;

namespace Zero.TelnoLio.Utils
{
    public static class DevBaseConfig
    {
        private static bool _isDowningApk = false;

        public static void SetScreenNeverSleep()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// 是否允许在左右横屏间自动旋转
        /// </summary>
        public static void ApplyScreenRotationSettingState(bool state)
        {
            Screen.autorotateToLandscapeLeft = state;
            Screen.autorotateToLandscapeRight = state;
        }

        public static void SetIsDowningApk(bool isDowningApk)
        {
            _isDowningApk = isDowningApk;
        }

        /// <summary>
        /// 是否正在下载安装包（此时不做资源更新）
        /// </summary>
        public static bool GetIsDowningApk()
        {
            return _isDowningApk;
        }
    }
}
