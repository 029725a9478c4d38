/*
 * Static build and platform flags read by the CDN selection steps. Init sets IsEditor from Unity
 * and sets IsRelease to true. On the Windows player it also points PathDefine.mLocalPath at the
 * streaming-assets folder.
 */
using UnityEngine;

using Assets.Define;

public class InitPlatform
{

    public static bool IsNoSDK = false;
    public static bool IsCDNDebug = false;
    public static bool IsRelease;
    public static bool IsBanShu = false;
    public static bool IsQDDebug = false;
    public static bool IsOffLine = false;
    public static bool IsEditor = false;
	public static bool IsWindows = false;

    public static void Init()
    {
		IsEditor = Application.isEditor;

        IsRelease = true;


        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            PathDefine.mLocalPath = Application.streamingAssetsPath;
        }
    }
}
