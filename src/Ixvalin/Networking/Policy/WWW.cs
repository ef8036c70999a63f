using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Ixvalin.Networking.Policy
{
    /// <summary>
    /// A download to wait on with yield return. With cache set, a url fetched once is kept in a
    /// file of the cache folder and later requests for it read that file instead of the network.
    /// </summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityEngine.WWW _www;
        private string _cacheFile;
        private float _progress = -1f;

        public event Action<float> ProgressChanged;

        /// <param name="url">Remote url, file:// url or local path (see ResolveUrl).</param>
        /// <param name="cache">Read from and store into the cache folder.</param>
        public WWW(string url, bool cache)
        {
            url = ResolveUrl(url);
            string file;
            if (cache && GetCacheUrl(url, out file))
            {
                _www = new UnityEngine.WWW(file);
            }
            else
            {
                _www = new UnityEngine.WWW(url);
                if (cache && !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    _cacheFile = CacheFile(url);
            }
        }

        /// <summary>
        /// Folder of the cached downloads, one file per url.
        /// </summary>
        public static string CachePath
        {
            get { return Path.Combine(Application.temporaryCachePath, "www"); }
        }

        /// <summary>
        /// True while the download runs. The first read after it ends stores a successful
        /// download in the cache.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                if (!_www.isDone)
                {
                    OnProgress(_www.progress);
                    return true;
                }
                if (_cacheFile != null)
                {
                    if (string.IsNullOrEmpty(_www.error))
                    {
                        Directory.CreateDirectory(CachePath);
                        var temp = _cacheFile + ".part";
                        File.WriteAllBytes(temp, _www.bytes);
                        if (File.Exists(_cacheFile))
                            File.Delete(_cacheFile);
                        File.Move(temp, _cacheFile);
                    }
                    _cacheFile = null;
                }
                OnProgress(1f);
                return false;
            }
        }

        public string error
        {
            get { return _www.error; }
        }

        public float progress
        {
            get { return _www.progress; }
        }

        public byte[] bytes
        {
            get { return _www.bytes; }
        }

        public Texture2D texture
        {
            get { return _www.texture; }
        }

        public AssetBundle assetBundle
        {
            get { return _www.assetBundle; }
        }

        public AudioClip audioClip
        {
            get { return _www.audioClip; }
        }

        public void Dispose()
        {
            _www.Dispose();
        }

        /// <summary>
        /// Gives the file:// url of the cached copy of url, and whether that copy exists.
        /// </summary>
        public static bool GetCacheUrl(string url, out string localFile)
        {
            var file = CacheFile(ResolveUrl(url));
            localFile = "file://" + file;
            return File.Exists(file);
        }

        /// <summary>
        /// Turns a file:// url into its path and a relative path into one under the app's
        /// persistent data folder; other paths are returned as they are.
        /// </summary>
        public static string ResolvePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return path.Substring(7);
            if (!path.Contains("://") && !Path.IsPathRooted(path))
                return Path.Combine(Application.persistentDataPath, path);
            return path;
        }

        /// <summary>
        /// Turns a local path, relative ones as ResolvePath does, into a file:// url; urls are
        /// returned as they are.
        /// </summary>
        public static string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Contains("://"))
                return url;
            return "file://" + Path.GetFullPath(ResolvePath(url));
        }

        private static string CacheFile(string url)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(url));
                var name = new StringBuilder();
                foreach (var b in hash)
                    name.Append(b.ToString("x2"));
                var path = url.Split('?', '#')[0];
                var extension = Path.GetExtension(path);
                if (extension.Length > 8)
                    extension = string.Empty;
                return Path.Combine(CachePath, name + extension);
            }
        }

        private void OnProgress(float value)
        {
            if (value == _progress)
                return;
            _progress = value;
            if (ProgressChanged != null)
                ProgressChanged(value);
        }
    }
}
