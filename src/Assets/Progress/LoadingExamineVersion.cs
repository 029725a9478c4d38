/*
 * Chooses a CDN base URL from InitPlatform flags. The Windows branch is decided first by IsBanShu
 * and IsRelease, then editor, then IsBanShu, then IsRelease. IsCDNDebug picks the test host within
 * the release and default branches. The first matching branch wins, so, for example, Windows with
 * IsBanShu false gets the standalonewindows path whatever IsRelease is.
 */
namespace Assets.Progress
{
    public class LoadingExamineVersion
    {
        string GetCDNPath()
        {
            // Every branch below assigns _cdnPath, so this initial value is always replaced.
            string _cdnPath = "http://cdn.example/1/android_cn/android-5-3-7";
            if (InitPlatform.IsWindows)
            {
                if (InitPlatform.IsBanShu)
                {
                    if (InitPlatform.IsRelease)
                    {
                        _cdnPath = "http://cdn.example/0/android_cn/banshu_pc_555";
                    }
                    else
                    {
                        _cdnPath = "http://cdn-test.example/beta/android_cn/banshu_pc_555";
                    }

                }
                else
                {
                    _cdnPath = "http://cdn-test.example/beta/android_cn/standalonewindows";
                }
            }
            else if (InitPlatform.IsEditor)
            {
                _cdnPath = "http://172.16.10.74/android-5-3-7";
            }
            else if (InitPlatform.IsBanShu)
            {
                _cdnPath = "http://cdn.example/0/android_cn/banshu";
            }
            else if (InitPlatform.IsRelease)
            {
                // IsCDNDebug is consulted only when the platform is not Windows, editor or
                // IsBanShu.
                if (InitPlatform.IsCDNDebug)
                {
                    _cdnPath = "http://cdn-test.example/beta/android_cn/release_android-5-3-7";
                }
                else
                {
                    _cdnPath = "http://cdn.example/1/android_cn/release_android-5-3-7";
                }
            }
            else
            {
                if (InitPlatform.IsCDNDebug)
                {
                    _cdnPath = "http://cdn-test.example/beta/android_cn/android-5-3-7";
                }
                else
                {
                    _cdnPath = "http://cdn.example/1/android_cn/android-5-3-7";
                }
            }

            return _cdnPath;
        }
    }
}
