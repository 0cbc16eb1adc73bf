/*
 * Base MonoBehaviour that turns Unity messages into overridable Proc hooks and drives AppModule
 * instances registered through AddModule. Every registered module gets Destroy when the component
 * is destroyed. Only modules registered with update set get Update each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zero.Plugins.Base
{
    /// <summary>
    /// 应用入口基类：Unity消息转给各Proc，并驱动注册的模块
    /// </summary>
    public class AppBase : MonoBehaviour
    {
        #region VAR
        private List<AppModule> _modules = new List<AppModule>();
        private List<AppModule> _updateModules = new List<AppModule>();
        #endregion

        #region API
        /// <summary>
        /// 注册模块，按需调用其 Awake 和 Start，并在每帧 Update
        /// </summary>
        public void AddModule(AppModule module, bool update, bool awake, bool start)
        {
            // Nothing stops a module from being added twice; it would then be updated and
            // destroyed twice. Init is not called here.
            _modules.Add(module);
            if (update) _updateModules.Add(module);
            if (awake) module.Awake();
            if (start) module.Start();
        }
        #endregion

        #region UNITY
        void Awake() { AwakeProc(); }
        void Start() { StartProc(); }
        void OnApplicationFocus(bool focus) { OnApplicationFocusProc(focus); }
        void OnApplicationPause(bool pause) { OnApplicationPauseProc(pause); }
        /// <summary>
        /// A subclass that overrides Destroy must call the base version, or the registered modules
        /// are never destroyed.
        /// </summary>
        void OnDestroy() { Destroy(); }

        void Update()
        {
            // The snapshot array lets a module call AddModule during Update without breaking the
            // loop; a module added this way is first updated on the next frame.
            foreach (AppModule module in _updateModules.ToArray())
            {
                module.Update();
            }
        }
        #endregion

        #region PROC
        protected virtual void AwakeProc() { }
        protected virtual void StartProc() { }
        protected virtual void OnApplicationFocusProc(bool focus) { }
        protected virtual void OnApplicationPauseProc(bool pause) { }

        protected virtual void Destroy()
        {
            foreach (AppModule module in _modules)
            {
                module.Destroy();
            }
            _modules.Clear();
            _updateModules.Clear();
        }
        #endregion
    }
}
