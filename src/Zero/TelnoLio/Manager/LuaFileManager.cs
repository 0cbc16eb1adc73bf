/*
 * Lazily created singleton that loads the main Lua script through ResManager and keeps its text
 * for LuaModule.
 */
using Zero.TelnoLio.Base;

namespace Zero.TelnoLio.Manager
{
    /// <summary>
    /// Lua代码文件，供 LuaModule 运行
    /// </summary>
    public class LuaFileManager
    {
        private static LuaFileManager _instance = null;
        public static LuaFileManager Instance
        {
            get
            {
                if (null == _instance) _instance = new LuaFileManager();
                return _instance;
            }
        }

        public string luaCode = null;

        public void Init(System.Action<bool, object> onLoaded)
        {
            ResManager.Instance.SimLoadRes(GameCommPaths.LuaFileResPath, (asset) =>
            {
                UnityEngine.TextAsset ta = asset as UnityEngine.TextAsset;
                // Any asset that is not a TextAsset leaves luaCode null. The callback then gets
                // false, along with the raw asset.
                luaCode = null != ta ? ta.text : null;
                if (null != onLoaded) onLoaded(null != ta, asset);
            });
        }
    }
}
