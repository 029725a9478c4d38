/*
 * Picks the CDN address that the rest of loading uses and, on some builds, lets the user override
 * it. Start calls GetCDNPath, which returns the default address from the InitPlatform flags. As
 * side effects it also sets m_showView and chooses which address table the buttons use. Start
 * writes the address to PathDefine.mCDNPath, then either ends at once or runs a coroutine on
 * GameLoader.instance. That coroutine loads the "SelectCDN" prefab and wires its five buttons.
 * Each button goes through SetCDN, which may replace the address, destroys the view and ends the
 * step.
 */
using UnityEngine;

using System.Collections;
using UnityEngine.UI;

using Assets.Define;



namespace Assets.Progress
{
	//选择CDN的界面

	public class SetCDNPathProgress : AbsProgress
	{
        /// <summary>
        /// Set only by GetCDNPath; when true, Start shows the selection view and the step ends on a
        /// button press instead of at once.
        /// </summary>
        bool m_showView = false;
        /// <summary>
        /// Points at mWindCDNPath or mAndroidCDNPath, chosen in GetCDNPath; the button handlers
        /// index it, so it must be set before InitSelectCDNView wires them.
        /// </summary>
        string[] mCDNPath;

        /// <summary>
        /// Entry order matches the buttons: 0 DebugCDN, 1 ReleaseInnerCDN, 2 ReleaseOutCDN, 3
        /// ExamineCDN; the Windows table below follows the same order.
        /// </summary>
        string[] mAndroidCDNPath = new string[]{
            "http://cdn-test.example/beta/android_cn/android-5-5-5",
            "http://cdn-test.example/beta/android_cn/release_android-5-5-5",
            "http://cdn.example/1/android_cn/release_android-5-5-5",
            "http://cdn-test.example/beta/android_cn/release_android-5-5-5_Examine" };

        string[] mWindCDNPath = new string[]{
            "http://cdn-test.example/beta/android_cn/standalonewindows",
            "http://cdn-test.example/beta/android_cn/release_win_5-5-5",
            "http://cdn.example/1/android_cn/release_win_5-5-5",
            "http://cdn-test.example/beta/android_cn/release_android-5-5-5_Examine" };

		GameObject m_selectView = null;

		public override void Start()
		{
			base.Start();
            // GetCDNPath must run before the m_showView test, because it is what sets that flag
            // for this run.
            PathDefine.mCDNPath = GetCDNPath();
			if ( false == m_showView )
			{
				End();
			}
			else
			{
				GameLoader.instance.StartCoroutine( InitSelectCDNView() );
			}
		}

        /// <summary>
        /// Checks the flags in order and takes the first branch that matches; the result then
        /// depends only on that branch. For example, on Windows with IsEditor, IsOffLine and
        /// IsBanShu false, IsRelease true and IsCDNDebug false, it returns mWindCDNPath[2] and
        /// hides the view. On Android with IsRelease and IsCDNDebug true, it returns the test
        /// release address and keeps the view shown.
        /// </summary>
        string GetCDNPath()
        {
            string path = "http://cdn.example/1/android_cn/android-5-5-5";
            // Starts as true, so any branch that does not clear it shows the selection view.
            m_showView = true;
            if (InitPlatform.IsWindows)
            {			//wind平台下.
                mCDNPath = mWindCDNPath;
                if(InitPlatform.IsEditor)
                {    //编辑器环境.需要的资源包
                    path = "http://172.16.10.124/standalonewindows";
                    m_showView = false;
                }
                else if(InitPlatform.IsOffLine)
                {   //离线
                    path = "http://172.16.10.124/standalonewindows";
                    m_showView = false;
                }
                else if(InitPlatform.IsBanShu)
                {   //板署
                    if(InitPlatform.IsRelease)
                    {
                        path = "http://cdn.example/1/android_cn/banshu_pc_555";
                        m_showView = false;
                    }
                    else
                        path = "http://cdn-test.example/beta/android_cn/banshu_pc_555";
                }
                else
                {
                    if(InitPlatform.IsRelease)
                    {
                        // IsCDNDebug on a release build keeps the picker, with the inner release
                        // entry as the default.
                        if(InitPlatform.IsCDNDebug)
                        {
                            path = mWindCDNPath[1];
                            m_showView = true;
                        }
                        else
                        {
                            path = mWindCDNPath[2];
                            m_showView = false;
                        }
                    }
                    else
                    {
                        path = mWindCDNPath[0];
                        m_showView = true;
                    }
                }
            }
            else
            {
                mCDNPath = mAndroidCDNPath;
                if (InitPlatform.IsEditor)
                {   //如果是编辑器的话
                    path = "http://172.16.10.124/release_android-5-5-5";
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
                        path = "http://cdn-test.example/beta/android_cn/release_android-5-5-5";
                    else
                    {
                        path = "http://cdn.example/1/android_cn/release_android-5-5-5";
                        m_showView = false;
                    }
                }
                else if (InitPlatform.IsCDNDebug)
                {   //android
                    path = "http://cdn-test.example/beta/android_cn/android-5-5-5";
                }
                else
                {
                    path = "http://cdn.example/1/android_cn/android-5-5-5";
                }
            }
            return path;
        }


		IEnumerator InitSelectCDNView()
		{
			ResourceRequest request_ = Resources.LoadAsync<GameObject>( "SelectCDN" );

			// Yielding 0 resumes the coroutine on the next frame, so this polls once per frame
			// until the prefab has loaded.
			while( false == request_.isDone )
				yield return 0;

			GameObject asset_ = request_.asset as GameObject;
			m_selectView = GameObject.Instantiate<GameObject>( asset_ );

			//选择生成环境是打开这个
			Button debugCDNBtn = m_selectView.transform.Find( "DebugCDN" ).GetComponent<Button>();
			Button releaseInnerCDNBtn = m_selectView.transform.Find( "ReleaseInnerCDN" ).GetComponent<Button>();
			Button releaseOutCDNBtn = m_selectView.transform.Find( "ReleaseOutCDN" ).GetComponent<Button>();
			Button cancleBtn = m_selectView.transform.Find( "Cancle" ).GetComponent<Button>();
			//审核CDN.
			Button examineCDNBtn = m_selectView.transform.Find( "ExamineCDN" ).GetComponent<Button>();

			// Cleared as soon as the view is built, before any button is pressed, whatever the
			// user later picks.
			LoadingDllProgress.mCheckExamineVersion = false;

			debugCDNBtn.onClick.AddListener( delegate()
			{
				SetCDN(mCDNPath[0]);
			} );

			releaseInnerCDNBtn.onClick.AddListener( delegate()
			{
				SetCDN(mCDNPath[1]);
			} );

			releaseOutCDNBtn.onClick.AddListener( delegate()
			{
				SetCDN(mCDNPath[2]);
			} );
			
			cancleBtn.onClick.AddListener( delegate()
			{
				// Passing an empty string keeps the address GetCDNPath already stored, while still
				// closing the view and ending the step.
				SetCDN(string.Empty);
			} );

			examineCDNBtn.onClick.AddListener(delegate()
			{
				SetCDN(mCDNPath[3]);
			});
		}

		/// <summary>
		/// A null or empty argument leaves PathDefine.mCDNPath as it was; in every case it destroys
		/// the view and calls End, so each button press finishes the step.
		/// </summary>
		void SetCDN(string _cdnPath)
		{
			if( false == string.IsNullOrEmpty( _cdnPath ) )
			{
				PathDefine.mCDNPath = _cdnPath;
			}
			
			GameObject.Destroy( m_selectView );
			Debug.Log( "CDNPath:" +  _cdnPath );
			End();
		}
	}
}
