/*
 * Checks GameVersionMgr and GameVersionEntryUtils directly on version-list text, with no server.
 * Server is a single list: a #version line, a #config line, two #pkg lines with hash, size and a
 * trailing 0, and resource lines of path, hash, size and 1, where only snd.bytes has a fifth
 * field. Most tests load a local list and this server list into the shared singleton and read back
 * what differs. The assembly-wide attribute turns off parallel runs because the singleton and the
 * game's static settings are shared by all these tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zero.TelnoLio.Base;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class VersionListTests
{
    const string Server = "#version,7,0,0\n#config,gameVersionNum:3\n#pkg/p1.zip,aa,500,0\n#pkg/p2.zip,bb,700,0\na.bytes,m1,100,1\nb.bytes,m2,200,1\nc.bytes,m3,300,1\nsnd.bytes,m4,400,1,2\n";

    [Fact]
    public void CollectsTheFilesThatDifferWithTheirByteTotal()
    {
        GameVersionMgr.Instance.InitLocalVersion("#version,6,0,0\n#pkg/p1.zip,aa,500,0\na.bytes,m1,100,1\nb.bytes,old,200,1\n");
        GameVersionMgr.Instance.InitLoadVersion(Server);

        // a.bytes matches, b.bytes has a different hash, and c.bytes and snd.bytes are absent
        // locally, so the total is 200 + 300 + 400 = 900.
        GameVersionMgr.Instance.CollectNeedToUpdateGameReses(out List<GameResVerEntry> files, out int bytes, 0, true);

        Assert.Equal(new[] { "b.bytes", "c.bytes", "snd.bytes" }, files.Select(f => f.filePath));
        Assert.Equal(900, bytes);
    }

    [Fact]
    public void LaterDownloadTypesWaitForTheNewestPackAndPackagesCountWhatIsStillNeeded()
    {
        GameVersionMgr.Instance.InitLocalVersion("#pkg/p1.zip,aa,500,0\n");
        GameVersionMgr.Instance.InitLoadVersion(Server);

        // With false as the last argument, snd.bytes, the one line with a fifth field, is left
        // out, although with true in the previous test it was collected.
        GameVersionMgr.Instance.CollectNeedToUpdateGameReses(out List<GameResVerEntry> files, out int bytes, 0, false);
        Assert.Equal(new[] { "a.bytes", "b.bytes", "c.bytes" }, files.Select(f => f.filePath));
        GameVersionMgr.Instance.CollectUpdatePkgs(out List<GameUpdatePkgVerEntry> pkgs, out int needed, out int total);
        Assert.Equal(new[] { "pkg/p2.zip" }, pkgs.Select(p => p.filePath));
        // needed counts only p2 (700), while total also adds p1, which is already held: 500 + 700
        // = 1200.
        Assert.Equal(new[] { 700, 1200 }, new[] { needed, total });
    }

    [Fact]
    public void EachMarkKeepsTheLocalListOnDiskSoThatItReadsBack()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory("game-test").FullName, "GameVersion.txt");
        GameVersionMgr mgr = GameVersionMgr.Instance;
        mgr.InitLocalGameVersionFilePath(path);
        mgr.InitLocalVersion("#version,6,0,0\n");
        mgr.InitLoadVersion(Server);

        // The line is in the file right after this one mark, before any other call writes.
        mgr.MarkUpdated("b.bytes");
        Assert.Contains("b.bytes,m2,200,1", File.ReadAllText(path));
        mgr.MarkPkgUpdated("pkg/p1.zip");
        mgr.UpdateResVersByStr("x.bytes,m9,9,1\n");
        mgr.MarkConfig("dlcVersion", "2");
        mgr.UpdateMajorVersion();

        // Reloading the local list from the file shows that every mark survived the round trip.
        mgr.InitLocalVersion(File.ReadAllText(path));
        Assert.False(mgr.IsNeedToUpdate("b.bytes"));
        Assert.True(mgr.IsNeedToUpdate("a.bytes"));
        mgr.CollectUpdatePkgs(out List<GameUpdatePkgVerEntry> pkgs, out int needed, out int total);
        Assert.Equal(new[] { "pkg/p2.zip" }, pkgs.Select(p => p.filePath));
        Assert.Equal("2", mgr.GetLocalConfigValue("dlcVersion"));
        // UpdateMajorVersion took the server's version 7 in place of the local 6.
        Assert.StartsWith("#version,7,0,0\n", File.ReadAllText(path));
        Assert.Contains("x.bytes,m9,9,1", File.ReadAllText(path));
    }

    [Fact]
    public void ReadsTheListFormatAndDropsBadLines()
    {
        // Lines end in either \r\n or \n, and the second package line comes from ToVersionStr, so
        // writing and reading a package line must round-trip.
        GameVersionEntryUtils.LoadVersionsInfoFromStr(
            "#version,3,0,0\r\n#config,a:1,b:2,c\r\n#pkg/p.zip,pp,10,0\r\n#pkg/short.zip,pp\n" +
            new GameUpdatePkgVerEntry("pkg/own.zip", "oo", 20).ToVersionStr() + "\n" +
            "ok.bytes,h1,5,2,3\r\nbadsize.bytes,h2,x,1\nbadtype.bytes,h3,7,1,x\nshort.bytes,h4,1\n",
            out GameMajorVersion major, out Dictionary<string, GameResVerEntry> res,
            out Dictionary<string, GameUpdatePkgVerEntry> pkgs, out GameVersionConfigData config);

        Assert.Equal("3", major.version);
        Assert.Equal("1", config.GetValue("a"));
        // A config item without a colon gives no value.
        Assert.Null(config.GetValue("c"));
        // pkg/short.zip has only two fields and is dropped.
        Assert.Equal(new[] { "pkg/p.zip", "pkg/own.zip" }, pkgs.Keys);
        Assert.Equal(20, pkgs["pkg/own.zip"].byteSize);
        // badsize.bytes, whose size is not a number, and short.bytes, with three fields, are
        // dropped, while badtype.bytes keeps its place.
        Assert.Equal(new[] { "ok.bytes", "badtype.bytes" }, res.Keys);
        Assert.Equal(GameResVerEntry.RT_DOWNLOAD_PRELOAD, res["ok.bytes"].resType);
        // The unreadable type falls back to RT_NECESSARY, while ok.bytes takes its type from its
        // fifth field, 3.
        Assert.Equal(GameResVerEntry.RT_NECESSARY, res["badtype.bytes"].resType);
        Assert.True(res["ok.bytes"].IsTheSameVersion("h1"));
    }
}
