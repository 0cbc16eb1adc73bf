/*
 * Lazily creates one GameObject that is kept across scene loads and carries this component, so
 * static code has a MonoBehaviour to run coroutines on.
 */
using UnityEngine;

namespace Zero.Plugins.Common
{
    /// <summary>
    /// 挂在常驻节点上，供静态类启动协程
    /// </summary>
    public class CoroutineHelper : MonoBehaviour
    {
        private static CoroutineHelper _instance = null;

        public static CoroutineHelper Instance
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so a destroyed helper
                // is replaced by a new one.
                if (_instance == null)
                {
                    GameObject go = new GameObject("CoroutineHelper");
                    Object.DontDestroyOnLoad(go);
                    _instance = go.AddComponent<CoroutineHelper>();
                }
                return _instance;
            }
        }
    }
}
