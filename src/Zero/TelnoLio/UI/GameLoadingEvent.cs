namespace Zero.TelnoLio.UI
{
    public static class GameLoadingEvent
    {
        /// <summary>
        /// 参数：(GameLoadingTaskType 任务, float 任务进度 0..1)
        /// </summary>
        public const string TaskProgUpdated = "GameLoadingEvent.TaskProgUpdated";
    }
}
