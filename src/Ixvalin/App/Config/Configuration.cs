/*
 * Holds app-wide settings with built-in default values, exposed as read-only properties. Default
 * lazily creates one shared instance on first access and passes the text of the "configuration"
 * asset in Resources to FromText. If that asset is missing, the instance keeps its defaults and a
 * warning is logged. Path properties resolve names against Application.persistentDataPath.
 * DataFolder creates its directory when read, ToAbsolute builds paths inside it, and
 * ClearDirectory deletes it with all its contents.
 */
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using UnityEngine;
using System.IO;

namespace IxvaLin.App.Config
{
    public sealed class Configuration : TextConfig
    {
        /// <summary>
        /// Cached instance built by Default; it stays null until the first access.
        /// </summary>
        private static Configuration _default = null;

        #region General Properties

        private string companyName = "IxvaLin";
        public string CompanyName { get { return companyName; } }

        private string productName = "IxvaLin";
        public string ProductName { get { return productName; } }

        private string version = string.Empty;
        public string Version { get { return version; } }

        private string bundleID = "com.ixvalin.eyesarapp";
        public string BundleID { get { return bundleID; } }

        private string vuforiaLicenseKey = "YOUR_VUFORIA_LICENSE_KEY";
        public string VuforiaLicenseKey { get { return vuforiaLicenseKey; } }

        private float disposeDelay = 1.5f;
        public float DisposeDelay { get { return disposeDelay; } }

        private string fileList = ".resources.arx";
        /// <summary>
        /// The full path is recomputed on every read, and the file itself is not created here.
        /// </summary>
        public string FileList { get { return Path.GetFullPath(Path.Combine(Application.persistentDataPath,fileList)); } }

        private string databseIndex = "database.xml";
        public string DatabaseIndex { get { return databseIndex; } }

        private string assetExtension = ".arb";
        public string AssetExtension { get { return assetExtension; } }

        private string collection = ".collection.db";
        public string Collection { get { return collection; } }

        private string weChatID = string.Empty;
        public string WeChatID { get { return weChatID; } }

        private string weiboID = string.Empty;
        public string WeiboID { get { return weiboID; } }

        private Language defaultLanguage = Language.English;
        public Language DefaultLanguage { get { return defaultLanguage; } }

        private string dataFolder = ".data";
        /// <summary>
        /// Every read checks the directory and creates it if it is absent, so callers always get a
        /// path that exists.
        /// </summary>
        public string DataFolder { get { return CheckDirectory(Path.GetFullPath(Path.Combine(Application.persistentDataPath, dataFolder))); } }

        #endregion

        private string fileListUrl = "http://www.ixvalin.example/content/eyesarapp/.resources.arx";
        public string FileListUrl { get { return fileListUrl; } }

        private string androidUrl = "http://www.ixvalin.example/content/eyesarapp/android/";
        public string UniversalUrl { get { return universalUrl; } }

        private string universalUrl = "http://www.ixvalin.example/content/eyesarapp/universal/";
        public string DataUrl { get { return androidUrl; } }

        private string crashReportUrl = "http://www.ixvalin.example/content/eyesarapp/crashreport";
        public string CrashReportUrl { get { return crashReportUrl; } }

        public Configuration()
        {
        }

        public static Configuration Default
        {
            get
            {
                // Creation happens on the first read, and later reads return the same object even
                // if loading the asset failed.
                if (_default == null)
                {
                    TextAsset text = Resources.Load<TextAsset>("configuration");
                    _default = new Configuration();
                    // The UnityEngine.Object bool conversion is false when Load found no asset.
                    if (text)
                    {
                        _default.FromText(text.text);
                    }else
                    {
                        // The instance is still stored with its defaults, so later accesses do not
                        // retry the load.
                        Debug.LogWarning("configuration file should stored at Resources folder");
                    }
                }
                return _default;
            }
        }

        public string ToAbsolute(string relative)
        {
            // For example, "a/b.arb" becomes persistentDataPath/.data/a/b.arb. Reading DataFolder
            // creates the folder first. An absolute relative argument replaces the base path
            // entirely.
            return Path.GetFullPath(Path.Combine(DataFolder, relative));
        }

        public string CheckDirectory(string dir)
        {
            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }

        internal void ClearDirectory()
        {
            // The path is built directly rather than through DataFolder, which would create the
            // directory only to delete it.
            string data = Path.GetFullPath(Path.Combine(Application.persistentDataPath, dataFolder));

            // The recursive delete removes all contents, and nothing happens if the folder does
            // not exist.
            if (Directory.Exists(data))
                Directory.Delete(data, true);
        }

    }
}
