using System.Collections.Generic;

namespace Zero.TelnoLio.Manager
{
    /// <summary>
    /// 资源依赖表：资源路径 -> 先要加载的资源路径
    /// </summary>
    public class ResDepender
    {
        private Dictionary<string, List<string>> _dependInfo = new Dictionary<string, List<string>>();

        public void SetDependInfo(Dictionary<string, List<string>> dependInfo)
        {
            _dependInfo = dependInfo ?? new Dictionary<string, List<string>>();
        }

        public List<string> GetDepends(string path)
        {
            List<string> depends;
            return _dependInfo.TryGetValue(path, out depends) ? depends : new List<string>();
        }
    }
}
