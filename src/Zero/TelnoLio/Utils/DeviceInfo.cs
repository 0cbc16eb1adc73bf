using System.Runtime.InteropServices;
using Zero.Plugins.Utils;

namespace Zero.TelnoLio.Utils
{
    public static class DeviceInfo
    {
        public static string operatingSystem = "";
        public static int processorCount = 0;

        public static void Init()
        {
            operatingSystem = RuntimeInformation.OSDescription;
            processorCount = System.Environment.ProcessorCount;
            ZLogger.Info("[DeviceInfo] {0}, {1} processors", operatingSystem, processorCount);
        }
    }
}
