/*
 * Static access to the loading screen. Init finds the canvas under "Driver/LoadingCanvas", moves
 * it and its renderers to the UI layer and renders it through "UICamera" with sorting order 500.
 * It also caches the progress widgets and publication labels. SetPrecent writes progress into
 * those cached widgets, Update cycles a tip index, and Release drops the references.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;


namespace Assets.ui
{
	public class LoadingUI
	{
		/// <summary>
		/// Must be assigned before Init; Init copies them into the labels only once, if those
		/// labels exist.
		/// </summary>
		public static string mStrBanHaoLeft;
		public static string mStrBanHaoRight;

		static GameObject mLoadingView;
		static Image mBar;
		static Text mTips;
		static Text mPercent;

		static Text mLeftBanHao;
		static Text mRightBanHao;

		public static void Init()
		{
			int layerIndex = LayerMask.NameToLayer("UI");

			mLoadingView = GameObject.Find("Driver/LoadingCanvas");
			mLoadingView.layer = layerIndex;

			Renderer[] renderArray = mLoadingView.GetComponentsInChildren<Renderer>(true);
			for (int i = 0; i < renderArray.Length; ++i)
			{
				renderArray[i].gameObject.layer = layerIndex;
			}

			GameObject gameObject = GameObject.Find("UICamera");
			Canvas canvas = mLoadingView.GetComponentInChildren<Canvas>();
			canvas.worldCamera = gameObject.GetComponent<Camera>();
			canvas.sortingOrder = 500;

			// GetComponentInChild returns null when a child path is missing, so only the
			// publication labels are null-checked before use.
			mBar = GetComponentInChild<Image>(mLoadingView, "img_jindutiao");
			mTips = GetComponentInChild<Text>(mLoadingView, "txt_tips");
			mPercent = GetComponentInChild<Text>(mLoadingView, "txt_percent");
			mLeftBanHao = GetComponentInChild<Text>(mLoadingView, "txt_publication_left");
			mRightBanHao = GetComponentInChild<Text>(mLoadingView, "txt_publication_right");

			if (mLeftBanHao != null)
			{
				mLeftBanHao.text = mStrBanHaoLeft;
			}

			if (mRightBanHao != null)
			{
				mRightBanHao.text = mStrBanHaoRight;
			}
		}

		static List<string> mTipsList = new List<string>()
		{
			"正在运算折纸规律……",
			"在网格中植入草皮……",
		};
		static int mTipsIndex = -1;

		static void InitBG()
		{
			int curHour = DateTime.Now.Hour;
			if (curHour > 6 && curHour < 20)
			{
			}

		}

		static T GetComponentInChild<T>(GameObject _gameObject, string _path)
		{
			Transform transform = _gameObject.transform.Find(_path);

			if (transform == null)
				return default(T);

			return transform.GetComponent<T>();
		}

		public static void SetPrecent(float _percent, string _sizeStr)
		{
			// The percent is truncated toward zero: 0.456 shows 45% and sets the bar fill to
			// 0.456, so the expected range is 0 to 1.
			mTips.text = "更新游戏:" + ((int)(_percent * 100)).ToString() + "%";
			mPercent.text = _sizeStr;
			mBar.fillAmount = _percent;
		}

		public static void Update()
		{
			if (mLoadingView == null)
				return;

			float curTime = Time.unscaledTime;

			// The index advances every 3 seconds of unscaled time and wraps over the list: at 7.5
			// seconds, 7.5 / 3 gives 2, and 2 % 2 is 0.
			int curIndex = (int)(curTime / 3);
			curIndex = curIndex % mTipsList.Count;

			if (mTipsIndex != curIndex)
			{
				mTipsIndex = curIndex;
			}
		}

		public static void Release()
		{
			mLoadingView = null;
			mBar = null;
			mTips = null;
			mPercent = null;
		}
	}

}
