/*
 * Keeps two parsed version lists side by side: the local list, which mirrors a file on disk, and
 * the load list, taken from the server's text. Queries compare the two by file path to find
 * resources and packages that still need downloading. The Mark methods copy entries from the load
 * list into the local list and rewrite the local file after each change. Call
 * InitLocalGameVersionFilePath before any mark that should persist, and InitLoadVersion before the
 * queries, since until then both lists come from parsing null.
 */
using System.Collections.Generic;
using System.IO;
using Zero.Plugins.Utils;

namespace Zero.TelnoLio.Base
{
    /// <summary>
    /// 本地（磁盘上的）与服务器（load）两份版本列表
    /// </summary>
    public class GameVersionMgr
    {
        #region VAR
        private static GameVersionMgr _instance = null;
        public static GameVersionMgr Instance
        {
            get
            {
                if (null == _instance) _instance = new GameVersionMgr();
                return _instance;
            }
        }

        public int minLastTime = 0;

        /// <summary>
        /// Stays null until InitLocalGameVersionFilePath is called. While it is null,
        /// SaveLocalVersion writes nothing, so marks change only the lists in memory.
        /// </summary>
        private string _localFilePath = null;
        private GameMajorVersion _localMajorVer, _loadMajorVer;
        private Dictionary<string, GameResVerEntry> _localResVers, _loadResVers;
        private Dictionary<string, GameUpdatePkgVerEntry> _localPkgVers, _loadPkgVers;
        private GameVersionConfigData _localConfig, _loadConfig;
        #endregion

        /// <summary>
        /// Both lists are parsed from null here so that every field is set by the parser before any
        /// query. Later queries and marks use the dictionaries and configs without null checks.
        /// </summary>
        private GameVersionMgr()
        {
            InitLocalVersion(null);
            InitLoadVersion(null);
        }

        #region INIT
        public void InitLocalGameVersionFilePath(string filePath)
        {
            _localFilePath = filePath;
        }

        /// <summary>
        /// Replaces all four local fields at once from the text. Nothing is merged with the earlier
        /// contents, and nothing is written to disk.
        /// </summary>
        public void InitLocalVersion(string content)
        {
            GameVersionEntryUtils.LoadVersionsInfoFromStr(content, out _localMajorVer, out _localResVers, out _localPkgVers, out _localConfig);
            LogVersion("local", _localMajorVer, _localResVers);
        }

        /// <summary>
        /// Same as InitLocalVersion, but for the server copy; it never touches the local file.
        /// </summary>
        public void InitLoadVersion(string content)
        {
            GameVersionEntryUtils.LoadVersionsInfoFromStr(content, out _loadMajorVer, out _loadResVers, out _loadPkgVers, out _loadConfig);
            LogVersion("load", _loadMajorVer, _loadResVers);
        }
        #endregion

        #region QUERY
        /// <summary>
        /// Reads the config parsed with the local list; GetLoadConfigValue below does the same for
        /// the server list.
        /// </summary>
        public string GetLocalConfigValue(string key)
        {
            return _localConfig.GetValue(key);
        }

        public string GetLoadConfigValue(string key)
        {
            return _loadConfig.GetValue(key);
        }

        /// <summary>
        /// Returns null when the path is in neither the resource list nor the package list of the
        /// server version.
        /// </summary>
        public object GetLoadVersion(string filePath)
        {
            GameVersionEntry entry = GetLoadEntry(filePath);
            return null != entry ? entry.version : null;
        }

        public bool IsTheSameVersionWithLoad(string filePath, object version)
        {
            GameVersionEntry entry = GetLoadEntry(filePath);
            // Gives false when the path is missing from the server lists, whatever version is
            // passed.
            return null != entry && entry.IsTheSameVersion(version);
        }

        /// <summary>
        /// 服务器列表中有，而本地没有或版本不同
        /// </summary>
        public bool IsNeedToUpdate(string filePath)
        {
            GameResVerEntry loadEntry, localEntry;
            // A file that is absent from the server list never needs updating, even if the local
            // list still has it.
            if (!_loadResVers.TryGetValue(filePath, out loadEntry)) return false;
            // localEntry stays null when the local list lacks the file, and that null is passed on
            // to IsTheSameVersionWith.
            _localResVers.TryGetValue(filePath, out localEntry);
            return !loadEntry.IsTheSameVersionWith(localEntry);
        }

        /// <summary>
        /// 需要下载的包，及其仍需下载的字节数和全部包的字节数
        /// </summary>
        public void CollectUpdatePkgs(out List<GameUpdatePkgVerEntry> pkgs, out int needByteSize, out int totalByteSize)
        {
            pkgs = new List<GameUpdatePkgVerEntry>();
            needByteSize = 0;
            totalByteSize = 0;
            // Every server package adds to the total, but only packages whose local entry is
            // missing or different add to needByteSize. Example: server packages of 100 and 50
            // bytes, where the first already matches locally, give one package, a need of 50 and a
            // total of 150.
            foreach (GameUpdatePkgVerEntry loadEntry in _loadPkgVers.Values)
            {
                totalByteSize += loadEntry.byteSize;
                GameUpdatePkgVerEntry localEntry;
                _localPkgVers.TryGetValue(loadEntry.filePath, out localEntry);
                if (!loadEntry.IsTheSameVersionWith(localEntry))
                {
                    pkgs.Add(loadEntry);
                    needByteSize += loadEntry.byteSize;
                }
            }
        }

        /// <summary>
        /// 需要更新的资源；最新包不可达（isNewest 为 false）时，跳过后下载类型的资源
        /// </summary>
        public void CollectNeedToUpdateGameReses(out List<GameResVerEntry> reses, out int byteSize, int dlc, bool isNewest)
        {
            reses = new List<GameResVerEntry>();
            byteSize = 0;
            foreach (GameResVerEntry loadEntry in _loadResVers.Values)
            {
                // When isNewest is false, resource types from RT_DOWNLOAD through
                // RT_DOWNLOAD_NOPD_PRELOAD, both ends included, are left out. Every other type
                // still goes through IsNeedToUpdate, and byteSize sums only the entries that are
                // kept.
                if (!isNewest && loadEntry.resType >= GameResVerEntry.RT_DOWNLOAD && loadEntry.resType <= GameResVerEntry.RT_DOWNLOAD_NOPD_PRELOAD) continue;
                if (IsNeedToUpdate(loadEntry.filePath))
                {
                    reses.Add(loadEntry);
                    byteSize += loadEntry.byteSize;
                }
            }
        }
        #endregion

        #region MARK
        public void MarkUpdated(string filePath)
        {
            // The _loadResVers indexer throws KeyNotFoundException when the path is not in the
            // server list, so only paths from the server list may be marked. The local entry is
            // replaced by a Clone of the server entry.
            _localResVers[filePath] = _loadResVers[filePath].Clone();
            ZLogger.Info("[GameVersionMgr] {0} updated ({1})", filePath, _localResVers[filePath].version);
            // Saving after every single file keeps the list on disk in step with the files already
            // downloaded.
            SaveLocalVersion();
        }

        public void MarkUpdatedDLC(string filePath)
        {
            // DLC resources are marked exactly like any other resource.
            MarkUpdated(filePath);
        }

        public void MarkPkgUpdated(string filePath)
        {
            // Like MarkUpdated, but for packages; the path must be a key of the server package
            // list.
            _localPkgVers[filePath] = _loadPkgVers[filePath].Clone();
            ZLogger.Info("[GameVersionMgr] package {0} updated ({1})", filePath, _localPkgVers[filePath].version);
            SaveLocalVersion();
        }

        /// <summary>
        /// 本地列表取包内版本列表的各项
        /// </summary>
        public void UpdateResVersByStr(string content)
        {
            GameMajorVersion majorVer;
            Dictionary<string, GameResVerEntry> resVers;
            Dictionary<string, GameUpdatePkgVerEntry> pkgVers;
            GameVersionConfigData configData;
            // Only resVers from the parsed text is used; its major version, packages and config
            // are discarded.
            GameVersionEntryUtils.LoadVersionsInfoFromStr(content, out majorVer, out resVers, out pkgVers, out configData);
            foreach (GameResVerEntry entry in resVers.Values)
            {
                // Entries from the text overwrite local entries with the same path and add new
                // ones. Local entries that are not in the text are kept.
                _localResVers[entry.filePath] = entry;
            }
            SaveLocalVersion();
        }

        public void UpdateMajorVersion()
        {
            // A missing server major version leaves the local one unchanged, but the file is still
            // rewritten.
            if (null != _loadMajorVer) _localMajorVer = _loadMajorVer;
            SaveLocalVersion();
        }

        public void MarkConfig(string key, string value)
        {
            // Changes only the local config; the server config is not touched.
            _localConfig.SetValue(key, value);
            SaveLocalVersion();
        }

        public void MarkLoadDone()
        {
            // Only rewrites the local file from the current in-memory local list.
            SaveLocalVersion();
        }
        #endregion

        #region TOOL
        private void LogVersion(string name, GameMajorVersion majorVer, Dictionary<string, GameResVerEntry> resVers)
        {
            // Logs only when the list has a major version.
            if (null != majorVer) ZLogger.Info("[GameVersionMgr] {0} version list read: #version {1}, {2} files", name, majorVer.version, resVers.Count);
        }

        private GameVersionEntry GetLoadEntry(string filePath)
        {
            GameResVerEntry resEntry;
            // A resource entry takes priority over a package entry when a path appears in both
            // lists.
            if (_loadResVers.TryGetValue(filePath, out resEntry)) return resEntry;
            GameUpdatePkgVerEntry pkgEntry;
            _loadPkgVers.TryGetValue(filePath, out pkgEntry);
            return pkgEntry;
        }

        /// <summary>
        /// 每次标记都写回本地列表文件，中断的更新下次从下一个文件继续
        /// </summary>
        private void SaveLocalVersion()
        {
            if (null == _localFilePath) return;
            // The parent directory is created first, because StreamWriter does not create it.
            FileUtils.MakeSureDirExists(FileUtils.GetFileDir(_localFilePath));
            // StreamWriter truncates the file, so each save writes the whole list again in this
            // order: major version, config, packages, resources.
            using (StreamWriter sw = new StreamWriter(_localFilePath))
            {
                if (null != _localMajorVer) _localMajorVer.WriteToSW(sw);
                _localConfig.WriteToSW(sw);
                foreach (GameUpdatePkgVerEntry entry in _localPkgVers.Values) entry.WriteToSW(sw);
                foreach (GameResVerEntry entry in _localResVers.Values) entry.WriteToSW(sw);
            }
        }
        #endregion
    }
}
