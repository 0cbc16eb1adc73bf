/*
 * Hosts one NLua state. Init runs the script text held by LuaFileManager, and each lifecycle call
 * is forwarded to a global Lua function of the same name if the script defines one.
 */
using NLua;
using Zero.Plugins.Base;
using Zero.TelnoLio.Base;
using Zero.TelnoLio.Manager;

namespace Zero.TelnoLio.Game
{
    /// <summary>
    /// Lua模块：运行 LuaFileManager 加载的Lua代码，并把生命周期转给同名的Lua函数。
    /// 打开CLR包，Lua游戏可用 import 访问 DLCUpdater、DLCUpdaterVIP 等
    /// </summary>
    public class LuaModule : AppModule
    {
        private Lua _lua = null;

        public override void Init()
        {
            _lua = new Lua();
            _lua.LoadCLRPackage();
            // LuaFileManager.Init must have delivered the script before this runs; otherwise no
            // script runs and every forwarded call finds nothing.
            string code = LuaFileManager.Instance.luaCode;
            // The script path is passed as the chunk name, so Lua error messages carry that path.
            if (null != code) _lua.DoString(code, GameCommPaths.LuaFileResPath);
        }

        public override void Awake() { CallLua("Awake"); }
        public override void Start() { CallLua("Start"); }
        public override void Update() { CallLua("Update"); }
        public void OnApplicationFocusProc(bool focus) { CallLua("OnApplicationFocusProc", focus); }
        public void OnApplicationPauseProc(bool pause) { CallLua("OnApplicationPauseProc", pause); }
        public void StartGame() { CallLua("StartGame"); }

        public override void Destroy()
        {
            if (null != _lua) _lua.Dispose();
            _lua = null;
        }

        private void CallLua(string name, params object[] args)
        {
            // After Destroy the state is gone, so any later call does nothing.
            if (null == _lua) return;
            LuaFunction func = _lua[name] as LuaFunction;
            if (null != func) func.Call(args);
        }
    }
}
