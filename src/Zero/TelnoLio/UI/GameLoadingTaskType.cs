namespace Zero.TelnoLio.UI
{
    public enum GameLoadingTaskType
    {
        ResDepFile,
        ShaderList,
        GameCritRes,
        GameInit,
    }
}
