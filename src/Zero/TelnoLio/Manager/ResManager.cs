using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zero.Plugins.Utils;

namespace Zero.TelnoLio.Manager
{
    /// <summary>
    /// 资源加载：先找资源目录（更新下来的），再找安装包（StreamingAssets），以 TextAsset 返回
    /// </summary>
    public class ResManager
    {
        private static ResManager _instance = null;
        public static ResManager Instance
        {
            get
            {
                if (null == _instance) _instance = new ResManager();
                return _instance;
            }
        }

        public ResDepender resDepender = new ResDepender();
        private Dictionary<string, TextAsset> _loaded = new Dictionary<string, TextAsset>();

        /// <summary>
        /// 先加载依赖，再加载该资源；都找不到时回调 null
        /// </summary>
        public void SimLoadRes(string path, System.Action<UnityEngine.Object> onLoaded)
        {
            foreach (string depend in resDepender.GetDepends(path))
            {
                LoadAsset(depend);
            }
            TextAsset asset = LoadAsset(path);
            if (null != onLoaded) onLoaded(asset);
        }

        public void Clearup()
        {
            _loaded.Clear();
        }

        private TextAsset LoadAsset(string path)
        {
            TextAsset asset;
            if (_loaded.TryGetValue(path, out asset)) return asset;
            string filePath = string.Format("{0}/{1}", FileUtils.resRoot, path);
            if (!File.Exists(filePath)) filePath = Path.Combine(Application.streamingAssetsPath, path);
            if (!File.Exists(filePath))
            {
                ZLogger.Error("[ResManager] Res not found ({0})", path);
                return null;
            }
            asset = new TextAsset(File.ReadAllBytes(filePath));
            asset.name = path;
            _loaded[path] = asset;
            ZLogger.Info("[ResManager] Loaded {0}", path);
            return asset;
        }
    }
}
