namespace Zero.TelnoLio.Utils
{
    /// <summary>
    /// 供游戏读取的设备属性
    /// </summary>
    public static class DevProperty
    {
        public static string operatingSystem = "";
        public static int processorCount = 0;

        public static void UpdateDeviceInfo()
        {
            operatingSystem = DeviceInfo.operatingSystem;
            processorCount = DeviceInfo.processorCount;
        }
    }
}
