/*
 * Startup step that shows the loading screen. It loads the LoadingCanvas prefab from Resources
 * without blocking, places an instance under the Driver object, initialises LoadingUI and removes
 * the logo object. Each stage waits a frame before End starts the next step.
 */
using UnityEngine;
using System.Collections;
using Assets.ui;

namespace Assets.Progress
{
    public class LoadingUIInitProgress : AbsProgress
    {
        public override void Start()
        {
            base.Start();
            GameLoader.instance.StartCoroutine(InitLoadingUI());
        }

        /// <summary>
        /// 初始化加载UI
        /// </summary>
        /// <returns></returns>
        IEnumerator InitLoadingUI()
        {
            ResourceRequest _asyncRequest = Resources.LoadAsync<GameObject>("LoadingCanvas");
            // Polls once per frame until Resources finishes loading the prefab.
            while (!_asyncRequest.isDone)
            {
                yield return 0;
            }

            GameObject _asset = _asyncRequest.asset as GameObject;
            GameObject _ui = GameObject.Instantiate(_asset);
            // The Driver GameObject must exist in the scene, or SetParent fails.
            GameObject _driverGO = GameObject.Find("Driver");
            _ui.transform.SetParent(_driverGO.transform);
            // The clone would otherwise be named "LoadingCanvas(Clone)".
            _ui.name = "LoadingCanvas";

            LoadingUI.Init();
            yield return 0;

            GameObject _logo = GameObject.Find("SYDEREXLogo");
            // Destroying a missing logo is harmless, because Destroy accepts null.
            GameObject.Destroy(_logo);
            yield return 0;
            End();
        }
    }
}
