// Stand-in for the Unity engine's WWW: a real download over HTTP (through the proxy setting, as .NET's
// web clients go) or from a file URL, in the background. It reads no asset bundles: assetBundle is null.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Download appends chunks on its own thread to a buffer that size, bytes and text read under
    /// its lock; Dispose only makes the loop stop before its next chunk.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly MemoryStream received = new MemoryStream();
        volatile bool done;
        volatile bool disposed;
        volatile string failure;
        long length;

        public WWW(string url)
        {
            new Thread(() => Download(url)) { IsBackground = true }.Start();
        }

        void Download(string url)
        {
            try
            {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    length = response.ContentLength;
                    byte[] chunk = new byte[8192];
                    int count;
                    while (!disposed && (count = stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        lock (received)
                        {
                            received.Write(chunk, 0, count);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            done = true;
        }

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return failure; }
        }

        public float progress
        {
            get
            {
                if (done)
                {
                    return 1f;
                }
                return length > 0 ? (float)size / length : 0f;
            }
        }

        /// <summary>The bytes received so far.</summary>
        public int size
        {
            get
            {
                lock (received)
                {
                    return (int)received.Length;
                }
            }
        }

        public byte[] bytes
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public AssetBundle assetBundle
        {
            get { return null; }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset { get; private set; }

        /// <summary>
        /// Unload does nothing here; Unity's unloads the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class TextAsset : Object
    {
        /// <summary>
        /// bytes is never set here, so it stays null, unlike a loaded Unity TextAsset.
        /// </summary>
        public byte[] bytes { get; private set; }
    }
}
