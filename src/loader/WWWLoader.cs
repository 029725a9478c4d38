/*
 * Wraps a Unity WWW request, optionally with a time query that bypasses caches. Load replaces the
 * previous request and any asset bundle it held. Callers poll IsDone, then check IsSuccess and
 * read the result. Release frees the request and bundle. A timeout is flagged only inside
 * GetProgress, when the progress value stays the same for more than 5 seconds of unscaled time.
 * Polling IsDone alone therefore waits until WWW itself finishes.
 */
using System;
using UnityEngine;

namespace loader
{
    public class WWWLoader
    {
        public WWWLoader(bool _noCache = true)
        {
            mNoCache = _noCache;
            mLastTime = Time.unscaledTime;
        }

        public void Load(string _url)
        {
            mLastTime = Time.unscaledTime;
            mIsTimeOut = false;
            mProgress = 0;
            try
            {
                // Errors while disposing the previous request or unloading its bundle are
                // swallowed, so a new load always starts.
                if (mWWW != null)
                {
                    mWWW.Dispose();
                }
                if (mAssetBundle != null)
                {
                    mAssetBundle.Unload(true);
                    mAssetBundle = null;
                }
            }
            catch (Exception)
            {
            }
            if (mNoCache)
            {
                // For example, "a/file" becomes "a/file?time=<ticks>" and "a/file?x=1" becomes
                // "a/file?x=1&time=<ticks>", so each call gets a distinct URL.
                mWWW = new WWW(_url + (_url.Contains("?") ? "&" : "?") + "time=" + DateTime.Now.Ticks);
            }
            else
            {
                mWWW = new WWW(_url);
            }
        }
		/// <summary>
		/// 这个返回的下载做否完成,是下载完成,和超时都会返回true.
		/// </summary>
		/// <returns></returns>
        public bool IsDone()
        {
            // Returns false before any Load; once a timeout is flagged it returns true even though
            // WWW has not finished.
            if (mWWW == null)
            {
                return false;
            }
            if (mIsTimeOut == true)
            {
                return true;
            }

			//这个isdone值得是下载完成,不管成功不不成功.
            return mWWW.isDone;
        }

        public bool IsTimeOut()
        {
            if (mWWW == null)
            {
                return false;
            }
            return mIsTimeOut;
        }

        public bool IsSuccess()
        {
            if (mWWW == null)
            {
                return false;
            }
            if (mIsTimeOut == true)
            {
                return false;
            }
            // Success requires a finished request with no timeout and an empty or null error.
            return mWWW.isDone && string.IsNullOrEmpty(mWWW.error);
        }

        public void Release()
        {
            if (mAssetBundle != null)
            {
                mAssetBundle.Unload(true);
            }

            if (mWWW != null)
            {
                mWWW.Dispose();
            }

            mAssetBundle = null;
            mWWW = null;
        }

        public int GetSize()
        {
            // Returns 0 both before any Load and when WWW reports no positive size.
            if (mWWW != null && mWWW.size > 0)
            {
                return mWWW.size;
            }
            return 0;
        }

        public string Error()
        {
            if (mWWW == null)
            {
                return string.Empty;
            }
            return mWWW.error;
        }

        public string GetText()
        {
            return mWWW.text;
        }

        /// <summary>
        /// Needs a prior Load. An asset bundle taken from the request is kept in mAssetBundle so
        /// that Release or the next Load unloads it. The bundle's main TextAsset bytes are returned
        /// when present, otherwise the raw downloaded bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            if (mWWW.assetBundle != null)
            {
                mAssetBundle = mWWW.assetBundle;

                TextAsset asset = mAssetBundle.mainAsset as TextAsset;
                if (asset != null)
                {
                    return asset.bytes;
                }
            }
            else {
                Debug.LogError("AssetBundle Is Null!");
            }

            return mWWW.bytes;
        }

        /// <summary>
        /// Each call compares the current progress with the last one seen. A change resets the
        /// timer, while no change for more than 5 seconds sets the timeout flag.
        /// </summary>
        public float GetProgress()
        {
            if (mProgress == mWWW.progress)
            {
                if (Time.unscaledTime - mLastTime > 5f)
                {
                    mIsTimeOut = true;
                }
            }
            else {
                mProgress = mWWW.progress;
                mLastTime = Time.unscaledTime;
            }
            return mWWW.progress;
        }
        WWW mWWW;   //资源.
        AssetBundle mAssetBundle;

        float mLastTime = 0.0f;
        bool mIsTimeOut = false;
        float mProgress = 0.0f;
        bool mNoCache = true;
    }
}
