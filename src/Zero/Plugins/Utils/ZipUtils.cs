/*
 * DotNetZip extension methods. One extracts every entry except the skipped names and reports
 * progress; the other reads one entry as text, or returns null when the entry is absent.
 */
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace Zero.Plugins.Utils
{
    /// <summary>
    /// DotNetZip 缺少的解压调用
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// 解压除 skip 中列出的名字外的全部条目，进度 0..1
        /// </summary>
        public static void ExtractAllEx(this ZipFile zf, string dir, System.Action<float> onProgress, Dictionary<string, bool> skip)
        {
            int count = zf.Entries.Count, done = 0;
            foreach (ZipEntry ze in zf.Entries)
            {
                // Names are matched exactly against ZipEntry.FileName, which includes the entry's
                // path inside the archive.
                if (!skip.ContainsKey(ze.FileName)) ze.Extract(dir, ExtractExistingFileAction.OverwriteSilently);
                done++;
                // Skipped entries still count, so progress always ends at 1. With 4 entries it
                // reports 0.25, 0.5, 0.75 and 1. An empty archive reports nothing.
                if (null != onProgress) onProgress((float)done / count);
            }
        }

        public static string GetEntryStrContent(this ZipFile zf, string name)
        {
            ZipEntry ze = zf[name];
            if (null == ze) return null;
            using (StreamReader sr = new StreamReader(ze.OpenReader()))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
