using UnityEngine;

namespace Zero.TelnoLio.UI
{
    /// <summary>
    /// 加载界面切换时的过渡背景
    /// </summary>
    public class CommonBG
    {
        private static CommonBG _instance = null;
        public static CommonBG Instance
        {
            get
            {
                if (null == _instance) _instance = new CommonBG();
                return _instance;
            }
        }

        public GameObject AddBG(Transform parent)
        {
            GameObject bg = new GameObject("CommonBG");
            bg.transform.parent = parent;
            return bg;
        }

        public void DestroyBG(GameObject bg)
        {
            if (bg != null) Object.Destroy(bg);
        }
    }
}
