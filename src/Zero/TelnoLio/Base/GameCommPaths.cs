/*
 * Names the files that startup and updating look for, as paths relative to the resource root or
 * the server root.
 */
namespace Zero.TelnoLio.Base
{
    /// <summary>
    /// 启动和更新用到的资源路径（相对资源根目录或服务器根）
    /// </summary>
    public static class GameCommPaths
    {
        // 版本列表：服务器与安装包同名，本地副本也用此名存于资源目录
        public const string GameVersionFilePath = "GameVersion.txt";
        public const string GameVersionFilePath_local = "GameVersion.txt";
        // DLC包的版本列表，{0} 为包号
        public const string GameVersionPkgFilePath = "GameVersion_{0}.txt";
        /// <summary>
        /// The extra version list uses the same name on the server and locally, like the main
        /// version list above.
        /// </summary>
        public const string ExtraVersionFilePath = "ExtraVersion.txt";
        public const string ExtraVersionFilePath_local = "ExtraVersion.txt";

        public const string FontFilePath = "Zero/UI/Font/GameFont.bytes";
        /// <summary>
        /// Each ResPath constant is the same string as its file path, so either name gives the same
        /// path.
        /// </summary>
        public const string FontFileResPath = FontFilePath;
        public const string FirstLoadViewFilePath = "Zero/UI/View/FirstLoadView.bytes";
        public const string FirstLoadViewFileResPath = FirstLoadViewFilePath;

        public const string ABDepListFileResPath = "Zero/ABDepList.bytes";
        public const string ShaderListFileResPath = "Zero/Shader/ShaderList.bytes";
        public const string PBFileResPath = "Zero/PB/Proto.bytes";
        public const string LuaFileResPath = "Zero/Lua/main.lua";
        // 安装包内的文本表
        public const string I18NFilePath = "I18N.txt";
    }
}
