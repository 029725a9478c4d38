/*
 * Copies the game dll out of streaming assets into PathDefine.mLocalPath. The "dllversion" text is
 * read first; its content is the dll file name. If a file with that name is already in the local
 * folder, nothing is copied. Otherwise the dll is loaded and written locally, and its name is
 * recorded in a "GameVersion" file. Each path through the coroutine ends the step exactly once
 * through OnUnpacked.
 */
using Assets.Define;
using loader;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

//解压DLL.

namespace Assets.Progress
{
	public class UnpackDllProgress : AbsProgress
	{
		public override void Start()
		{
			base.Start();
			GameLoader.instance.StartCoroutine(UnpackGameResourceForAndroid());
		}

        IEnumerator UnpackGameResourceForAndroid()
        {
            Debug.Log("000");
            String streamingAssetsPath = PathDefine.mStreamingPath;
            //1.拷贝GameVersion
            String dllVersionPath = streamingAssetsPath + "/dllversion";

            // False means no time query is appended, so the URL is requested exactly as built.
            WWWLoader loader = new WWWLoader(false);
            loader.Load(dllVersionPath);
            while (!loader.IsDone())
                yield return 0;						//请求资源，始终返回0,等待协程管理器，执行协成，请求资源.
                                                   //请求资源成功来的时候终止循环.

            if (!loader.IsSuccess())
            {
                Debug.LogError("UnpackError_01:" + loader.Error());
                OnUnpacked();
            }
            else
            {
                Debug.Log("StartLoadDll:" + dllVersionPath);
                String gameDllName = loader.GetText();

                // An existing local copy with the same name counts as already unpacked, so the
                // step ends without reading the dll.
                if (File.Exists(PathDefine.mLocalPath + "/" + gameDllName))
                {
                    OnUnpacked();
                    loader.Release();
                    yield break;
                }

                loader = new WWWLoader(false);
                loader.Load(streamingAssetsPath + "/" + gameDllName);
                while (!loader.IsDone())
                    yield return 0;
                if (!loader.IsSuccess())
                {
                    Debug.LogError("UnpackError_02:" + loader.Error());
                }
                else
                {
                    Debug.Log("LoadDllSuccess:" + gameDllName);
                    // GetBytes yields the main TextAsset's bytes when the download is an asset
                    // bundle, otherwise the raw bytes. GameVersion is written only after the dll
                    // has been written.
                    File.WriteAllBytes(PathDefine.mLocalPath + "/" + gameDllName, loader.GetBytes());
                    File.WriteAllText(PathDefine.mLocalPath + "/GameVersion", gameDllName);
                }

                OnUnpacked();
            }
            loader.Release();
        }

	

		void OnUnpacked()
		{
			End();
		}
	}
}
