/*
 * Checks single rules of the loader outside the scene. These are how a game version is chosen,
 * through the private GetGameVersion; the comparison with the app version; the host taken from
 * mCDNPath; and WWWLoader's timeout against a loopback port that never answers.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Assets.Define;
using Assets.Progress;
using loader;
using UnityEngine;
using Xunit;

/// <summary>The rules that the update rests on.</summary>
public class RulesTests
{
    /// <summary>
    /// The same date with a higher count keeps the old version. An empty old version, an older
    /// date, a date of seven digits, dates containing letters, or two 32-character strings all give
    /// the new one.
    /// </summary>
    [Theory]
    [InlineData("", "v_20180102_5", "v_20180102_5")]
    [InlineData("v_20180101_9", "v_20180102_5", "v_20180102_5")]
    [InlineData("v_20180102_5", "v_20180102_5", "v_20180102_5")]
    [InlineData("v_20180102_9", "v_20180102_5", "v_20180102_9")]
    [InlineData("v_2018010_9", "v_20180102_5", "v_20180102_5")]
    [InlineData("v_2018010x_9", "v_2018010y_5", "v_2018010y_5")]
    [InlineData("5ca1ab1e5ca1ab1e5ca1ab1e5ca1ab1e", "0ddba11a0ddba11a0ddba11a0ddba11a", "0ddba11a0ddba11a0ddba11a0ddba11a")]
    public void GetGameVersionKeepsTheOldVersionOnlyWhenItIsNewer(string oldVersion, string newVersion, string chosen)
    {
        // GetGameVersion is a private instance method, so it is called through reflection on a
        // fresh LoadingDllProgress.
        MethodInfo getGameVersion = typeof(LoadingDllProgress).GetMethod("GetGameVersion", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Equal(chosen, getGameVersion.Invoke(new LoadingDllProgress(), new object[] { oldVersion, newVersion }));
    }

    [Fact]
    public void IsGreaterThanVersionComparesWithTheAppVersion()
    {
        // The version is set before InitVersion. The asserts treat 5.5.5 as the app version:
        // triples below it give true, and equal or higher ones give false.
        Application.version = "5.5.5";
        LoadingDllProgress.InitVersion();
        Assert.True(LoadingDllProgress.IsGreaterThanVersion(5, 5, 4));
        Assert.True(LoadingDllProgress.IsGreaterThanVersion(4, 9, 9));
        Assert.False(LoadingDllProgress.IsGreaterThanVersion(5, 5, 5));
        Assert.False(LoadingDllProgress.IsGreaterThanVersion(5, 6, 0));
        Assert.False(LoadingDllProgress.IsGreaterThanVersion(6, 0, 0));
    }

    [Theory]
    [InlineData("http://cdn.example/1/android_cn", "cdn.example")]
    [InlineData("http://cdn.example", "")]
    [InlineData("http://", "")]
    [InlineData("cdn.example/1", "")]
    [InlineData(null, "")]
    public void GetCDNNameTakesTheHostOfTheCdnPath(string cdnPath, string name)
    {
        // mCDNPath is a static that is set directly. Only a scheme followed by a host and a path
        // yields the host; a bare host, an empty host, no scheme or null all give an empty name.
        PathDefine.mCDNPath = cdnPath;
        Assert.Equal(name, PathDefine.GetCDNName());
    }

    [Fact]
    public void WWWLoaderTimesOutAfterFiveSecondsWithoutProgress()
    {
        // Port 0 takes any free port. Nothing is ever accepted or written, so the request gets no
        // reply.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // This replaces the process-wide proxy; LoaderTest's constructor sets it again for the
        // tests that follow.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port);
        Stopwatch clock = Stopwatch.StartNew();
        WWWLoader loader = new WWWLoader(true);
        loader.Load("http://cdn.example/1/android_cn/release_android-5-5-5/version");
        // The loader is polled every 50 ms for up to ten seconds, so the test ends even if no
        // timeout is ever reported.
        while (!loader.IsDone() && clock.Elapsed.TotalSeconds < 10)
        {
            loader.GetProgress();
            System.Threading.Thread.Sleep(50);
        }
        silent.Stop();

        Assert.True(loader.IsTimeOut());
        Assert.False(loader.IsSuccess());
        // The timeout is expected after about five seconds without progress; the upper bound of 7
        // leaves room for the 50 ms polling.
        Assert.InRange(clock.Elapsed.TotalSeconds, 5, 7);
    }
}
