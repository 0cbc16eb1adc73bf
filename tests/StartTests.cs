/*
 * Starts the whole game the way the host does, by adding MMO.UMain to a new GameObject and running
 * frames, then checks the order of its log lines, the files it leaves and the requests it makes.
 * StartGame waits for a marker that appears after the log length recorded at its call, so a second
 * start in the same TestEnv cannot be satisfied by text from the first run. QuitGame then ends
 * that run. Several tests start twice in one environment to see what a second start does with what
 * the first left behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Zero.Plugins.Common;
using Zero.Plugins.Utils;
using Zero.TelnoLio.Manager;

public class StartTests
{
    // As the example host does: one GameObject with UMain, then frames.
    static void StartGame(TestEnv env, string until)
    {
        int from = env.Log.Length;
        new GameObject("UMain").AddComponent<MMO.UMain>();
        TestEnv.RunUntil(() => env.Log.IndexOf(until, from, StringComparison.Ordinal) >= 0);
    }

    static void QuitGame()
    {
        Application.Quit();
        // The frame after Quit must return false, which ends the run before the next start.
        Assert.False(Application.RunFrame());
    }

    static void AssertInOrder(string log, params string[] parts)
    {
        int at = 0;
        foreach (string part in parts)
        {
            int found = log.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(found >= 0, "missing in order: " + part);
            // The search resumes after the end of the previous match, so the parts must occur in
            // the given order and must not overlap.
            at = found + part.Length;
        }
    }

    [Fact]
    public void FirstStartUpdatesEverythingAndStartsTheLuaGameAndTheSecondDownloadsNothing()
    {
        using (TestEnv env = new TestEnv())
        {
            StartGame(env, "[Lua] StartGame");
            QuitGame();

            AssertInOrder(env.Log,
                "local version list read: #version 100",
                "load version list read: #version 105",
                "Zero/UI/Font/GameFont.bytes updated",
                "package pkg/base.zip updated",
                "Zero/Lua/main.lua updated",
                "Progress: Update complete 100%",
                "游戏版本号 9.0.0.105",
                "Begin Load DepFile", "Begin Load Shader", "Begin Load Atlas", "Begin Load PB", "Begin Load Lua",
                "[Lua] Awake", "[Lua] Start", "Progress: GameInit 100%", "[Lua] StartGame");
            // The font and the loading view download side by side.
            AssertInOrder(env.Log, "load version list read", "Zero/UI/View/FirstLoadView.bytes updated", "package pkg/base.zip updated");
            int[] progress = Regex.Matches(env.Log, @"Updating resources (\d+)%").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            // Sorting must not change the percentages, so they never go down, and the last one
            // must be 100.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(100, progress.Last());
            // The # lines are skipped; in every other line the second field must equal the MD5 of
            // the file now in the resource folder.
            foreach (string line in File.ReadAllLines(Path.Combine(env.cdn, "GameVersion.txt")).Where(l => !l.StartsWith("#")))
            {
                string[] fields = line.Split(',');
                Assert.Equal(fields[1], Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(Path.Combine(FileUtils.resRoot, fields[0])))));
            }
            Assert.False(File.Exists(Path.Combine(FileUtils.resRoot, "pkg/base.txt")));
            // Split('\n') yields one element more than there are newlines, so the local list must
            // hold as many lines as the server list has newlines.
            Assert.Equal(File.ReadAllText(Path.Combine(env.cdn, "GameVersion.txt")).Split('\n').Length, File.ReadAllLines(env.LocalList).Length + 1);

            int before = env.requests.Count;
            StartGame(env, "[Lua] StartGame");
            QuitGame();
            // The second start must fetch nothing but the version list.
            Assert.Equal(new[] { "GameVersion.txt" }, env.requests.Skip(before));
        }
    }

    /// <summary>Answers the prompt with Retry once the file is back on the server.</summary>
    class PutBackThenRetry : TextReader
    {
        public Action putBack;
        /// <summary>
        /// The file is restored before the answer is given, so the retry that follows finds it on
        /// the server.
        /// </summary>
        public override string ReadLine() { putBack(); return "Retry"; }
    }

    [Fact]
    public void AFileMissingOnTheServerAsksRetryOrExit()
    {
        using (TestEnv env = new TestEnv())
        {
            string lua = Path.Combine(env.cdn, "Zero/Lua/main.lua");
            byte[] content = File.ReadAllBytes(lua);
            File.Delete(lua);
            // ReadLine on an empty StringReader returns null at once.
            Console.SetIn(new StringReader(""));
            new GameObject("UMain").AddComponent<MMO.UMain>();
            TestEnv.RunUntil(() => env.Log.Contains("Prompt: Update failed, please check the network and retry(8) [Retry/Exit]"));
            // End of input answered Exit, and the game ended in that frame.
            Assert.True(NativeProxy.Instance == null);
            Assert.DoesNotContain("[Lua] Awake", env.Log);

            // The second start gets Retry and must run through to the Lua game.
            Console.SetIn(new PutBackThenRetry { putBack = () => File.WriteAllBytes(lua, content) });
            StartGame(env, "[Lua] StartGame");
            QuitGame();
        }
    }

    [Fact]
    public void WithoutCheckUpdateTheGameStartsFromWhatItHasWithoutUpdating()
    {
        using (TestEnv env = new TestEnv())
        {
            StartGame(env, "[Lua] StartGame");
            QuitGame();
            // With the server stopped, any request would fail, so reaching StartGame shows that no
            // request was needed.
            env.StopServer();
            // TestEnv sets this back to true, so turning it off here does not carry into later
            // tests.
            DriverConfig.isCheckUpdate = false;
            int from = env.Log.Length;

            StartGame(env, "[Lua] StartGame");
            QuitGame();
            // Only the log written since from is checked, so lines from the first start can
            // neither satisfy nor break these asserts.
            Assert.Contains("游戏版本号 9.0.0.0", env.Log.Substring(from));
            Assert.DoesNotContain("updated", env.Log.Substring(from));
        }
    }
}
