/*
 * Empty lifecycle hooks for modules. AppBase calls Awake, Start, Update and Destroy, but never
 * Init.
 */
namespace Zero.Plugins.Base
{
    /// <summary>
    /// AppBase 驱动的模块的基类
    /// </summary>
    public class AppModule
    {
        public virtual void Init() { }
        public virtual void Awake() { }
        public virtual void Start() { }
        public virtual void Update() { }
        public virtual void Destroy() { }
    }
}
