using System.Collections.Generic;

namespace Zero.TelnoLio.Manager
{
    /// <summary>
    /// 图集管理
    /// </summary>
    public class USpriteMgr
    {
        private const string ATLAS_SUFFIX = ".png";

        private static USpriteMgr _instance = null;
        public static USpriteMgr Instance
        {
            get
            {
                if (null == _instance) _instance = new USpriteMgr();
                return _instance;
            }
        }

        private string _atlasBasePath = "";
        private Dictionary<string, UnityEngine.Object> _atlases = new Dictionary<string, UnityEngine.Object>();

        public void SetAtlasBasePath(string basePath)
        {
            _atlasBasePath = basePath;
        }

        /// <summary>
        /// 逐个加载图集，每个加载完调用 onSingleLoaded，全部完成后调用 onLoaded
        /// </summary>
        public void PrepareAtlas(string[] atlasPrefixs, string[] iconAtlasPrefixs, System.Action onLoaded, System.Action onSingleLoaded)
        {
            List<string> prefixs = new List<string>(atlasPrefixs);
            prefixs.AddRange(iconAtlasPrefixs);
            foreach (string prefix in prefixs)
            {
                ResManager.Instance.SimLoadRes(_atlasBasePath + prefix + ATLAS_SUFFIX, (asset) =>
                {
                    _atlases[prefix] = asset;
                    if (null != onSingleLoaded) onSingleLoaded();
                });
            }
            if (null != onLoaded) onLoaded();
        }
    }
}
