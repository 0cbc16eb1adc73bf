/*
 * Base component for native platform bridges; it declares the callback type used by confirmation
 * prompts.
 */
using UnityEngine;

namespace Zero.Plugins.Base
{
    /// <summary>
    /// 与原生平台交互的基类
    /// </summary>
    public class BaseNativeProxy : MonoBehaviour
    {
        public delegate void showConfirmCallback();
    }
}
