/*
 * Init creates a camera on its own GameObject that is kept across scene loads, and Destroy removes
 * that whole object. Calling Destroy before Init does nothing.
 */
using UnityEngine;
using Zero.Plugins.Base;

namespace Zero.TelnoLio.Game
{
    /// <summary>
    /// 摄像机模块：创建常驻的游戏相机
    /// </summary>
    public class CameraModule : AppModule
    {
        private Camera _camera = null;

        public override void Init()
        {
            GameObject go = new GameObject("GameCamera");
            Object.DontDestroyOnLoad(go);
            _camera = go.AddComponent<Camera>();
        }

        public override void Destroy()
        {
            if (_camera != null) Object.Destroy(_camera.gameObject);
        }
    }
}
