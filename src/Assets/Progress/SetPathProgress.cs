/*
 * Holds two loading steps. SetPathProgress only adjusts the streaming-assets path and ends.
 * SetPathProgress2017 picks a CDN address from the InitPlatform flags in the same way as
 * SetCDNPathProgress, with its own rules and addresses. Like that class, it shows the "SelectCDN"
 * view only when its GetCDNPath leaves m_showView true. Its buttons pass fixed addresses to
 * SetCDN, which stores the choice and ends the step.
 */
using UnityEngine;

using System.Collections;

using Assets.Define;

namespace Assets.Progress
{
	public class SetPathProgress : AbsProgress
	{
		public override void Start()
		{
			base.Start();

			if( Application.isEditor )
			{
				PathDefine.mStreamingPath = "file:///" + PathDefine.mStreamingPath;
			}
			

			End();
		}
	}

	/// <summary>
	/// Same flow as SetCDNPathProgress: GetCDNPath sets both the address and m_showView, and Start
	/// then either ends or shows the picker through a coroutine on GameLoader.instance.
	/// </summary>
	class SetPathProgress2017 : AbsProgress
	{
		bool m_showView = false;
		GameObject m_selectView = null;
		public override void Start()
		{
			base.Start();
			PathDefine.mCDNPath = GetCDNPath();
			if (m_showView == false)
			{
				End();
			}
			else
			{
				GameLoader.instance.StartCoroutine(InitSelectCDNView());
			}
		}

		/// <summary>
		/// Windows is tested before IsEditor, so a Windows editor takes the Windows branch. For
		/// example, Android with IsRelease true and IsCDNDebug false returns the release address
		/// and hides the view. With both true, it returns the test release address and shows the
		/// view.
		/// </summary>
		string GetCDNPath()
		{
			string path = "http://cdn.example/1/android_cn/android-2017-3-4";
			m_showView = true;
			if (InitPlatform.IsWindows)
			{
				if (InitPlatform.IsBanShu)
				{
					if (InitPlatform.IsRelease)
						path = "http://cdn.example/0/android_cn/banshu_pc_2017-3-4";
					else
						path = "http://cdn-test.example/beta/android_cn/banshu_pc_2017-3-4";
				}
				else
				{
					path = "http://cdn-test.example/beta/android_cn/standalonewindows";
				}
				// Every Windows branch ends here, so on Windows this class never shows the picker.
				m_showView = false;
			}
			else if (InitPlatform.IsEditor)
			{   //如果是编辑器的话
				path = "http://172.16.10.124/release_android-2017-3-4";
				m_showView = false;
			}
			else if (InitPlatform.IsQDDebug)
			{
				path = "http://cdn-test.example/beta/android_cn/release_android_qd";
				m_showView = false;
			}
			else if (InitPlatform.IsBanShu)
			{
				path = "http://cdn.example/0/android_cn/banshu";
				m_showView = false;
			}
			else if (InitPlatform.IsRelease)
			{
				if (InitPlatform.IsCDNDebug)
					path = "http://cdn-test.example/beta/android_cn/release_android-2017-3-4";
				else
				{
					path = "http://cdn.example/1/android_cn/release_android-2017-3-4";
					m_showView = false;
				}
			}
			else if (InitPlatform.IsCDNDebug)
			{   //android
				path = "http://cdn-test.example/beta/android_cn/android-2017-3-4";
			}
			else
			{
				path = "http://cdn.example/1/android_cn/android-2017-3-4";
			}
			return path;
		}

		IEnumerator InitSelectCDNView()
		{
			ResourceRequest request_ = Resources.LoadAsync<GameObject>("SelectCDN");

			// Polls once per frame until the prefab request finishes.
			while (request_.isDone == false)
				yield return 0;

			GameObject asset_ = request_.asset as GameObject;
			m_selectView = GameObject.Instantiate<GameObject>(asset_);

			//选择生成环境是打开这个
			UnityEngine.UI.Button debugCDNBtn = m_selectView.transform.Find("DebugCDN").GetComponent<UnityEngine.UI.Button>();
			UnityEngine.UI.Button releaseInnerCDNBtn = m_selectView.transform.Find("ReleaseInnerCDN").GetComponent<UnityEngine.UI.Button>();
			UnityEngine.UI.Button releaseOutCDNBtn = m_selectView.transform.Find("ReleaseOutCDN").GetComponent<UnityEngine.UI.Button>();
			UnityEngine.UI.Button cancleBtn = m_selectView.transform.Find("Cancle").GetComponent<UnityEngine.UI.Button>();
			UnityEngine.UI.Button examineCDNBtn = m_selectView.transform.Find("ExamineCDN").GetComponent<UnityEngine.UI.Button>();

			LoadingDllProgress.mCheckExamineVersion = false;

			// Unlike SetCDNPathProgress, each button passes a fixed address here rather than
			// indexing a per-platform table.
			debugCDNBtn.onClick.AddListener(delegate ()
			{
				SetCDN("http://cdn-test.example/beta/android_cn/android-2017-3-4");
			});

			releaseInnerCDNBtn.onClick.AddListener(delegate ()
			{
				SetCDN("http://cdn-test.example/beta/android_cn/release_android-2017-3-4");
			});

			releaseOutCDNBtn.onClick.AddListener(delegate ()
			{
				SetCDN("http://cdn.example/1/android_cn/release_android-2017-3-4");
			});

			cancleBtn.onClick.AddListener(delegate ()
			{
				SetCDN(string.Empty);
			});

			examineCDNBtn.onClick.AddListener(delegate ()
			{
				SetCDN("http://cdn-test.example/beta/android_cn/release_android-2017-3-4_Examine");
			});
		}

		/// <summary>
		/// An empty argument, from Cancel, keeps the address from GetCDNPath; every call destroys
		/// the view and ends the step.
		/// </summary>
		void SetCDN(string _cdnPath)
		{
			if (string.IsNullOrEmpty(_cdnPath) == false)
			{
				PathDefine.mCDNPath = _cdnPath;
			}

			GameObject.Destroy(m_selectView);
			Debug.Log("CDNPath:" + _cdnPath);
			End();
		}
	}
}
