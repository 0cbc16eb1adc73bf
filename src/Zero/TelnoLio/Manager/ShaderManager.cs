using Zero.TelnoLio.Base;

namespace Zero.TelnoLio.Manager
{
    public class ShaderManager
    {
        private static ShaderManager _instance = null;
        public static ShaderManager Instance
        {
            get
            {
                if (null == _instance) _instance = new ShaderManager();
                return _instance;
            }
        }

        private UnityEngine.Object _shaderList = null;

        public void Init(System.Action onLoaded)
        {
            ResManager.Instance.SimLoadRes(GameCommPaths.ShaderListFileResPath, (asset) =>
            {
                _shaderList = asset;
                if (null != onLoaded) onLoaded();
            });
        }

        public void Destroy()
        {
            _shaderList = null;
        }
    }
}
