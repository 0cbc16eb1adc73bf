/*
 * Lazily created singleton that reads the major version from a version list stored under the
 * resource root. Release drops the instance, so the next access to Instance creates a new one.
 */
using System.Collections.Generic;
using Zero.Plugins.Utils;
using Zero.TelnoLio.Base;

namespace Zero.Plugins.UpdateSys
{
    public class DriverVersionMgr
    {
        private static DriverVersionMgr _instance = null;
        public static DriverVersionMgr Instance
        {
            get
            {
                if (null == _instance) _instance = new DriverVersionMgr();
                return _instance;
            }
        }

        public static void Release()
        {
            _instance = null;
        }

        /// <summary>
        /// 资源目录中该版本列表的 #version，没有时为 null
        /// </summary>
        public object GetLocalSvnVersion(string path)
        {
            // For example, the path GameVersion.txt gives resRoot followed by /GameVersion.txt.
            string filePath = string.Format("{0}/{1}", FileUtils.resRoot, path);
            if (!FileUtils.IsFileExists(filePath)) return null;
            GameMajorVersion majorVer;
            Dictionary<string, GameResVerEntry> resVers;
            Dictionary<string, GameUpdatePkgVerEntry> pkgVers;
            GameVersionConfigData configData;
            GameVersionEntryUtils.LoadVersionsInfoFromStr(FileUtils.ReadTxtFromFile(filePath), out majorVer, out resVers, out pkgVers, out configData);
            // Only the major version is used from the parse. The result is also null when the list
            // has no major version.
            return null != majorVer ? majorVer.version : null;
        }
    }
}
