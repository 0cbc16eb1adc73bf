using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using Zero.Plugins.Utils;
using Zero.TelnoLio.Base;
using Zero.TelnoLio.Game;
using Zero.TelnoLio.Manager;

public class DLCTests
{
    static readonly byte[] One = Encoding.UTF8.GetBytes(new string('1', 3000));
    static readonly byte[] Two = Encoding.UTF8.GetBytes(new string('2', 3000));

    /// <summary>
    /// Puts pack N's list on the server: the game's list at that pack, with two files of its own.
    /// The local list is the game's, as after a start.
    /// </summary>
    static void PutPack(TestEnv env, int dlc, byte[] two = null)
    {
        string files = env.Put(string.Format("dlc{0}/one.bytes", dlc), One) + env.Put(string.Format("dlc{0}/two.bytes", dlc), two ?? Two);
        string game = File.ReadAllText(Path.Combine(env.cdn, "GameVersion.txt")).Replace("gameVersionNum:1", "gameVersionNum:3");
        env.Put("GameVersion.txt", Encoding.UTF8.GetBytes(game));
        env.Put(string.Format(GameCommPaths.GameVersionPkgFilePath, dlc), Encoding.UTF8.GetBytes(game + files));
        GameVersionMgr.Instance.InitLocalVersion(game);
    }

    class Callbacks
    {
        public int size = -1, result = -1;
        public List<string> progress = new List<string>();

        public System.Action<int> onSize { get { return s => size = s; } }
        public System.Action<int> onDownloaded { get { return r => result = r; } }
        public System.Action<string, float> onProgress { get { return (text, p) => progress.Add(text); } }
    }

    static Callbacks DownloadDLC(int dlc, bool vip)
    {
        Callbacks c = new Callbacks();
        if (vip) DLCUpdaterVIP.DownloadDLC(dlc, c.onSize, c.onDownloaded, c.onProgress);
        else DLCUpdater.DownloadDLC(dlc, c.onSize, c.onDownloaded, c.onProgress);
        return c;
    }

    static void AssertPackOnDisk(TestEnv env, int dlc)
    {
        Assert.Equal(One, File.ReadAllBytes(Path.Combine(FileUtils.resRoot, string.Format("dlc{0}/one.bytes", dlc))));
        Assert.Equal(Two, File.ReadAllBytes(Path.Combine(FileUtils.resRoot, string.Format("dlc{0}/two.bytes", dlc))));
        Assert.Contains("dlcVersion:" + dlc, File.ReadAllText(env.LocalList));
    }

    static void StartGame(TestEnv env)
    {
        int from = env.Log.Length;
        new GameObject("UMain").AddComponent<MMO.UMain>();
        TestEnv.RunUntil(() => env.Log.IndexOf("[Lua] StartGame", from, System.StringComparison.Ordinal) >= 0);
        Application.Quit();
        Application.RunFrame();
    }

    [Fact]
    public void DLCUpdaterDownloadsAPack()
    {
        using (TestEnv env = new TestEnv())
        {
            PutPack(env, 1);
            // As the Lua game calls it, through LuaModule.
            LuaFileManager.Instance.luaCode = @"
                import('Game', 'Zero.TelnoLio.Base')
                import('Game', 'Zero.Plugins.Utils')
                function StartGame()
                    DLCUpdater.DownloadDLC(1, function(size) ZLogger.Info('size ' .. size) end,
                        function(result) ZLogger.Info('result ' .. result .. ' at ' .. text) end,
                        function(t, p) text = t end)
                end";
            LuaModule lua = new LuaModule();
            lua.Init();
            lua.StartGame();
            TestEnv.RunUntil(() => env.Log.Contains("result"));
            lua.Destroy();

            Assert.Contains("size 6000", env.Log);
            Assert.Contains("result 0 at 5.86/5.86K", env.Log);
            AssertPackOnDisk(env, 1);
            Assert.Equal(1, DLCUpdater.GetCurrentDLC());
            Assert.False(DLCUpdater.loading);
        }
    }

    [Fact]
    public void DLCUpdaterHoldsBetweenFilesRebindsTheSamePackAndShutsDown()
    {
        using (TestEnv env = new TestEnv())
        {
            PutPack(env, 1);
            Callbacks first = DownloadDLC(1, false);
            DLCUpdater.HoldDownload();
            TestEnv.RunUntil(() => first.size > 0);
            for (int i = 0; i < 20; i++) Application.RunFrame();
            Assert.False(Directory.Exists(Path.Combine(FileUtils.resRoot, "dlc1")));

            Callbacks second = DownloadDLC(1, false);
            Assert.Equal(6000, second.size);
            TestEnv.RunUntil(() => second.result >= 0);
            Assert.Equal(DLCUpdater.DLC_DownloadOK, second.result);
            Assert.Equal(-1, first.result);

            PutPack(env, 2);
            Callbacks shut = DownloadDLC(2, false);
            DLCUpdater.ShutDownloadDLC();
            for (int i = 0; i < 20; i++) Application.RunFrame();
            Assert.False(DLCUpdater.loading);
            Assert.Equal(-1, shut.size);
            Assert.Equal(-1, shut.result);
        }
    }

    [Fact]
    public void DLCUpdaterReportsAMissingListAndAMissingFile()
    {
        using (TestEnv env = new TestEnv())
        {
            Callbacks noList = DownloadDLC(7, false);
            TestEnv.RunUntil(() => noList.result >= 0);
            Assert.Equal(DLCUpdater.DLC_NoVersion, noList.result);

            PutPack(env, 1);
            File.Delete(Path.Combine(env.cdn, "dlc1/two.bytes"));
            Callbacks noFile = DownloadDLC(1, false);
            TestEnv.RunUntil(() => noFile.result >= 0);
            Assert.Equal(DLCUpdater.DLC_DownloadFailed, noFile.result);
            Assert.False(DLCUpdater.loading);
            Assert.Null(GameVersionMgr.Instance.GetLocalConfigValue("dlcVersion"));
        }
    }

    [Fact]
    public void DLCUpdaterVIPDownloadsAPackThatTheNextStartLoads()
    {
        using (TestEnv env = new TestEnv())
        {
            PutPack(env, 1);
            StartGame(env);

            Callbacks c = DownloadDLC(1, true);
            TestEnv.RunUntil(() => c.result >= 0);

            Assert.Equal(DLCUpdaterVIP.DLC_DownloadOK, c.result);
            Assert.Equal(6000, c.size);
            Assert.Equal("5.86/5.86K", c.progress.Last());
            AssertPackOnDisk(env, 1);
            Assert.False(DLCUpdaterVIP.loading);

            StartGame(env);
            Assert.Contains("GameVersion_1.txt", env.requests);
            Assert.Equal(1, DLCUpdaterVIP.GetCurrentDLC());
        }
    }

    [Fact]
    public void DLCUpdaterVIPStopsContinuesRebindsReplacesAndKills()
    {
        using (TestEnv env = new TestEnv())
        {
            byte[] big = new byte[32 * 1024];
            PutPack(env, 1, big);
            DLCUpdaterVIP.speedLimit = 16;
            Callbacks first = DownloadDLC(1, true);
            TestEnv.RunUntil(() => File.Exists(Path.Combine(FileUtils.resRoot, "dlc1/two.bytes.dl")));
            DLCUpdaterVIP.Stop();
            int reported = first.progress.Count;
            for (int i = 0; i < 50; i++) { Application.RunFrame(); System.Threading.Thread.Sleep(10); }
            Assert.Equal(reported, first.progress.Count);

            Callbacks second = DownloadDLC(1, true);
            DLCUpdaterVIP.speedLimit = 0;
            DLCUpdaterVIP.Continue();
            TestEnv.RunUntil(() => second.result >= 0);
            Assert.Equal(DLCUpdaterVIP.DLC_DownloadOK, second.result);
            Assert.Equal(-1, first.result);
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(FileUtils.resRoot, "dlc1/two.bytes")));

            PutPack(env, 2);
            PutPack(env, 3);
            Callbacks replaced = DownloadDLC(2, true);
            Callbacks third = DownloadDLC(3, true);
            TestEnv.RunUntil(() => third.result >= 0);
            Assert.Equal(DLCUpdaterVIP.DLC_DownloadOK, third.result);
            Assert.Equal(-1, replaced.result);

            PutPack(env, 4);
            Callbacks killed = DownloadDLC(4, true);
            DLCUpdaterVIP.KillDLC();
            for (int i = 0; i < 20; i++) Application.RunFrame();
            Assert.False(DLCUpdaterVIP.loading);
            Assert.Equal(-1, killed.result);
        }
    }

    [Fact]
    public void DLCUpdaterVIPWaitsFramesBetweenFilesAndReportsFailures()
    {
        using (TestEnv env = new TestEnv())
        {
            PutPack(env, 1);
            DLCUpdaterVIP.waitFrame = 100;
            Callbacks c = DownloadDLC(1, true);
            int frames = 0, firstStarted = -1, secondAsked = -1;
            TestEnv.RunUntil(() =>
            {
                frames++;
                if (firstStarted < 0 && c.progress.Count > 0) firstStarted = frames;
                if (secondAsked < 0 && env.requests.Contains("dlc1/two.bytes")) secondAsked = frames;
                return c.result >= 0;
            });
            DLCUpdaterVIP.waitFrame = 0;
            Assert.Equal(DLCUpdaterVIP.DLC_DownloadOK, c.result);
            // The first file starts in the frame of the first report; the second 100 frames later.
            Assert.True(secondAsked - firstStarted >= 100, string.Format("{0} {1}", firstStarted, secondAsked));

            Callbacks noList = DownloadDLC(7, true);
            TestEnv.RunUntil(() => noList.result >= 0);
            Assert.Equal(8, noList.result);

            PutPack(env, 2);
            File.Delete(Path.Combine(env.cdn, "dlc2/two.bytes"));
            Callbacks noFile = DownloadDLC(2, true);
            TestEnv.RunUntil(() => noFile.result >= 0);
            Assert.Equal(8, noFile.result);
            Assert.Null(GameVersionMgr.Instance.GetLocalConfigValue("dlcVersion"));
        }
    }

    [Fact]
    public void PackNumbersComeFromTheListsConfig()
    {
        GameVersionMgr.Instance.InitLocalGameVersionFilePath(null);
        GameVersionMgr.Instance.InitLocalVersion("#config,dlcVersion:x\n");
        GameVersionMgr.Instance.InitLoadVersion("#config,gameVersionNum:5\n");
        Assert.Equal(0, DLCUpdaterVIP.GetCurrentDLC());
        Assert.Equal(4, DLCUpdaterVIP.GetMaxDLC());
        Assert.Equal(4, DLCUpdater.GetMaxDLC());
        DLCUpdaterVIP.downDLC = 7;
        Assert.Equal(4, DLCUpdaterVIP.downDLC);
        DLCUpdaterVIP.downDLC = 2;
        Assert.Equal(2, DLCUpdaterVIP.downDLC);
        DLCUpdaterVIP.downDLC = 0;

        GameVersionMgr.Instance.InitLoadVersion("");
        Assert.Equal(0, DLCUpdaterVIP.GetMaxDLC());
    }
}
