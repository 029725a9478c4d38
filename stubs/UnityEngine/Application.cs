// Stand-in for the Unity engine's player services: the application's values, the device, time, the log and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        Android = 11,
    }

    /// <summary>The player's values; the host (the player's stand-in or a test) may set them.</summary>
    public static class Application
    {
        static string persistentData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");

        public static bool isEditor { get; set; }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static string version { get; set; } = string.Empty;

        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(persistentData).FullName; }
            set { persistentData = value; }
        }

        /// <summary>A URL, as on Android, where the files shipped with the app are read with WWW.</summary>
        public static string streamingAssetsPath { get; set; } =
            new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets")).AbsoluteUri;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Real seconds since the start.</summary>
        public static float unscaledTime
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        /// <summary>Real seconds between the last two frames.</summary>
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>Values kept across runs, in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFile;

        static string file
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, string> Values()
        {
            if (loadedFile != file)
            {
                loadedFile = file;
                values = File.Exists(file)
                    ? File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1])
                    : new Dictionary<string, string>();
            }
            return values;
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static void SetInt(string key, int value)
        {
            Values()[key] = value.ToString();
        }

        public static void Save()
        {
            File.WriteAllLines(file, Values().Select(p => p.Key + "=" + p.Value));
        }
    }
}
