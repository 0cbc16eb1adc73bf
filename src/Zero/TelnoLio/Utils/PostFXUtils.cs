namespace Zero.TelnoLio.Utils
{
    /// <summary>
    /// 后处理效果。没有渲染器，不创建任何实例
    /// </summary>
    public static class PostFXUtils
    {
        public static void DestroyInstance()
        {
        }
    }
}
