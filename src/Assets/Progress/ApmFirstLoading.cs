using UnityEngine;

namespace Assets.Progress
{
    public class ApmFirstLoading
    {
        private static bool mFirstLoading = false;

        public static void Init()
        {
#if !UNITY_EDITOR && UNITY_ANDROID

            if (Application.platform == RuntimePlatform.Android)
            {
                if (!PlayerPrefs.HasKey("_FirstLoading"))
                {
                    if (!PlayerPrefs.HasKey("_FirstLoadingDll"))
                    {
                        mFirstLoading = true;
                        PlayerPrefs.SetInt("_FirstLoadingDll", 1);
                        PlayerPrefs.Save();
                        Debug.Log("首次加载Dll");
                    }
                    else
                    {
                        mFirstLoading = false;
                        Debug.Log("非首次加载Dll");
                    }
                }
                else
                {
                    mFirstLoading = false;
                    Debug.Log("非首次加载Dll");
                }
            }

#endif
        }

        /// <summary>
        /// 发送首次加载监控
        /// </summary>
        /// <param name="errorCode"></param>
        public static void SendFirstLoadingLog(int errorCode, uint uid = 0, string delay = "0", string host = "", uint port = 0)
        {
            if (mFirstLoading)
            {
                LoaderNetworkAPM.SendLog(errorCode, uid, delay, host, port);
            }
        }
    }
}
