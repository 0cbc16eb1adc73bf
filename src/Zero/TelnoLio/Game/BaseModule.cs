/*
 * Module that holds the UI CanvasScaler and sets it to match the screen height fully (1 matches
 * height, 0 matches width). A null scaler is stored and nothing else changes.
 */
using UnityEngine.UI;
using Zero.Plugins.Base;

namespace Zero.TelnoLio.Game
{
    /// <summary>
    /// 基础模块
    /// </summary>
    public class BaseModule : AppModule
    {
        private CanvasScaler _canvasScaler = null;

        /// <summary>
        /// 横屏游戏，UI按高度适配
        /// </summary>
        public void SetCanvasScale(CanvasScaler canvasScaler)
        {
            _canvasScaler = canvasScaler;
            if (_canvasScaler != null) _canvasScaler.matchWidthOrHeight = 1f;
        }
    }
}
