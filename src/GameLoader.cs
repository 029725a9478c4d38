/*
 * Scene entry point. Awake stores the instance that loading steps use to start coroutines and
 * sends the first loading log. Start sets up the platform flags and mini-game texts before
 * ProgressInit.Run, and Update drives LoadingUI every frame.
 */
using Assets.Progress;
using Assets.ui;

using UnityEngine;

/// <summary>
/// 这个类仅仅用来启动
/// </summary>
public class GameLoader : MonoBehaviour
{
	public static GameLoader instance;


    void Awake()
    {
		instance = this;

		InitAPM();
        ApmFirstLoading.Init();
        ApmFirstLoading.SendFirstLoadingLog(2000, 0, "0", string.Empty, 0);
    }

	void InitAPM()
	{
		LoaderNetworkAPM.SetDeviceStatic(SystemInfo.deviceUniqueIdentifier);
		LoaderNetworkAPM.SetDeviceNameStatic(SystemInfo.deviceName);
		LoaderNetworkAPM.SetOSVertionStatic(SystemInfo.operatingSystem);
	}

    // Use this for initialization
    void Start()
    {
        InitPlatform.Init();
		InitMiniGame.Init();
        ProgressInit.Run();
    }

    void Update()
    {
        LoadingUI.Update();
    }

}
