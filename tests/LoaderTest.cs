/*
 * Each test instance gets its own temporary root with cdn, StreamingAssets and PersistentData
 * folders, and the engine's and loader's paths both point there. It resets the static settings
 * that a previous test may have changed and starts the CDN server, waiting for the port it prints.
 * Every web request then goes through that server as its proxy, and the console is captured.
 * Dispose restores the console, stops the server and deletes the root. The helpers put files on
 * the CDN, load the scene and run frames until a condition holds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Assets.Define;
using Assets.Progress;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh scene, device and CDN for each test: the player's values on temporary folders, the loader's settings
/// at their defaults, the console captured, and stubs/cdn_server.py on loopback as the HTTP proxy.
/// </summary>
public abstract class LoaderTest : IDisposable
{
    /// <summary>
    /// Its last part matches Application.version, 5.5.5 as set in the constructor, with dashes for
    /// the dots.
    /// </summary>
    public const string ReleaseCdn = "cdn.example/1/android_cn/release_android-5-5-5";
    protected readonly string root = Path.Combine(Path.GetTempPath(), "loader-test-" + Guid.NewGuid());
    protected readonly byte[] game = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.dll"));
    protected readonly string gameMd5;
    readonly StringWriter console = new StringWriter();
    readonly TextWriter oldOut = Console.Out, oldError = Console.Error;
    readonly Process server;

    protected LoaderTest()
    {
        // Publish serves the game under this hash, so the version file and the file name agree.
        gameMd5 = LoadingDllProgress.GetBytesMD5(game);
        Directory.CreateDirectory(Path.Combine(root, "cdn"));
        Directory.CreateDirectory(Path.Combine(root, "StreamingAssets"));
        Directory.CreateDirectory(Path.Combine(root, "PersistentData"));
        PlayerLoop.Clear();
        Application.version = "5.5.5";
        // Setting persistentDataPath also moves PlayerPrefs to a file in this test's folder,
        // because PlayerPrefs reloads whenever the path changes.
        PathDefine.mLocalPath = Application.persistentDataPath = Path.Combine(root, "PersistentData");
        PathDefine.mStreamingPath = Application.streamingAssetsPath = new Uri(Path.Combine(root, "StreamingAssets")).AbsoluteUri;
        // These statics outlive a test in the same process, so each test starts from the defaults.
        InitPlatform.IsCDNDebug = InitPlatform.IsWindows = InitPlatform.IsBanShu = false;
        InitMiniGame.AppId = InitMiniGame.MiniGameId = 0;
        LoadingDllProgress.mCheckExamineVersion = true;

        server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cdn_server.py") + "\" \"" + Path.Combine(root, "cdn") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        // Standard error is drained asynchronously, so the server cannot stall on a full pipe.
        server.BeginErrorReadLine();
        // ReadLine blocks until the server prints its port on the first line. Every WebRequest
        // after this, the WWW stub's included, goes through that server, so requests for
        // cdn.example hosts are answered from the cdn folder.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(server.StandardOutput.ReadLine()));

        // The WWW threads and the test thread write at once, so the writer is synchronized. Out
        // and Error share it, so Output keeps their order.
        TextWriter shared = TextWriter.Synchronized(console);
        Console.SetOut(shared);
        Console.SetError(shared);
    }

    public void Dispose()
    {
        // The console is restored first, so nothing written during the cleanup is lost to a
        // disposed test.
        Console.SetOut(oldOut);
        Console.SetError(oldError);
        server.Kill();
        PlayerLoop.Clear();
        Directory.Delete(root, true);
    }

    protected string Output
    {
        get { return console.ToString(); }
    }

    protected string ApmLog
    {
        get
        {
            string log = Path.Combine(root, "cdn", "apm.log");
            // This gives an empty string until something has written the log.
            return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
        }
    }

    /// <summary>Writes a file under the CDN root, e.g. Serve(ReleaseCdn + "/version", ...).</summary>
    protected void Serve(string path, string text)
    {
        Serve(path, System.Text.Encoding.UTF8.GetBytes(text));
    }

    protected void Serve(string path, byte[] bytes)
    {
        string file = Path.Combine(root, "cdn", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
    }

    /// <summary>Publishes the stand-in game to a CDN folder, as run.sh does.</summary>
    protected void Publish(string cdn, string versionTail = "")
    {
        Serve(cdn + "/" + gameMd5, game);
        // The second line is the game's size in KiB, rounded up: 1500 bytes give (1500+1023)/1024
        // = 2, and 1024 bytes give 1.
        Serve(cdn + "/version", gameMd5 + "\n" + (game.Length + 1023) / 1024 + versionTail);
    }

    /// <summary>Loads the scene as the player does.</summary>
    protected static void StartPlayer()
    {
        new GameObject("UICamera").AddComponent<Camera>();
        new GameObject("Driver").AddComponent<GameLoader>();
    }

    /// <summary>Runs frames until the condition holds, ten seconds at the most; tells whether it holds.</summary>
    protected static bool RunUntil(Func<bool> condition, double seconds = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The condition is checked before each frame, so it returns true without running a frame
        // if the condition already holds; each check is followed by one frame and a 5 ms pause.
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            PlayerLoop.RunFrame();
            Thread.Sleep(5);
        }
        return true;
    }

    protected bool Printed(string text)
    {
        // Output holds everything written since the constructor, so a text printed by an earlier
        // step still counts.
        return Output.Contains(text);
    }
}
