/*
 * Drives the updater against the local test server and checks what ends up in the resource folder
 * and in the version lists. Three helpers start one update each: a single file run as a coroutine,
 * a single file advanced by a poll delegate, or a whole package. Each helper pumps frames with
 * TestEnv.RunUntil until a callback reports, so every test runs inside a TestEnv. Each test first
 * loads a server list with InitLoadVersion, and the wrong-hash cases show that the downloads are
 * checked against that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;
using Zero.Plugins.Common;
using Zero.Plugins.Utils;
using Zero.TelnoLio.Base;

public class GameUpdaterTests
{
    /// <summary>
    /// Six bytes of content; the hand-written list lines below give size 6 to match it, so in them
    /// only the hash differs.
    /// </summary>
    static readonly byte[] A = Encoding.UTF8.GetBytes("file a");

    static int UpdateThroughWWW(string path)
    {
        // Stays -1 until a callback fires: success stores 0 and failure stores its reason code, so
        // the loop stops on any non-negative value.
        int result = -1;
        CoroutineHelper.Instance.StartCoroutine(GameUpdater.UpdateFile(path, bytes => result = 0, reason => result = reason, null));
        TestEnv.RunUntil(() => result >= 0);
        return result;
    }

    static int UpdateThroughSWDownloadFile(string path)
    {
        int result = -1;
        // This overload returns a delegate instead of a coroutine; the loop calls it before each
        // check of result, so the download moves on only as it is polled.
        GameUpdater.DownloadUpdate poll = GameUpdater.UpdateFile(path, reason => result = reason);
        TestEnv.RunUntil(() => { poll(); return result >= 0; });
        return result;
    }

    static bool DownloadPkg(string path, List<float> progress)
    {
        bool? ok = null;
        // Only the first progress argument is kept, and the package test expects the last value
        // kept to be 1.
        CoroutineHelper.Instance.StartCoroutine(GameUpdater.DownloadPkgAndUpdate(path, p => ok = true, () => ok = false, (total, download) => progress.Add(total)));
        TestEnv.RunUntil(() => ok.HasValue);
        return ok.Value;
    }

    [Fact]
    public void DownloadsAPackageUnpacksItWithoutItsListAndTakesItsVersions()
    {
        using (TestEnv env = new TestEnv())
        {
            GameVersionMgr.Instance.InitLoadVersion(File.ReadAllText(Path.Combine(env.cdn, "GameVersion.txt")));
            List<float> progress = new List<float>();

            Assert.True(DownloadPkg("pkg/base.zip", progress));

            Assert.True(File.Exists(Path.Combine(FileUtils.resRoot, "Zero/Shader/ShaderList.bytes")));
            // The package's own pkg/base.txt is not unpacked; afterwards Proto.bytes no longer
            // needs an update while main.lua still does.
            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "pkg/base.txt")));
            Assert.False(GameVersionMgr.Instance.IsNeedToUpdate("Zero/PB/Proto.bytes"));
            Assert.True(GameVersionMgr.Instance.IsNeedToUpdate("Zero/Lua/main.lua"));
            GameVersionMgr.Instance.CollectUpdatePkgs(out List<GameUpdatePkgVerEntry> pkgs, out int needed, out int total);
            Assert.Empty(pkgs);
            // The package is written to the local list as a line beginning with #, the form the
            // server list uses for packages.
            Assert.Contains("#pkg/base.zip,", File.ReadAllText(env.LocalList));
            Assert.Equal(1f, progress[progress.Count - 1]);
        }
    }

    [Fact]
    public void UpdatesOneFileThroughWWW()
    {
        using (TestEnv env = new TestEnv())
        {
            GameVersionMgr.Instance.InitLoadVersion(env.Put("a.bytes", A));

            Assert.Equal(0, UpdateThroughWWW("a.bytes"));

            Assert.Equal(A, File.ReadAllBytes(Path.Combine(FileUtils.resRoot, "a.bytes")));
            Assert.False(GameVersionMgr.Instance.IsNeedToUpdate("a.bytes"));
            Assert.Contains("a.bytes,", File.ReadAllText(env.LocalList));
        }
    }

    [Fact]
    public void UpdatesOneFileThroughSWDownloadFile()
    {
        using (TestEnv env = new TestEnv())
        {
            GameVersionMgr.Instance.InitLoadVersion(env.Put("dir/a.bytes", A));

            Assert.Equal(0, UpdateThroughSWDownloadFile("dir/a.bytes"));

            Assert.Equal(A, File.ReadAllBytes(Path.Combine(FileUtils.resRoot, "dir/a.bytes")));
            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "dir/a.bytes.dl")));
            Assert.False(GameVersionMgr.Instance.IsNeedToUpdate("dir/a.bytes"));
        }
    }

    [Fact]
    public void FailedFileUpdatesGiveTheirCodesAndLeaveNoFile()
    {
        using (TestEnv env = new TestEnv())
        {
            // The server normalises "x/../../outside.bytes" to its own "outside.bytes"; the
            // resource folder's parent is env.root.
            string outside = "x/../../outside.bytes";
            env.Put("wrong.bytes", A);
            // wrong.bytes is on the server but listed with hash 0123, missing.bytes is listed but
            // never put, and the third line is Put's own line with its path swapped for one that
            // climbs out of the resource folder.
            GameVersionMgr.Instance.InitLoadVersion("wrong.bytes,0123,6,1\nmissing.bytes,0123,6,1\n" + env.Put("outside.bytes", A).Replace("outside.bytes", outside));

            // Each failure has its own code: 4 for the mismatched hash, 8 for the file the server
            // answers with 404, 2 for the path outside the folder.
            Assert.Equal(4, UpdateThroughWWW("wrong.bytes"));
            Assert.Equal(8, UpdateThroughWWW("missing.bytes"));
            Assert.Equal(2, UpdateThroughWWW(outside));
            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "wrong.bytes")));

            // An older copy is written first, so the failed download through SWDownloadFile must
            // leave it as it was and remove its .dl file.
            Directory.CreateDirectory(FileUtils.resRoot);
            File.WriteAllText(Path.Combine(FileUtils.resRoot, "wrong.bytes"), "old");
            Assert.Equal(4, UpdateThroughSWDownloadFile("wrong.bytes"));
            Assert.Equal("old", File.ReadAllText(Path.Combine(FileUtils.resRoot, "wrong.bytes")));
            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "wrong.bytes.dl")));
            // Emptied so that only the next download's requests are counted.
            env.clientPorts.Clear();
            Assert.Equal(8, UpdateThroughSWDownloadFile("missing.bytes"));
            // The three tries take turns on one connection: each error response is closed.
            Assert.Single(env.clientPorts.Distinct());
            int rejected = -1;
            // No frame is run and the returned delegate is never called, yet the code is already
            // set: the outside path is refused inside the call itself.
            GameUpdater.UpdateFile(outside, reason => rejected = reason);
            Assert.Equal(2, rejected);

            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "missing.bytes")));
            Assert.False(File.Exists(Path.Combine(env.root, "outside.bytes")));
            Assert.True(GameVersionMgr.Instance.IsNeedToUpdate("wrong.bytes"));
        }
    }

    [Fact]
    public void APackageWithAWrongHashOrAnEntryOutsideTheResourceFolderIsRefusedWhole()
    {
        using (TestEnv env = new TestEnv())
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // ok.bytes is harmless while ../evil.bytes points above the resource folder, so a
                // refused package must show that nothing at all was written, not even ok.bytes.
                foreach (string name in new[] { "ok.bytes", "../evil.bytes", "pkg/bad.txt" })
                {
                    using (Stream s = archive.CreateEntry(name).Open()) s.Write(A, 0, A.Length);
                }
            }
            byte[] bytes = zip.ToArray();
            env.Put("pkg/bad.zip", bytes);
            env.Put("pkg/wrong.zip", bytes);
            // bad.zip is listed with its true MD5 and size, so only its entry path can refuse it;
            // wrong.zip has the same bytes and size but the hash 0123.
            GameVersionMgr.Instance.InitLoadVersion(string.Format("#pkg/bad.zip,{0},{1},0\n#pkg/wrong.zip,0123,{1},0\n", Convert.ToHexStringLower(MD5.HashData(bytes)), bytes.Length));

            Assert.False(DownloadPkg("pkg/bad.zip", new List<float>()));
            Assert.False(DownloadPkg("pkg/wrong.zip", new List<float>()));

            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "ok.bytes")));
            Assert.False(File.Exists(Path.Combine(env.root, "evil.bytes")));
            GameVersionMgr.Instance.CollectUpdatePkgs(out List<GameUpdatePkgVerEntry> pkgs, out int needed, out int total);
            // Both packages are still due, so a refused package is not marked in the local list.
            Assert.Equal(2, pkgs.Count);
        }
    }

    [Fact]
    public void SWDownloadFilePausesLimitsItsSpeedAndCancels()
    {
        using (TestEnv env = new TestEnv())
        {
            byte[] big = new byte[64 * 1024];
            // A fixed seed gives the same 64 KiB on every run.
            new System.Random(1).NextBytes(big);
            env.Put("big.bytes", big);
            string md5 = Convert.ToHexStringLower(MD5.HashData(big));
            string target = Path.Combine(FileUtils.resRoot, "big.bytes");
            int result = 99;

            SWDownloadFile sf = new SWDownloadFile(env.url + "/big.bytes", md5, target);
            // With this limit set, Update must take at least 450 ms to report 16 * 1024 or more.
            sf.SetSpeedLimit(16);
            Stopwatch watch = Stopwatch.StartNew();
            sf.Start((res, info) => result = res);
            TestEnv.RunUntil(() => sf.Update() >= 16 * 1024);
            Assert.True(watch.ElapsedMilliseconds >= 450);
            // While paused, Update must report the same value a second later, and the partial
            // download stays in the .dl file beside the target.
            sf.SetPauseState(true);
            Thread.Sleep(1200);
            int paused = sf.Update();
            Thread.Sleep(1000);
            Assert.Equal(paused, sf.Update());
            Assert.True(File.Exists(target + ".dl"));
            sf.SetPauseState(false);
            // Resuming with the limit removed, the same object must finish with success and a file
            // equal to the random bytes.
            sf.SetSpeedLimit(0);
            TestEnv.RunUntil(() => { sf.Update(); return result != 99; });
            Assert.Equal(SWDownloadFile.SWDF_SUCCESS, result);
            Assert.Equal(big, File.ReadAllBytes(target));

            File.Delete(target);
            result = 99;
            // The target was deleted, so this second download of the same file starts afresh, and
            // it is cancelled as soon as any progress shows.
            sf = new SWDownloadFile(env.url + "/big.bytes", md5, target);
            sf.SetSpeedLimit(16);
            sf.Start((res, info) => result = res);
            TestEnv.RunUntil(() => sf.Update() > 0);
            // Cancel followed by one Update must neither call the result callback, which would
            // change 99, nor leave the .dl file or the target behind.
            sf.Cancel();
            sf.Update();
            Assert.Equal(99, result);
            Assert.False(File.Exists(target + ".dl"));
            Assert.False(File.Exists(target));
        }
    }
}
