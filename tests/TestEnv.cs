/*
 * Builds one throwaway world per test. It copies the stubs/cdn tree into a temp folder and serves
 * it over HTTP from a background thread. It captures console output as the game's log and points
 * the game's static settings and the version-manager singleton at all of this. Because that state
 * is static, each test creates its own TestEnv and disposes it before the next, and Dispose
 * restores the console and removes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using Xunit;
using Zero.Plugins.Common;
using Zero.Plugins.Utils;
using Zero.TelnoLio.Base;

/// <summary>
/// Test helper: a copy of stubs/cdn served on 127.0.0.1, a fresh resource folder, the game's
/// settings pointed at them, and the console captured as the game's log.
/// </summary>
public sealed class TestEnv : IDisposable
{
    /// <summary>
    /// Each environment gets its own temp folder, and cdn, res and persistent all live under it.
    /// </summary>
    public readonly string root = Directory.CreateTempSubdirectory("game-test").FullName;
    public readonly string cdn;
    public readonly string url;
    public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
    public readonly ConcurrentQueue<int> clientPorts = new ConcurrentQueue<int>();
    readonly StringWriter _log = new StringWriter();
    readonly TextWriter _stdout = Console.Out;
    readonly HttpListener _listener = new HttpListener();

    public TestEnv()
    {
        cdn = Path.Combine(root, "cdn");
        // Walks up from the build output until a folder holding stubs/cdn turns up, so the tests
        // work from any output depth.
        string source = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(source, "stubs", "cdn"))) source = Path.GetDirectoryName(source);
        foreach (string file in Directory.GetFiles(Path.Combine(source, "stubs", "cdn"), "*", SearchOption.AllDirectories))
        {
            // Put's version-list line is ignored here; the copied tree carries its own
            // GameVersion.txt.
            Put(Path.GetRelativePath(Path.Combine(source, "stubs", "cdn"), file), File.ReadAllBytes(file));
        }
        // Binding port 0 lets the system pick a free port, and the probe is stopped so that
        // HttpListener can take that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(url + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();

        // The synchronized wrapper serializes writes, so console output from several threads does
        // not interleave within a write.
        Console.SetOut(TextWriter.Synchronized(_log));
        Application.persistentDataPath = Path.Combine(root, "persistent");
        FileUtils.resRoot = Path.Combine(root, "res");
        DriverConfig.urlList.updateUrl = url;
        DriverConfig.urlList.updatePacakgeUrl = url;
        DriverConfig.isCheckUpdate = true;
        ResManagerConfig.SetUrlPrefix(url + "/");
        GameVersionMgr.Instance.InitLocalGameVersionFilePath(LocalList);
        GameVersionMgr.Instance.InitLocalVersion(null);
        GameVersionMgr.Instance.InitLoadVersion(null);
    }

    public string Log { get { return _log.ToString(); } }
    public string LocalList { get { return Path.Combine(FileUtils.resRoot, "GameVersion.txt"); } }

    /// <summary>Puts a file on the server and gives its version-list line.</summary>
    public string Put(string path, byte[] content, int resType = 1)
    {
        string file = Path.Combine(cdn, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, content);
        // Fields are path, lowercase MD5 hex, byte count, 1 and the resource type; for A this
        // gives a size field of 6.
        return string.Format("{0},{1},{2},1,{3}\n", path, Convert.ToHexStringLower(MD5.HashData(content)), content.Length, resType);
    }

    /// <summary>
    /// done is checked before each frame, and the timeout makes a stuck update fail rather than
    /// hang; the 1 ms sleep gives the server thread and downloads time to run.
    /// </summary>
    public static void RunUntil(Func<bool> done, int seconds = 30)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
            Application.RunFrame();
            Thread.Sleep(1);
        }
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            // GetContext throws once the listener is closed, which ends this thread.
            try { context = _listener.GetContext(); } catch (Exception) { return; }
            // The path is recorded as requested, even when no such file exists.
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
            requests.Enqueue(path);
            string file = Path.Combine(cdn, path);
            try
            {
                // One port is recorded per request, so a single distinct port means the requests
                // shared one connection.
                clientPorts.Enqueue(context.Request.RemoteEndPoint.Port);
                // A missing file gets a short page, as a static file server sends.
                byte[] body = System.Text.Encoding.ASCII.GetBytes("File not found");
                if (File.Exists(file)) body = File.ReadAllBytes(file);
                else context.Response.StatusCode = 404;
                // The length is set before the body is written so the response carries a
                // Content-Length, and Close then ends it.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away, or the server was stopped.
            }
        }
    }

    public void StopServer()
    {
        _listener.Close();
    }

    public void Dispose()
    {
        StopServer();
        Console.SetOut(_stdout);
        // Deletion errors are ignored so that cleanup cannot fail a test.
        try { Directory.Delete(root, true); } catch (Exception) { }
    }
}
