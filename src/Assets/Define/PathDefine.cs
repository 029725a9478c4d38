/*
 * Turns the configured CDN base URL into its host name and resolves that host to an IP address,
 * which the loading screens show in their messages. The local and streaming paths are read from
 * Unity when the class is first initialised. mCDNPath has no value here and must be assigned
 * before either helper is called.
 */
using UnityEngine;
using System;
using System.Net;

namespace Assets.Define
{
    /// <summary>
    /// 路径定义
    /// </summary>
    public class PathDefine
    {
        //路径保存目录
        public static string mLocalPath = Application.persistentDataPath;

        public static string mStreamingPath = Application.streamingAssetsPath;

        public static string mCDNPath;

        public static string GetCDNName()
        {
            if (string.IsNullOrEmpty(PathDefine.mCDNPath))
            {
                return string.Empty;
            }
            int index = PathDefine.mCDNPath.IndexOf("//");
            if (index == -1)
            {
                return string.Empty;
            }
            if (index + 2 >= PathDefine.mCDNPath.Length)
            {
                return string.Empty;
            }
            string name = PathDefine.mCDNPath.Substring(index + 2);
            index = name.IndexOf("/");
            if (index == -1)
            {
                return string.Empty;
            }
            name = name.Substring(0, index);
            return name;
        }

        public static string GetCDNIP()
        {
            string name = PathDefine.GetCDNName();

            try
            {
                // A failed lookup, an empty name or an empty address list all throw inside the
                // try, so the caller gets a message string instead of an IP.
                IPHostEntry hostEntry = Dns.GetHostByName(name);
                IPAddress[] ipAddress = hostEntry.AddressList;
                return ipAddress[0].ToString();
            }
            catch (Exception)
            {
                return "找不到指定的Host:" + name;
            }
        }
    }

}
