/*
 * Tests of the player's start-up that use LoaderTest helpers. Each test sets static state, serves
 * or publishes files, then calls StartPlayer. It then polls with RunUntil until an expected line
 * shows up in Output or ApmLog. After that it checks scene objects, the printed log and the files
 * written under PathDefine.mLocalPath.
 */
using System.IO;
using System.Threading;
using Assets.Define;
using Assets.Progress;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's start, through the whole progress chain, with the stand-in CDN.</summary>
public class StartTests : LoaderTest
{
    [Fact]
    public void StartDownloadsTheGameAndHandsItOver()
    {
        InitMiniGame.AppId = 2;
        InitMiniGame.MiniGameId = 983;
        InitMiniGame.MiniGameName = "demo";
        // Publish comes before StartPlayer so the version and game files are there when the chain
        // first asks for them.
        Publish(ReleaseCdn);
        StartPlayer();

        // RunUntil gives false if the condition never holds, and Output is passed as the message
        // so a failure shows how far the chain got.
        Assert.True(RunUntil(() => Printed("Driver.SetMiniGame(983, demo)")), Output);
        Assert.NotNull(GameObject.Find("Driver/LoadingCanvas"));
        Assert.Contains("[txt_publication_left] 出版服务单位:示例软件工作室", Output);
        Assert.Contains("[txt_tips] 更新游戏:1%", Output);
        Assert.Contains("UnpackError_01", Output);
        // This local-read message must be absent, which shows the game came from the download and
        // not from the cache.
        Assert.DoesNotContain("读取本地数据", Output);
        Assert.Contains("Driver.SetCDNPath(http://" + ReleaseCdn + "/StreamingAssets)", Output);
        Assert.Contains("Driver.SetStyle(1)", Output);
        Assert.Contains("Driver.SetAppId(2)", Output);
        // The cache keeps the current md5 in GameVersion and the game bytes in a file named by
        // that md5.
        Assert.Equal(gameMd5, File.ReadAllText(Path.Combine(PathDefine.mLocalPath, "GameVersion")));
        Assert.Equal(game, File.ReadAllBytes(Path.Combine(PathDefine.mLocalPath, gameMd5)));
        // APM posts arrive asynchronously, so the codes are polled for rather than checked once.
        Assert.True(RunUntil(() => ApmLog.Contains("&code=2000&") && ApmLog.Contains("&code=2001&") && ApmLog.Contains("&code=2002&")), ApmLog);
        Assert.Contains("&os_version=" + SystemInfo.operatingSystem + "&", ApmLog);
    }

    [Fact]
    public void UnpackCopiesTheBundledGameWhichIsThenReadFromTheCache()
    {
        string streaming = Path.Combine(root, "StreamingAssets");
        // The bundled game and a dllversion that matches the served md5 make the unpack step copy
        // the game into the cache.
        File.WriteAllBytes(Path.Combine(streaming, gameMd5), game);
        File.WriteAllText(Path.Combine(streaming, "dllversion"), gameMd5);
        // A version file holds the md5 on its first line, then a second line.
        Serve(ReleaseCdn + "/version", gameMd5 + "\n1");
        StartPlayer();

        Assert.True(RunUntil(() => Printed("Driver.SetAppId(0)")), Output);
        Assert.Contains("LoadDllSuccess:" + gameMd5, Output);
        Assert.Contains("读取本地数据", Output);
        Assert.Equal(game, File.ReadAllBytes(Path.Combine(PathDefine.mLocalPath, gameMd5)));
    }

    [Fact]
    public void AnOlderExamineVersionSwitchesToTheExamineCdnOnce()
    {
        const string examineCdn = "cdn-test.example/beta/android_cn/release_android-5-5-5_Examine";
        // Both CDNs serve a version whose second line is 5.5.4, which the test expects to cause
        // one move to the examine CDN.
        Publish(ReleaseCdn, "\n5.5.4");
        Publish(examineCdn, "\n5.5.4");
        StartPlayer();

        Assert.True(RunUntil(() => Printed("Driver.SetAppId(0)")), Output);
        Assert.Contains("Driver.SetCDNPath(http://" + examineCdn + "/StreamingAssets)", Output);
        // The number of split pieces minus one is the number of times the message appears, so the
        // switch happens exactly once.
        Assert.Equal(1, Output.Split(new[] { "On Examine CDN" }, System.StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void TheCdnScreenSetsThePathOfEachButtonAndStaysShutInAWindowsReleaseBanShuBuild()
    {
        InitPlatform.IsCDNDebug = true;
        var expected = new[]
        {
            new[] { "DebugCDN", "http://cdn-test.example/beta/android_cn/android-5-5-5" },
            new[] { "ReleaseInnerCDN", "http://cdn-test.example/beta/android_cn/release_android-5-5-5" },
            new[] { "ReleaseOutCDN", "http://cdn.example/1/android_cn/release_android-5-5-5" },
            new[] { "Cancle", "http://cdn-test.example/beta/android_cn/release_android-5-5-5" },
            new[] { "ExamineCDN", "http://cdn-test.example/beta/android_cn/release_android-5-5-5_Examine" },
        };
        foreach (string[] button in expected)
        {
            // Clearing the loop and the CDN path gives each button a fresh start.
            PlayerLoop.Clear();
            PathDefine.mCDNPath = null;
            StartPlayer();
            Assert.True(RunUntil(() => GameObject.Find(button[0]) != null), Output);
            // Before any click the path is the inner release CDN, and the Cancle button keeps that
            // path.
            Assert.Equal("http://cdn-test.example/beta/android_cn/release_android-5-5-5", PathDefine.mCDNPath);

            GameObject.Find(button[0]).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(button[1], PathDefine.mCDNPath);
            Assert.Null(GameObject.Find("SelectCDN(Clone)"));
            Assert.True(RunUntil(() => Printed("Load Dll Version:" + button[1] + "/version")), Output);
        }

        // When Windows and BanShu are both set, the chain goes straight to the banshu PC path and
        // shows no CDN screen.
        InitPlatform.IsWindows = InitPlatform.IsBanShu = true;
        PlayerLoop.Clear();
        StartPlayer();
        Assert.True(RunUntil(() => Printed("Load Dll Version:http://cdn.example/1/android_cn/banshu_pc_555/version")), Output);
        Assert.Null(GameObject.Find("SelectCDN(Clone)"));
    }

    [Fact]
    public void VersionFailuresAndABadCacheAreShownReportedAndFetchedAgain()
    {
        // A three-byte file stored under the md5 name acts as a corrupt cache, so the served game
        // must replace it.
        File.WriteAllBytes(Path.Combine(PathDefine.mLocalPath, gameMd5), new byte[] { 1, 2, 3 });
        Serve(ReleaseCdn + "/" + gameMd5, game);
        StartPlayer();
        Assert.True(RunUntil(() => Printed("[txt_percent] 版本号文件加载失败 CdnIP:找不到指定的Host:cdn.example")), Output);
        Assert.True(RunUntil(() => ApmLog.Contains("&code=1004&code_msg=CdnIP:找不到指定的Host:cdn.example Error:")), ApmLog);

        // Changing what is served while the chain retries leads to a length rejection first, then
        // a success.
        Serve(ReleaseCdn + "/version", "not-an-md5\n1");
        Assert.True(RunUntil(() => Printed("Dll 版本号长度不正确:not-an-md5")), Output);

        Serve(ReleaseCdn + "/version", gameMd5 + "\n1");
        Assert.True(RunUntil(() => Printed("Driver.SetAppId(0)")), Output);
        Assert.Contains("读取本地数据", Output);
        Assert.Equal(game, File.ReadAllBytes(Path.Combine(PathDefine.mLocalPath, gameMd5)));
    }

    [Fact]
    public void ApmPostsTheFormAndTheFirstLoadingCodesOnlyOnTheFirstRun()
    {
        LoaderNetworkAPM.SetDeviceStatic("device-1");
        ApmFirstLoading.Init();
        ApmFirstLoading.SendFirstLoadingLog(2000);
        Assert.True(RunUntil(() => Printed("APM commit success!")), Output);
        // ApmLog starts with the host and path, followed by the posted form fields.
        Assert.StartsWith("apm.example /api/apm/YOUR_APM_APP_KEY &server_id=0&uid=&log_time=", ApmLog);
        Assert.Contains("&code=2000&code_msg=0&did=device-1&", ApmLog);

        // After the second Init the run no longer counts as the first, so code 2001 must not be
        // sent.
        ApmFirstLoading.Init();
        ApmFirstLoading.SendFirstLoadingLog(2001);
        LoaderNetworkAPM.SendLog(1004, 0, "after");
        Assert.True(RunUntil(() => ApmLog.Contains("&code=1004&code_msg=after&")), ApmLog);
        // The wait gives any late 2001 post time to arrive before its absence is asserted.
        Thread.Sleep(200);
        Assert.DoesNotContain("&code=2001&", ApmLog);
    }
}
