/*
 * Reports error codes over HTTP. A lazily created singleton holds device and player fields, which
 * the instance and static setters both write. SendLog goes through SendErrorCode, which builds a
 * form body with PostData and hands it to UnicomProxyItem. Run then calls Commit on a thread-pool
 * thread, so the caller never waits. When the direct post fails on name resolution, Commit asks an
 * HTTP DNS service for an IP and retries once through it.
 */
using System;
using System.Net;
using System.Text;
using UnityEngine;

public class LoaderNetworkAPM
{
    private Action mCallBack;
    private string mDeviceId;
    private string mDeviceName;
    private string mHost;
    private static LoaderNetworkAPM mInstance;
    private string mMNO;
    private string mName;
    private string mNM;
    private string mOSName;
    private string mOSVertion;
    private uint iPort;
    private string iUid;
    private uint iServer;

    /// <summary>
    /// The game name is applied only when the singleton is first created. An empty name becomes
    /// "tymy", and later names are ignored.
    /// </summary>
    public static LoaderNetworkAPM Instance(string gameName = "")
    {
        if (mInstance == null)
        {
            if (string.IsNullOrEmpty(gameName))
            {
                gameName = "tymy";
            }

            mInstance = new LoaderNetworkAPM();
            mInstance.mName = gameName;
        }
        return mInstance;
    }

    /// <summary>
    /// 服务器ip地址
    /// </summary>
    /// <param name="host"></param>
    /// <param name="port"></param>
    public void SetHostAndPort(string host, uint port)
    {
        this.mHost = host;
        this.iPort = port;
    }

    /// <summary>
    /// 角色id
    /// </summary>
    /// <param name="uid"></param>
    public void SetUID(string uid)
    {
        this.iUid = uid;
    }

    /// <summary>
    /// 服务器id
    /// </summary>
    /// <param name="server"></param>
    public void SetServer(uint server)
    {
        this.iServer = server;
    }

    /// <summary>
    /// 设备ID
    /// </summary>
    /// <param name="did"></param>
    public void SetDevice(string did)
    {
        this.mDeviceId = did;
    }

    /// <summary>
    /// 操作系统名称
    /// </summary>
    /// <param name="os"></param>
    public void SetOSName(string os)
    {
        this.mOSName = os;
    }

    /// <summary>
    /// 操作系统版本
    /// </summary>
    /// <param name="osv"></param>
    public void SetOSVertion(string osv)
    {
        this.mOSVertion = osv;
    }

    public void SetMNO(string mno)
    {
        this.mMNO = mno;
    }

    public void SetNM(string nm)
    {
        this.mNM = nm;
    }

    /// <summary>
    /// 设备名称
    /// </summary>
    /// <param name="device"></param>
    public void SetDeviceName(string device)
    {
        this.mDeviceName = device;
    }

    public static void SetUIDStatic(string uid)
    {
        Instance("tymy").iUid = uid;
    }
    public static void SetServerStatic(uint server)
    {
        Instance("tymy").iServer = server;
    }
    public static void SetDeviceStatic(string did)
    {
        Instance("tymy").mDeviceId = did;
    }
    public static void SetOSNameStatic(string os)
    {
        Instance("tymy").mOSName = os;
    }
    public static void SetOSVertionStatic(string osv)
    {
        Instance("tymy").mOSVertion = osv;
    }
    public static void SetMNOStatic(string mno)
    {
        Instance("tymy").mMNO = mno;
    }
    public static void SetNMStatic(string nm)
    {
        Instance("tymy").mNM = nm;
    }
    public static void SetDeviceNameStatic(string device)
    {
        Instance("tymy").mDeviceName = device;
    }
    public static void SendLog(int errorCode, uint uid = 0, string delay = "0", string host = "", uint port = 0)
    {
        Instance("tymy").SendErrorCode(errorCode, uid, delay, host, port);
    }

    public void SendErrorCode(int errorCode, uint uid = 0, string delay = "0", string host = "", uint port = 0, Action callback = null)
    {
        this.mCallBack = callback;
        // A non-zero uid replaces the stored one. Zero keeps whatever SetUID stored earlier.
        iUid = uid != 0 ? uid.ToString() : iUid;
        UnicomProxyItem item = new UnicomProxyItem
        {
            mPostData = mInstance.PostData(errorCode, delay),
            iErrorCode = errorCode,
            mErrorData = delay
        };
        // Returns at once, while the request runs in the background.
        item.Run();
    }

    private string PostData(int iErrorCode, string mErrorData)
    {
        DateTime now = System.DateTime.Now;

        var sb = new StringBuilder();
        sb.AppendFormat("&server_id={0}", this.iServer);
        sb.AppendFormat("&uid={0}", this.iUid);
        // 14 digits, from year to second, formatted with the invariant culture.
        sb.AppendFormat("&log_time={0}", now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture));
        sb.AppendFormat("&code={0}", iErrorCode);
        sb.AppendFormat("&code_msg={0}", mErrorData);
        sb.AppendFormat("&did={0}", this.mDeviceId);
        sb.AppendFormat("&device_name={0}", this.mDeviceName);
        sb.AppendFormat("&game_version={0}", 0);
        sb.AppendFormat("&device={0}", "android");
        sb.AppendFormat("&os={0}", ("android"));
        sb.AppendFormat("&os_version={0}", this.mOSVertion);
        sb.AppendFormat("&Mno={0}", this.mMNO);
        sb.AppendFormat("&Nm={0}", this.mNM);
        return sb.ToString();
    }

    public class UnicomProxyItem
    {
        private string _postData;
        private bool isDNS;
        /// <summary>
        /// Timeout of 50000 ms for every request this item makes.
        /// </summary>
        private int timeout = 50000;
        /// <summary>
        /// DnsGet queries this URL to resolve the reporting host.
        /// </summary>
        private string mDNS = "http://119.29.29.29/d?dn=apm.example";
        private string mUrl = "http://apm.example/api/apm/YOUR_APM_APP_KEY";
        public string mPostData;
        public int iErrorCode;
        public string mErrorData;
        private HttpWebRequest mRequest;

        private delegate void Asyncdelegate(WebProxy proxy);

        private void Commit(WebProxy proxy = null)
        {
            var result = string.Empty;
            var ip = string.Empty;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(mUrl);
                request.Method = "POST";
                request.Timeout = timeout;
                request.ContentType = "application/x-www-form-urlencoded";
                // Sends the body at once instead of first waiting for a 100 Continue reply.
                request.ServicePoint.Expect100Continue = false;
                if (proxy != null)
                {
                    request.Proxy = proxy;
                }
                byte[] btBodys = Encoding.UTF8.GetBytes(mPostData);
                request.ContentLength = btBodys.Length;
                System.IO.Stream stream = request.GetRequestStream();
                stream.Write(btBodys, 0, btBodys.Length);
                stream.Close();
                var response = request.GetResponse();
                stream = response.GetResponseStream();
                var reader = new System.IO.StreamReader(stream);
                result = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                response.Close();
            }
            catch (WebException exception)
            {
                if (exception.Response != null)
                {
                    // Closing the error response frees its connection.
                    exception.Response.Close();
                }
                var info = string.Format("APM-DNS Status:{0} ", exception.Status);
                Debug.Log("<color=red>" + info + "</color>");

                // Only a name resolution failure on the first, direct attempt starts the fallback.
                // The proxy == null check limits it to one extra attempt.
                if (exception.Status.ToString().Equals("NameResolutionFailure") && proxy == null)
                {
                    isDNS = true;
                    ip = DnsGet("apm.example");

                    // "0" is DnsGet's failure marker, in which case the log is dropped.
                    if (!ip.Equals("0"))
                    {
                        Debug.Log("<color=red>APM-DNS IP: " + ip + "</color>");
                        // Using the resolved IP as an HTTP proxy on port 80 sends the same URL to
                        // that address, so the host name does not need to resolve locally.
                        WebProxy dnsProxy = new WebProxy(ip, 80);
                        Commit(dnsProxy);
                    }
                }
            }

            // result stays empty after any failure, so success is logged only when the server
            // replies exactly "1".
            if (result.Equals("1"))
            {
                Debug.Log("<color=red>APM commit success!</color>");
            }
        }

        private string DnsGet(string doMain)
        {
            string output = string.Empty;
            string[] ipArray = { };
            var uri = mDNS;
            const string pattern = @"((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)";
            var r = new System.Text.RegularExpressions.Regex(pattern);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "GET";
                request.Timeout = timeout;
                var response = request.GetResponse();
                var sr = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8);
                var responseContent = sr.ReadToEnd();
                ipArray = responseContent.Split(';');

                sr.Close();
                response.Close();
                // IsMatch is not anchored, so any entry that contains a dotted IPv4 address
                // passes, and the whole entry is returned.
                output = r.IsMatch(ipArray[0]) ? ipArray[0] : "0";
            }
            catch (Exception)
            {
                return "0";
            }

            return output;
        }

        private void PostAPMFail(string retip, string err_msg, int apmCode)
        {
            var newPostData = mPostData;
            // Swaps in apmCode and err_msg by string replacement. This works only while the body
            // still holds the original "&code=" and "&code_msg=" values.
            newPostData = newPostData.Replace("&code=" + iErrorCode, "&code=" + apmCode);
            newPostData = newPostData.Replace("&code_msg=" + mErrorData, "&code_msg=" + err_msg);

            var request = (HttpWebRequest)WebRequest.Create(mUrl);
            request.Proxy = new WebProxy(retip, 80);
            request.Method = "POST";
            request.Timeout = timeout;
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] btBodys = Encoding.UTF8.GetBytes(newPostData);
            request.ContentLength = btBodys.Length;
            System.IO.Stream stream = request.GetRequestStream();
            stream.Write(btBodys, 0, btBodys.Length);
            stream.Close();
        }

        public void Run()
        {
            isDNS = false;
            Asyncdelegate caller = new Asyncdelegate(this.Commit);
            // BeginInvoke runs Commit on a thread-pool thread with a null proxy, so the first
            // attempt is always direct.
            caller.BeginInvoke(null, null, caller);
        }
    }
}
