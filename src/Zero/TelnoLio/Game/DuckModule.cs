using Zero.Plugins.Base;

namespace Zero.TelnoLio.Game
{
    /// <summary>
    /// 精灵模块
    /// </summary>
    public class DuckModule : AppModule
    {
    }
}
