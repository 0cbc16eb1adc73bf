/*
 * Downloads single resource files and zipped update packages, checks each download against its
 * expected MD5 through GameVersionMgr, and writes the result under FileUtils.resRoot; it also
 * reads and writes the text lines of the version list. The two coroutine methods wait on
 * SimpleDownloader.DownloadURFile, and its callback sets captured locals that the coroutine reads
 * once the download ends. The callback-based overload hands the work to SWDownloadFile instead.
 * IsInsideResRoot gates every write, and the optional static simLogRespond hook receives a report
 * for each failure. LoadVersionsInfoFromStr splits a version list into lines and passes each line
 * to the parser for its type, and each type writes back the same line shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zero.Plugins.SimpleWebClient;
using Zero.Plugins.Common;
using Zero.Plugins.Utils;
using Zero.Plugins.Base;
using Ionic.Zip;

namespace Zero.TelnoLio.Base
{
    /// <summary>
    /// 分包下载管理
    /// 注:
    /// 需求1：客户端启动之后会更新大版本，这个视为需要重新下载客户端，假定支持增量更新，实现直接下载文件并重新替换，所以按照起始证实现一下资源更新
    /// 需求2：目前没有对应的mount服务器，直接对文件进行下载处理后，解析zip进行本地替换
    /// </summary>
    public static class GameUpdater
    {
        /// <summary>
        /// Public result codes; the update methods below report the bit values 2, 4 and 8 directly
        /// rather than through these names.
        /// </summary>
        public const int SUCCESS          = 0;
        public const int CreateFileFailed = 1 << 0;
        public const int MD5CheckFailed   = 1 << 1;
        public const int DownloadFailed   = 3;

        /// <summary>
        /// 下载资源包并进行更新
        /// </summary>
        /// <param name="pkgFilePath"></param>
        /// <returns></returns>
        public static IEnumerator DownloadPkgAndUpdate(string pkgFilePath, System.Action<string> onFinished, System.Action onFailed, System.Action<float,float> onProgress)
        {
            // These locals are captured by the download and progress lambdas, which set them while
            // the coroutine is suspended at the yield.
            int triedCount = 0;
            bool isPkgDownloaded = false;
            MemoryStream pkgMS = null;
            float downloadCurProg = 0f;
            float extractAllCurProg = 0f;
            float verUpdateCurProg = 0f;
            // Combines the three stages with weights 0.7, 0.2 and 0.1. For example, a finished
            // download with extraction half done and no version update gives 1*0.7 + 0.5*0.2 + 0 =
            // 0.8. The second argument passes the raw download progress through.
            System.Action onCallProgressCB = delegate()
            {
                if (null != onProgress)
                {
                    float curTotalProgress = downloadCurProg * 0.7f + extractAllCurProg * 0.2f + verUpdateCurProg * 0.1f;
                    onProgress.Invoke(curTotalProgress, downloadCurProg);
                }
            };
            // The body runs once: triedCount starts at 0 and a failed attempt raises it to 1,
            // which ends the loop.
            while (triedCount <= 0)
            {
                string url = DriverConfig.urlList.updatePacakgeUrl + "/" + pkgFilePath;
                // Yielding on StartCoroutine suspends this coroutine until the download coroutine
                // completes, so isPkgDownloaded and pkgMS are set by the time they are checked
                // below. The load version for the package path is passed along with the URL.
                yield return CoroutineHelper.Instance.StartCoroutine(SimpleDownloader.DownloadURFile(url, GameVersionMgr.Instance.GetLoadVersion(pkgFilePath), delegate(bool downOK, WWW www)
                {
                    if (downOK)
                    {
                        byte[] fileData = www.bytes;
                        object fileMd5 = GameVersionEntryUtils.GenVersion(fileData);
                        // The downloaded bytes are accepted only if their MD5 matches the version
                        // GameVersionMgr expects for this package.
                        if (GameVersionMgr.Instance.IsTheSameVersionWithLoad(pkgFilePath, fileMd5))
                        {
                            isPkgDownloaded = true;
                            downloadCurProg = 1f;
                            onCallProgressCB();

                            pkgMS = new MemoryStream(www.bytes);
                        }
                        else
                        {
                            object nowVer = GameVersionMgr.Instance.GetLoadVersion(pkgFilePath);
                            ZLogger.Error("[GameUpdater] [{0}]: Download Pkg MD5 Not Pass ({1}({2}/{3}))", triedCount + 1, www.url, fileMd5, nowVer);
                        }
                    }
                    else
                    {
                        ZLogger.Error("[GameUpdater] [{0}]: Download Failed ({1})", triedCount + 1, www.url);
                    }
                }, delegate(float progress)
                   {
                       downloadCurProg = progress;
                       onCallProgressCB();
                   }));
                if (isPkgDownloaded)
                {
                    break;
                }
                // Also counts attempts for the "[n]" prefix in the error logs.
                triedCount += 1;
            }

            if (isPkgDownloaded)
            {
                try
                {
                    // Any exception from reading, checking or extracting the zip, or from updating
                    // versions, ends in the catch below, which calls onFailed instead of
                    // onFinished.
                    ZipFile resZF = ZipFile.Read(pkgMS);

                    // Every entry is checked before anything is extracted, so a single entry that
                    // resolves outside resRoot aborts the whole package and no files are written.
                    foreach (ZipEntry ze in resZF.Entries)
                    {
                        if (!IsInsideResRoot(ze.FileName))
                        {
                            throw new IOException(string.Format("Zip entry outside resource folder: {0}", ze.FileName));
                        }
                    }

                    // The package's version list shares its path, with ".txt" in place of ".zip";
                    // it goes into the escape list handed to ExtractAllEx, and its content is read
                    // straight from the zip below.
                    string verFilePath = pkgFilePath.Replace(".zip", ".txt");
                    Dictionary<string, bool> myEscapeList = new Dictionary<string, bool>();
                    myEscapeList.Add(verFilePath, true);
                    resZF.ExtractAllEx(FileUtils.resRoot, delegate(float progress)
                    {
                        extractAllCurProg = progress;
                        onCallProgressCB();
                    }, myEscapeList);

                    // The versions are applied only after extraction has finished, and the package
                    // is marked as updated last, so a failure in either step leaves the package
                    // unmarked.
                    string configContent = resZF.GetEntryStrContent(verFilePath);
                    GameVersionMgr.Instance.UpdateResVersByStr(configContent);
                    verUpdateCurProg = 0.8f;
                    onCallProgressCB();

                    GameVersionMgr.Instance.MarkPkgUpdated(pkgFilePath);
                    verUpdateCurProg = 1f;
                    onCallProgressCB();

                    // onFinished receives the package path given by the caller.
                    if (null != onFinished) onFinished(pkgFilePath);
                }
                catch (System.Exception e)
                {
                    ZLogger.Error("[GameUpdater]: {0} Pkg ExtractAllEx Error ({1})", pkgFilePath, e.Message);
                    if (null != onFailed) onFailed();
                }
            }
            else
            {
                if (null != onFailed) onFailed();
            }
            yield return true;
        }

        /// <summary>
        /// 更新客户端文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="onDownload"></param>
        /// <returns></returns>
        public static IEnumerator UpdateFile(string filePath, System.Action<byte[]> onDownloaded, System.Action<int> onDownloadFailed, System.Action<float> onDownloadProgress)
        {
            // Same single-attempt loop as DownloadPkgAndUpdate. failedReason collects bit 2 for a
            // write failure, 4 for an MD5 mismatch and 8 for a download failure.
            int triedCount = 0;
            bool isFinished = false;
            int failedReason = 0;
            while (triedCount <= 0)
            {
                string url = DriverConfig.urlList.updateUrl + "/" + filePath;
                yield return CoroutineHelper.Instance.StartCoroutine(SimpleDownloader.DownloadURFile(url, GameVersionMgr.Instance.GetLoadVersion(filePath), delegate(bool downOK, WWW www)
                {
                    if (downOK)
                    {
                        byte[] fileData = www.bytes;
                        object fileMd5 = GameVersionEntryUtils.GenVersion(fileData);
                        if (GameVersionMgr.Instance.IsTheSameVersionWithLoad(filePath, fileMd5))
                        {
                            string localFilePath = string.Format("{0}/{1}", FileUtils.resRoot, filePath);
                            // The && skips CreateBinFile entirely when the path resolves outside
                            // resRoot, and both of these cases report the same write-failure bit
                            // 2.
                            if (IsInsideResRoot(filePath) && FileUtils.CreateBinFile(localFilePath, fileData))
                            {
                                // The file is marked updated only after it has been written, and
                                // onDownloaded receives the same bytes that were saved.
                                GameVersionMgr.Instance.MarkUpdated(filePath);
                                if (null != onDownloaded) onDownloaded(fileData);
                                isFinished = true;
                            }
                            else
                            {
                                // The report includes the response headers from GetRespHeaderInfo,
                                // which lets the serving host be identified.
                                if (null != simLogRespond)
                                {
                                    simLogRespond(LogRespondData.RES_WRITE_FAILED, string.Format("url={0} localFilePath={1} 目标资源ip信息:{2}", www.url, localFilePath,GetRespHeaderInfo(www)));
                                }
                                ZLogger.Error("[GameUpdater] [{0}]: CreateBinFile Failed ({1}", triedCount + 1, www.url);
                                failedReason |= 2;
                            }
                        }
                        else
                        {
                            object nowVer = GameVersionMgr.Instance.GetLoadVersion(filePath);
                            if (null != simLogRespond)
                            {
                                simLogRespond(LogRespondData.RES_MD5CHECK_FAILED, string.Format("url={0} localVersion={1} serverVersion={2} 目标资源ip信息:{3}", www.url,
                                                                                                 fileMd5, nowVer,GetRespHeaderInfo(www)));
                            }
                            ZLogger.Error("[GameUpdater] [{0}]: Download File MD5 Not Pass ({1}({2}/{3}))", triedCount + 1, www.url, fileMd5, nowVer);
                            failedReason |= 4;
                        }
                    }
                    else
                    {
                        if (null != simLogRespond)
                        {
                            simLogRespond(LogRespondData.RES_DOWNLOAD_FAILED, string.Format("url={0} error={1} 目标资源ip信息:{2}",www.url,www.error, GetRespHeaderInfo(www)));
                        }
                        ZLogger.Error("[GameUpdater] [{0}]: Download Failed ({1})", triedCount + 1, www.url);
                        failedReason |= 8;
                    }
                }, delegate(float progress)
                   {
                       if (null != onDownloadProgress) onDownloadProgress(progress);
                   }));
                if (isFinished)
                {
                    break;
                }
                triedCount += 1;
            }
            // onDownloadFailed gets the accumulated bits; with one attempt it is typically a
            // single value such as 4 for an MD5 mismatch.
            if (!isFinished)
            {
                if (null != onDownloadFailed) onDownloadFailed(failedReason);
            }
            yield return true;
        }

        /// <summary>
        /// Returns true only if resRoot/relativePath, once normalised, lies under resRoot. For
        /// example, with root /data/res, "a/b.ab" resolves to /data/res/a/b.ab and passes, while
        /// "../res2/x" resolves to /data/res2/x and fails.
        /// </summary>
        private static bool IsInsideResRoot(string relativePath)
        {
            try
            {
                // The trailing separators are trimmed and exactly one is added back, so the prefix
                // test stops at a directory boundary: /data/res2 does not match the prefix
                // /data/res/.
                string rootFull = Path.GetFullPath(string.Format("{0}/", FileUtils.resRoot))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string targetFull = Path.GetFullPath(string.Format("{0}/{1}", FileUtils.resRoot, relativePath));
                // Ordinal comparison, so the path's case must match the root exactly.
                return targetFull.StartsWith(rootFull, System.StringComparison.Ordinal);
            }
            catch (System.Exception)
            {
                // Any exception from path resolution, such as invalid path characters, counts as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// Builds "key:value, " for each response header, keeping the final ", ", or returns a
        /// fixed message when there are no headers.
        /// </summary>
        public static string GetRespHeaderInfo(WWW www)
        {
            if (www.responseHeaders == null || www.responseHeaders.Count == 0) return "无法解析主机ip信息";
            string info = "";
            foreach (KeyValuePair<string,string> kp in www.responseHeaders)
            {                
                info = info + kp.Key + ":" + kp.Value+", ";
            }
            return info;
        }

        /// <summary>
        /// 正在更新的消息回调
        /// </summary>
        /// <returns>更新状态</returns>
        public delegate int DownloadUpdate();

        /// <summary>
        /// 更新客户端文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="onDownload">返回错误原因</param>
        /// <returns></returns>
        public static DownloadUpdate UpdateFile(string filePath, System.Action<int> onDownload)
        {
            // The joined URL is used as a composite format string with the load version as
            // argument {0}, so any {0} in it is replaced by the version.
            string url = string.Format(DriverConfig.urlList.updateUrl + "/" + filePath, GameVersionMgr.Instance.GetLoadVersion(filePath).ToString());
            SWDownloadFile sf = new SWDownloadFile(url, GameVersionMgr.Instance.GetLoadVersion(filePath).ToString(),
                                                   string.Format("{0}/{1}", FileUtils.resRoot, filePath));
            if (!IsInsideResRoot(filePath))
            {
                if (null != simLogRespond)
                {
                    simLogRespond(LogRespondData.RES_WRITE_FAILED, string.Format("url={0} localFilePath={1}", url, string.Format("{0}/{1}", FileUtils.resRoot, filePath)));
                }
                ZLogger.Error("[GameUpdater] [{0}]: CreateBinFile Failed ({1}", filePath, url);
                // A path outside resRoot is reported at once with the write-failure bit 2, before
                // any download starts.
                if (null != onDownload) onDownload(2);
                return sf.Update;
            }
            // The completion lambda maps SWDownloadFile results to the same bits as the coroutine
            // UpdateFile: 2 for a save failure, 4 for an MD5 mismatch and 8 for a download
            // failure. Success reports 0, after the file has been marked updated.
            sf.Start((res, drInfo) =>
            {
                int errType = 0;
                switch (res)
                {
                case SWDownloadFile.SWDF_SUCCESS:
                    GameVersionMgr.Instance.MarkUpdated(filePath);
                    break;
                case SWDownloadFile.SWDF_ERROR_DOWNLOADFAILED:
                    if (null != simLogRespond)
                    {
                        simLogRespond(LogRespondData.RES_DOWNLOAD_FAILED, string.Format("url={0} 目标资源ip信息:{1}",url, drInfo));
                    }
                    ZLogger.Error("GameUpdater [{0}]: Download Failed", filePath);
                    errType |= 8;
                    break;
                case SWDownloadFile.SWDF_ERROR_MD5FAILED:
                    object curVer = GameVersionMgr.Instance.GetLoadVersion(filePath);
                    if (null != simLogRespond)
                    {
                        simLogRespond(LogRespondData.RES_MD5CHECK_FAILED, string.Format("url={0} serverVersion={1} 目标资源ip信息:{2}",url, curVer, drInfo));
                    }
                    ZLogger.Error("[GameUpdater] [{0}]: Download File MD5 Not Pass ({1}({2}))", filePath, url, curVer);
                    errType |= 4;
                    break;
                case SWDownloadFile.SWDF_ERROR_SAVEFAILED:
                    if (null != simLogRespond)
                    {
                        simLogRespond(LogRespondData.RES_WRITE_FAILED, string.Format("url={0} localFilePath={1} 目标资源ip信息:{2}", url,string.Format("{0}/{1}", FileUtils.resRoot, filePath), drInfo));
                    }
                    ZLogger.Error("[GameUpdater] [{0}]: CreateBinFile Failed ({1}", filePath, url);
                    errType |= 2;
                    break;
                }
                if (null != onDownload) onDownload(errType);
            });
            return sf.Update;
        }

        /// <summary>
        /// Optional failure reporter shared by all UpdateFile paths; while it is null, failures are
        /// only logged.
        /// </summary>
        public static LogRespondData.SimLogRespond simLogRespond = null;
    }

    /// <summary>
    /// Base version holder; the version is kept as an object and compared by its string form.
    /// </summary>
    public class GameVersionEntry
    {
        public object version { get { return _version; } set { _version = value; } }
        protected object _version = null;

        public GameVersionEntry(object version)
        {
            _version = version;
        }

        /// <summary>
        /// The base type has no line form; the subclasses override this with their own line layout.
        /// </summary>
        public virtual string ToVersionStr()
        {
            return "";
        }

        public virtual bool IsTheSameVersion(object version)
        {
            // Compares string forms, so a string "abc" and any object whose ToString gives "abc"
            // count as equal.
            return version.ToString() == _version.ToString();
        }

        /// <summary>
        /// Dispatches to the other entry's IsTheSameVersion override, passing this entry's version;
        /// a null entry gives false.
        /// </summary>
        public bool IsTheSameVersionWith(GameVersionEntry entry)
        {
            return null != entry && entry.IsTheSameVersion(_version);
        }
    }

    public class GameMajorVersion : GameVersionEntry
    {
        public GameMajorVersion(object version) : base(version) { }

        /// <summary>
        /// Writes "#version,&lt;ver&gt;,0,0", the four-field shape that CreateFromStr requires.
        /// </summary>
        public void WriteToSW(StreamWriter sw)
        {
            sw.Write("#version,");
            sw.Write(_version);
            sw.Write(",0,0");
            sw.Write('\n');
        }

        public override string ToVersionStr()
        {
            return string.Format("#version,{0},0,0" , _version);
        }

        /// <summary>
        /// Needs exactly four comma fields and keeps only the second. For example,
        /// "#version,1.2.3,0,0" gives version "1.2.3", while a version containing a comma gives
        /// five fields and is rejected.
        /// </summary>
        static public GameMajorVersion CreateFromStr(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            if (str.IndexOf(',') < 0)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（没有【{0}】分隔符）：{1}", ',', str));
                return null;
            }
            string[] entry = str.Split(',');
            if (4 != entry.Length)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（属性数不足{0}）：{1}", 4, str));
                return null;
            }
            return new GameMajorVersion(entry[1]);
        }
    }

    /// <summary>
    /// One resource line in the form "path,version,byteSize,svnVersion", with an optional fifth
    /// field for resType.
    /// </summary>
    public class GameResVerEntry : GameVersionEntry
    {
        public string filePath { get { return _filePath; } }
        public int byteSize { get { return _byteSize; } set { _byteSize = value; } }
        public int svnVersion { get { return _svnVersion; } set { _svnVersion = value; } }
        public int resType { get { return _resType; } set { _resType = value; } }

        /// <summary>
        /// resType values; unparsable or absent values fall back to RT_NECESSARY.
        /// </summary>
        public const int RT_NULL = 0;                                //无效的
        public const int RT_NECESSARY = 1;                           //必要的资源
        public const int RT_DOWNLOAD = 2;                            //可下载资源（主要用于音效部分）
        public const int RT_DOWNLOAD_PRELOAD = 3;                    //预下载资源
        public const int RT_DOWNLOAD_NOPD = 4;                       //可下载资源（主要用于音效部分，和上面不同的是，这个游戏可以第一时间进入，不需要等待这个下载完成）
        public const int RT_DOWNLOAD_NOPD_PRELOAD = 5;               //预下载资源

        string _filePath = null;
        int _byteSize = 0;
        int _svnVersion = 0;
        int _resType = RT_NECESSARY;

        public GameResVerEntry(string filePath, object version, int byteSize, int svnVersion,int resT = RT_NECESSARY) : base(version) 
        {
            _filePath = filePath;
            _byteSize = byteSize;
            _svnVersion = svnVersion;
            _resType = resT;
        }

        public GameResVerEntry Clone()
        {
            return new GameResVerEntry(_filePath, _version, _byteSize, _svnVersion,_resType);
        }

        /// <summary>
        /// resType is not written here or by ToVersionStr, so an entry that is written and read
        /// back gets RT_NECESSARY.
        /// </summary>
        public void WriteToSW(StreamWriter sw)
        {
            sw.Write(_filePath);
            sw.Write(',');
            sw.Write(_version);
            sw.Write(',');
            sw.Write(_byteSize);
            sw.Write(',');
            sw.Write(_svnVersion);
            sw.Write('\n');
        }

        public override string ToVersionStr()
        {
            return string.Format("{0},{1},{2},{3}", _filePath, _version, _byteSize, _svnVersion);
        }

        /// <summary>
        /// For example, "a/b.ab,abc,1024,37,2" gives path "a/b.ab", version "abc", size 1024,
        /// svnVersion 37 and resType RT_DOWNLOAD. Fields after the fifth are ignored.
        /// </summary>
        static public GameResVerEntry CreateFromStr(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            if (str.IndexOf(',') < 0)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（没有【{0}】分隔符）：{1}", ',', str));
                return null;
            }
            string[] entry = str.Split(',');
            if (4 > entry.Length)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（属性数不足{0}）：{1}", 4, str));
                return null;
            }
            int byteSize = 1;
            try
            {
                // A size or svnVersion that is not an integer rejects the whole line with null,
                // unlike resType below, which only falls back to its default.
                byteSize = int.Parse(entry[2]);
            }
            catch (System.Exception)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（文件大小格式出错{0})", str));
			    return null;				    
            }
            
            int svnVersion = 1;
            try
            {
                svnVersion = int.Parse(entry[3]);
            }
            catch (System.Exception)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（文件版本格式出错{0})", str));
                return null;
            }            
            
			int resT = RT_NECESSARY;
			if(entry.Length >= 5)
			{
				try
				{
					resT = int.Parse(entry[4]);
				}
				catch(System.Exception )
				{
					resT = RT_NECESSARY;
				}
			}
            return new GameResVerEntry(entry[0], entry[1], byteSize, svnVersion,resT);
        }
    }

    /// <summary>
    /// Update-package line in the form "#path,version,byteSize".
    /// </summary>
    public class GameUpdatePkgVerEntry : GameVersionEntry
    {
        public string filePath { get { return _filePath; } }
        public int byteSize { get { return _byteSize; } set { _byteSize = value; } }
        string _filePath = null;
        int _byteSize = 0;
        public GameUpdatePkgVerEntry(string filePath, object version, int byteSize)
            : base(version) 
        {
            _filePath = filePath;
            _byteSize = byteSize;
        }

        public GameUpdatePkgVerEntry Clone()
        {
            return new GameUpdatePkgVerEntry(_filePath, _version, _byteSize);
        }

        public void WriteToSW(StreamWriter sw)
        {
            sw.Write('#');
            sw.Write(_filePath);
            sw.Write(',');
            sw.Write(_version);
            sw.Write(',');
            sw.Write(_byteSize);
            sw.Write('\n');
        }

        public override string ToVersionStr()
        {
            return string.Format("#{0},{1},{2}", _filePath, _version, _byteSize);
        }

        static public GameUpdatePkgVerEntry CreateFromStr(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;
            // Drops the first character without checking it; LoadVersionsInfoFromStr only sends
            // lines that begin with '#' here.
            str = str.Substring(1, str.Length - 1);
            if (str.IndexOf(',') < 0)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（没有【{1}】分隔符）：{0}", str, ','));
                return null;
            }
            string[] entry = str.Split(',');
            // Needs path, version and size after the '#', as WriteToSW and ToVersionStr write them;
            // a further field, as the server's lines have, is not kept.
            if (3 > entry.Length)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（属性数不足{1}）：{0}", str, 3));
                return null;
            }
            int byteSize = 1;
            try
            {
                byteSize = int.Parse(entry[2]);
            }
            catch (System.Exception)
            {
                ZLogger.Error(string.Format("非法的版本信息字符串（文件大小格式出错{0})", str));
                return null;
            }
            // For example, "#p1.zip,ff00,2048" gives path "p1.zip", version "ff00" and size 2048.
            return new GameUpdatePkgVerEntry(entry[0], entry[1], byteSize);
        }
    }

    public class GameVersionEntryUtils
    {
        /// <summary>
        /// Lines are sorted by prefix: no leading '#' means a resource entry, "#version" the major
        /// version, "#config" the config data, and any other '#' line a package entry. Lines that
        /// fail to parse are skipped.
        /// </summary>
        static public void LoadVersionsInfoFromStr(string str, 
        out GameMajorVersion majorVer, out Dictionary<string, GameResVerEntry> resVerEntryList, out Dictionary<string, GameUpdatePkgVerEntry> updatePkgEntryList,
        out GameVersionConfigData configData)
        {
            // All outputs are assigned before the empty-input return, so callers always get
            // non-null collections; only majorVer can stay null.
            majorVer = null;
            resVerEntryList = new Dictionary<string, GameResVerEntry>();
            updatePkgEntryList = new Dictionary<string, GameUpdatePkgVerEntry>();
            configData = new GameVersionConfigData();
            if (string.IsNullOrEmpty(str)) return;

            // Each CR becomes a space, so CRLF text still splits on '\n'. int.Parse accepts the
            // trailing space left in numeric last fields, but a config value at the end of its
            // line keeps it.
            str = str.Replace('\r', ' ');

            string[] entryList = str.Split('\n');
            int count = entryList.Length;
            for (int i = 0; i < count; ++i)
            {
                string entryStr = entryList[i];
                if (string.IsNullOrEmpty(entryStr)) continue;
                if (0 != entryStr.IndexOf('#'))
                {
                    GameResVerEntry entry = GameResVerEntry.CreateFromStr(entryStr);
                    // Dictionary.Add throws on a repeated file path, and the exception leaves this
                    // method.
                    if (null != entry) resVerEntryList.Add(entry.filePath, entry);
                }
                else
                {
                    if (0 == entryStr.IndexOf("#version"))
                    {
                        // A later "#version" line replaces an earlier one.
                        majorVer = GameMajorVersion.CreateFromStr(entryStr);
                    }
                    else
                    {
                        if (0 == entryStr.IndexOf("#config"))
                        {
                            configData.CreateFromStr(entryStr);
                        }
                        else
                        {
                            GameUpdatePkgVerEntry entry = GameUpdatePkgVerEntry.CreateFromStr(entryStr);
                            if (null != entry) updatePkgEntryList.Add(entry.filePath, entry);
                        }
                    }   
                }
            }
        }

        /// <summary>
        /// Produces the value that the download methods compare against the load version; it is
        /// returned as an object and compared through its string form.
        /// </summary>
        static public object GenVersion(byte[] content)
        {
            return MD5Hash.Get(content);
        }
    }

    /// <summary>
    /// Key-value settings carried on a "#config,key:value,..." line of the version list.
    /// </summary>
    public class GameVersionConfigData
    {
        public static string HEAD_STR = "#config";
        public static char DELIM_CHAR = ',';
        public static char DICT_CHAR = ':';

        private Dictionary<string, string> _dataDict = null;

        public GameVersionConfigData()
        {

        }

        /// <summary>
        /// Field 0 is the "#config" head and is skipped. Each remaining field must split on ':'
        /// into exactly two parts: "a:1" is kept, while "a" or "a:1:2" is dropped. A repeated key
        /// keeps its last value, and calling this again discards earlier data.
        /// </summary>
        public void CreateFromStr(string content)
        {
            _dataDict = null;
            if (!string.IsNullOrEmpty(content))
            {
                string[] dictArr = content.Split(DELIM_CHAR);
                _dataDict = new Dictionary<string, string>();
                int dictLen = dictArr.Length;
                for (int i = 1; i < dictLen; i++)
                {
                    string kvStr = dictArr[i];
                    string[] kvArr = kvStr.Split(DICT_CHAR);
                    if (kvArr.Length == 2)
                    {
                        _dataDict[kvArr[0]] = kvArr[1];
                    }
                }
            }
        }

        public void SetValue(string key, string value)
        {
            if (null == _dataDict) _dataDict = new Dictionary<string, string>();
            _dataDict[key] = value;
        }

        /// <summary>
        /// Gives null both when nothing has been parsed or set and when the key is missing.
        /// </summary>
        public string GetValue(string key)
        {
            string ret = null;
            if (null != _dataDict)
            {
                if (_dataDict.TryGetValue(key, out ret))
                {

                }
                else
                {
                    ret = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Gives "" when no data exists yet. Once the dictionary exists it gives at least
        /// "#config", even if the dictionary is empty, in the same form CreateFromStr reads.
        /// </summary>
        public string ToConfigDataStr()
        {
            string entryStr = "";
            if (null != _dataDict)
            {
                entryStr = "#config";
                foreach(KeyValuePair<string, string> kp in _dataDict)
                {
                    entryStr += "," + kp.Key +":"+kp.Value;
                }
            }
            return entryStr;
        }

        /// <summary>
        /// Writes nothing while no data exists; otherwise it writes the same line as
        /// ToConfigDataStr, followed by '\n'.
        /// </summary>
        public void WriteToSW(StreamWriter sw)
        {
            if (null != _dataDict)
            {
                sw.Write("#config");
                foreach (KeyValuePair<string, string> kp in _dataDict)
                {
                    sw.Write(',');
                    sw.Write(kp.Key);
                    sw.Write(':');
                    sw.Write(kp.Value);
                }
                sw.Write('\n');
            }
        }
    }
}
