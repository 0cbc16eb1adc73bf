using Zero.TelnoLio.Base;

namespace Zero.TelnoLio.Manager
{
    /// <summary>
    /// PB协议描述文件
    /// </summary>
    public class PBFileManager
    {
        private static PBFileManager _instance = null;
        public static PBFileManager Instance
        {
            get
            {
                if (null == _instance) _instance = new PBFileManager();
                return _instance;
            }
        }

        public byte[] pbData = null;

        public void Init(System.Action<bool, object> onLoaded)
        {
            ResManager.Instance.SimLoadRes(GameCommPaths.PBFileResPath, (asset) =>
            {
                UnityEngine.TextAsset ta = asset as UnityEngine.TextAsset;
                pbData = null != ta ? ta.bytes : null;
                if (null != onLoaded) onLoaded(null != ta, asset);
            });
        }
    }
}
