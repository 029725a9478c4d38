/*
 * Downloads, verifies and starts the game assembly. Start parses the app version and begins a
 * coroutine that fetches the CDN version file, retrying each frame until its first line is 32
 * characters long. It then chains into a second coroutine that picks a version name, reads the
 * assembly from the local cache or downloads it, and compares the bytes' MD5 with that name. If
 * they match, it loads the assembly, adds its Driver component and configures it by reflection. A
 * checksum mismatch, or a match on the examine version, restarts from the version download. The
 * version text passes between the coroutines through mVersionText.
 */
using UnityEngine;
using System.Collections;
using System;
using Assets.ui;
using System.Reflection;
using Assets.Define;
using loader;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Progress
{
    public class LoadingDllProgress : AbsProgress
    {
        /// <summary>
        /// Value passed to the loaded Driver's SetStyle. This class never changes it from 1.
        /// </summary>
        private int mStyle = 1;
        /// <summary>
        /// Static, so it keeps its value when the coroutines restart. It is cleared after the
        /// switch to the examine CDN, so that switch happens at most once per process.
        /// </summary>
        public static bool mCheckExamineVersion = true;

        private string mVersionText = string.Empty;

        /// <summary>
        /// App version as three integers. It stays all zeros when Application.version has fewer
        /// than three dot-separated parts.
        /// </summary>
        private static int[] mCurVersion;

        public override void Start()
        {
            base.Start();
            // Must run before the coroutine, because IsGreaterThanVersion reads mCurVersion.
            InitVersion();
            GameLoader.instance.StartCoroutine(LoadDllVersion());
        }

        /// <summary>
        /// 下载版本号
        /// </summary>
        /// <returns></returns>
        IEnumerator LoadDllVersion()
        {
            string _cdnHost = PathDefine.GetCDNIP();
            string _path = PathDefine.mCDNPath;
            // The tick count makes every request URL unique, so a cached copy is never served.
            string _versionUrl = _path + "/version?time=" + DateTime.Now.Ticks;

            Debug.Log(string.Format("Path:{0} Host:{1}", _path, _cdnHost));
            Debug.Log("Load Dll Version:" + _versionUrl);

            LoadingUI.SetPrecent(0.01f, "检测游戏版本信息");
            WWWLoader _loader = new WWWLoader(true);
            _loader.Load(_versionUrl);
            int _times = 0;
            // Runs once per frame with no retry limit. A failing CDN keeps the player on this
            // screen, with the latest error shown.
            while (true)
            {
                if (_loader.IsSuccess())
                {
                    mVersionText = _loader.GetText();
                    string _versionStr = _loader.GetText().Split('\n')[0];
                    // 32 characters is the length of a hex MD5 string, and LoadGameDll later
                    // compares this name with the downloaded bytes. A first line of any other
                    // length reissues the request.
                    if (_versionStr.Length == 32)
                    {
                        Debug.Log("Dll 版本号加载成功");
                        break;
                    }
                    Debug.Log("Dll 版本号长度不正确:" + mVersionText);
                    _loader.Load(_versionUrl);
                }
                else
                {
                    _loader.GetProgress();
                    // A finished but unsuccessful load is either a timeout, which is counted in
                    // _times, or some other error. Both report code 1004 and retry the same URL.
                    if (_loader.IsDone())
                    {
                        if (_loader.IsTimeOut())
                        {
                            _times++;
                            //上报代码 APM
                            LoaderNetworkAPM.SendLog(1004, 0, "CdnIP:"+_cdnHost+" Error:loading version time out!");
                            LoadingUI.SetPrecent(0.02f, string.Format("版本检测超时 CdnIP:{0}\n <color=red>超时次数:{1} 错误:{2}</color>", _cdnHost, _times, _loader.Error()));
                        }
                        else
                        {
                            //上报代码APM
                            LoaderNetworkAPM.SendLog(1004, 0, "CdnIP:" + _cdnHost + " Error:" + _loader.Error());
                            LoadingUI.SetPrecent(0.02f, string.Format("版本号文件加载失败 CdnIP:{0}\n<color=red>错误:{1}</color>", _cdnHost, _loader.Error()));
                        }

                        _loader.Load(_versionUrl);
                    }
                }
                yield return 0;
            }

            //开始下载Dll
            GameLoader.instance.StartCoroutine(LoadGameDll());
        }

        /// <summary>
        /// 加载Game.dll
        /// </summary>
        /// <returns></returns>
        IEnumerator LoadGameDll()
        {
            string _cdnHost = PathDefine.GetCDNIP();
            string _path = PathDefine.mCDNPath;

            //上报代码 APM
            ApmFirstLoading.SendFirstLoadingLog(2001);

            WWWLoader _loader = new WWWLoader(true);
            int _times = 0;

            string _gameVersion = string.Empty;
            string _oldGameVersion = string.Empty;
            string _newGameVersion = string.Empty;

            string _dllSizeStr = string.Empty;
            int _sizeInt = 0;

            // The GameVersion file remembers the name chosen last time, so GetGameVersion can keep
            // a newer cached build over an older CDN entry.
            if (File.Exists(PathDefine.mLocalPath + "/GameVersion"))
            {
                _oldGameVersion = File.ReadAllText(PathDefine.mLocalPath + "/GameVersion");
            }

            string[] _tempArr = mVersionText.Split('\n');
            _newGameVersion = _tempArr[0];
            if (_tempArr.Length > 1)
            {
                _dllSizeStr = _tempArr[1];
                // A size that is missing or cannot be parsed stays 0, and the download then shows
                // no size text.
                if (!int.TryParse(_dllSizeStr, out _sizeInt))
                {
                    _sizeInt = 0;
                }
            }
            // Because of short-circuit evaluation, IsExamineVersion runs only while
            // mCheckExamineVersion is set and a third line exists. When the app version is greater
            // than that line, the base path moves to the fixed examine CDN and everything restarts
            // from LoadDllVersion.
            if (_tempArr.Length > 2 && mCheckExamineVersion&&IsExamineVersion(_tempArr[2]))
            {
                PathDefine.mCDNPath = "http://cdn-test.example/beta/android_cn/release_android-5-5-5_Examine";
                mCheckExamineVersion = false;
                Debug.Log("On Examine CDN:" + PathDefine.mCDNPath);
                GameLoader.instance.StartCoroutine(LoadDllVersion());
                yield break;
            }

            _gameVersion = GetGameVersion(_oldGameVersion, _newGameVersion);
            try
            {
                // A failed write is only logged, and loading continues with the chosen name.
                File.WriteAllText(PathDefine.mLocalPath + "/GameVersion", _gameVersion);
            }
            catch(System.Exception e)
            {
                Debug.LogError("WriteGameVersion:"+e);
            }

            // The cache file is named after the version (its MD5), so each new build gets its own
            // file.
            string _cachePath = PathDefine.mLocalPath + "/" + _gameVersion;

            Debug.Log("DllName:" + _gameVersion);
            string _sizeStr = string.Empty;

            bool _saveBytes = false;

            byte[] _bytes = null;
            // A cached file is read instead of downloaded. _saveBytes stays false, so the file is
            // not written again.
            if (File.Exists(_cachePath))
            {
                Debug.Log("读取本地数据");
                _bytes = File.ReadAllBytes(_cachePath);
            }
            else
            {
                string _url = _path + "/" + _gameVersion;
                _loader = new WWWLoader(false);
                _loader.Load(_url);

                _times = 0;

                // Retries indefinitely. Each finished attempt that fails shows its error and
                // reloads the same URL.
                while (!_loader.IsSuccess())
                {
                    _loader.GetProgress();

                    if (_loader.IsDone())
                    {
                        if (_loader.IsTimeOut())
                        {
                            _times++;
                            LoadingUI.SetPrecent(_loader.GetProgress(), string.Format("游戏更新超时 CdnIP:{0}\n<color=red>超时次数:{1} 错误:{2}</color>", _cdnHost, _times, _loader.Error()));
                        }
                        else
                        {
                            LoadingUI.SetPrecent(_loader.GetProgress(), string.Format("游戏更新失败 CdnIP:{0}\n<color=red>错误:{1}</color>", _cdnHost, _loader.Error()));
                        }
                        _loader.Load(_url);
                    }
                    else if (_loader.GetProgress() > 0)
                    {
                        if (_sizeInt > 0)
                        {
                            // Example: progress 0.5 with size 20000 gives "10.00m/20.00m". The
                            // size is divided by 1000 for display.
                            _sizeStr = (_loader.GetProgress() * _sizeInt * 0.001f).ToString("#0.00") + "m/" + (_sizeInt * 0.001f).ToString("#0.00") + "m";
                        }
                        LoadingUI.SetPrecent(_loader.GetProgress(), _sizeStr);
                    }

                    yield return 0;
                }

                _bytes = _loader.GetBytes();
                _saveBytes = true;
            }

            // The name is the lowercase hex MD5 of the assembly. On a mismatch, a cached file is
            // deleted so the next pass downloads it fresh, and the whole sequence restarts from
            // the version fetch.
            if (GetBytesMD5(_bytes) != _gameVersion)
            {
                if (File.Exists(_cachePath))
                {
                    File.Delete(_cachePath);
                }
                GameLoader.instance.StartCoroutine(LoadDllVersion());
                yield break;
            }

            //上报代码 APM
            ApmFirstLoading.SendFirstLoadingLog(2002);

            // Driver is looked up as a type with no namespace in the loaded assembly. A Driver
            // GameObject must already exist in the scene.
            Assembly _assembly = Assembly.Load(_bytes);
            Type _driverType = _assembly.GetType("Driver");
            GameObject _gameObject = GameObject.Find("Driver");

            if (_driverType == null)
            {
                Debug.LogError("Driver Script is null !!");
            }

            if (_gameObject == null)
            {
                Debug.LogError("Driver GameObject is null !!");
            }
            Component _driver = _gameObject.AddComponent(_driverType);

            //设置资源目录
            MethodInfo _setPath = _driverType.GetMethod("SetCDNPath");
            // The Driver gets the CDN base plus "/StreamingAssets" as its resource root. _path was
            // read when this coroutine began.
            _setPath.Invoke(_driver, new object[] { _path + "/StreamingAssets" });

            try
            {
                // Only downloaded bytes are written, and only after the checksum passed and the
                // Driver was attached. If the write fails, an error shows at a full bar and the
                // coroutine stops without calling End, so the chain goes no further.
                if (_saveBytes)
                {
                    File.WriteAllBytes(_cachePath, _bytes);
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError("WriteDll:" + e);
                _sizeStr ="写入文件出错:"+e;
                LoadingUI.SetPrecent(1, _sizeStr);
                yield break;
            }

            //设置样式
            MethodInfo _setStyle = _driverType.GetMethod("SetStyle");
            // SetCDNPath and SetStyle are invoked without a null check, so the loaded Driver must
            // define them. SetAppId and SetMiniGame are skipped when they are absent.
            _setStyle.Invoke(_driver, new object[] { this.mStyle });

            int _appId = InitMiniGame.AppId;

            MethodInfo _setAppId = _driverType.GetMethod("SetAppId");
            if (_setAppId != null)
            {
                _setAppId.Invoke(_driver, new object[] { _appId });
            }

            // Only app ids 2 and 3 also receive the mini-game id and name.
            if (_appId == 2 || _appId == 3)
            {
                MethodInfo _setMiniGame = _driverType.GetMethod("SetMiniGame");
                if (_setMiniGame != null)
                {
                    _setMiniGame.Invoke(_driver, new object[] { InitMiniGame.MiniGameId, InitMiniGame.MiniGameName });
                }
            }

            // Releases whichever loader is current. That is the unused one from the start when the
            // cache was hit, and the download loader otherwise.
            _loader.Release();

            LoadingUI.Release();

            // This is the last step that ProgressInit adds, so ending it empties the list.
            End();
        }

        /// <summary>
        /// 解析游戏版本
        /// </summary>
        /// <returns></returns>
        string GetGameVersion(string _oldVersion,string _newVersion)
        {
            // Keeps the previously chosen name when it is newer. Both names must split on '_' into
            // three parts with an 8-character middle part. Any shape or parse failure falls back
            // to the new name.
            if (string.IsNullOrEmpty(_oldVersion))
            {
                return _newVersion;
            }

            string[] _newVersionStrArr = _newVersion.Split('_');
            if (_newVersionStrArr.Length != 3)
            {
                return _newVersion;
            }

            string[] _oldVersionStrArr = _oldVersion.Split('_');
            if (_oldVersionStrArr.Length != 3)
            {
                return _newVersion;
            }

            if (_oldVersionStrArr[1].Length != 8 || _newVersionStrArr[1].Length != 8)
            {
                return _newVersion;
            }            

            try
            {
                int _oldSVNFore = int.Parse(_oldVersionStrArr[1]);
                int _newSVNFore = int.Parse(_newVersionStrArr[1]);

                // Example: old "a_20200101_5" and new "a_20200101_4" have equal middles. Because 5
                // > 4, the old name is kept. A new "a_20200102_1" would be chosen at this check.
                if (_oldSVNFore < _newSVNFore)
                {
                    return _newVersion;
                }

                int _oldSVNAfter = int.Parse(_oldVersionStrArr[2]);
                int _newSVNAfter = int.Parse(_newVersionStrArr[2]);
                if (_oldSVNAfter <= _newSVNAfter)
                {
                    return _newVersion;
                }

                return _oldVersion;
            }
            catch(Exception)
            {
                return _newVersion;
            }
        }

        public static void InitVersion()
        {
            // Allocated before any early return, so IsGreaterThanVersion always finds three
            // entries once this has run.
            mCurVersion = new int[3];

            string _version = Application.version;
            if (string.IsNullOrEmpty(_version))
            {
                return;
            }

            int _version0 = 0;
            int _version1 = 0;
            int _version2 = 0;

            string[] _tempStrArr = _version.Split('.');
            if (_tempStrArr.Length < 3)
            {
                return;
            }

            // "1.2.3" gives [1,2,3]. A non-numeric part such as "x" leaves that entry at 0.
            int.TryParse(_tempStrArr[0], out _version0);
            int.TryParse(_tempStrArr[1], out _version1);
            int.TryParse(_tempStrArr[2], out _version2);

            mCurVersion[0] = _version0;
            mCurVersion[1] = _version1;
            mCurVersion[2] = _version2;
        }

        /// <summary>
        /// Compares major, minor and patch in order and returns true only for a strictly greater
        /// app version. With app 1.2.3, the input 1.1.9 gives true and 1.2.3 gives false.
        /// </summary>
        public static bool IsGreaterThanVersion(int _version0, int _version1, int _version2)
        {
            if (mCurVersion[0] > _version0)
            {
                return true;
            }
            else if (mCurVersion[0] < _version0)
            {
                return false;
            }

            if (mCurVersion[1] > _version1)
            {
                return true;
            }
            else if (mCurVersion[1] < _version1)
            {
                return false;
            }

            if (mCurVersion[2] > _version2)
            {
                return true;
            }
            else if (mCurVersion[2] <= _version2)
            {
                return false;
            }

            return false;
        }

        private static bool IsExamineVersion(string _examineVersion)
        {
            if (string.IsNullOrEmpty(_examineVersion))
            {
                return false;
            }

            // "1.0.0" gives 1, 0, 0. With app 1.2.3 the call returns true and triggers the examine
            // CDN switch.
            string[] _versionArr = _examineVersion.Split('.');

            int _version0 = 0;
            int _version1 = 0;
            int _version2 = 0;

            int.TryParse(_versionArr[0], out _version0);
            int.TryParse(_versionArr[1], out _version1);
            int.TryParse(_versionArr[2], out _version2);

            Debug.Log(_version0 + "_" + _version1 + "_" + _version2);
            return IsGreaterThanVersion(_version0, _version1, _version2);
        }

        /// <summary>
        /// 获取data的MD5值 
        /// </summary>
        /// <param name="inputByteArr">Byte[] data  输入的byte类型数组</param>
        /// <returns></returns>
        public static string GetBytesMD5(byte[] inputByteArr)
        {
            // A null array gives an empty string, which can never equal a 32-character version
            // name.
            if (inputByteArr == null)
            {
                return string.Empty;
            }

            MD5 md5 = new MD5CryptoServiceProvider();

            byte[] result = md5.ComputeHash(inputByteArr);
            // Lowercased so it matches the name format in the version file.
            return ByteArrayToString(result).ToLower();
        }

        private static string ByteArrayToString(byte[] arrInput)
        {
            StringBuilder strX = new StringBuilder(arrInput.Length);
            for (int i = 0; i < arrInput.Length; i++)
            {
                // "X2" writes each byte as two uppercase hex digits, so 16 bytes become 32
                // characters. The builder grows beyond its initial capacity as needed.
                strX.Append(arrInput[i].ToString("X2"));
            }

            return strX.ToString();
        }
    }
}
