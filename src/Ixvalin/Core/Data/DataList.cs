using System;
using System.Collections.Generic;
using System.IO;
using IxvaLin.Core.Config;

namespace IxvaLin.Core.Data
{
    /// <summary>
    /// The target database: the data sets with their images, read from the database index (<c>database.xml</c>), one
    /// of the downloaded resources, in the download folder. <see cref="Instance"/> is read again when that file
    /// changes.
    /// </summary>
    [Serializable]
    public class DataList : List<DataSet>
    {
        private static DataList _instance;
        private static string _file;
        private static DateTime _loaded;

        public static DataList Instance
        {
            get
            {
                string file = Path.Combine(Configuration.Default.App.DownLoadDirectory, Configuration.Default.App.DatabaseIndex);
                DateTime written = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                if (_instance == null || file != _file || written != _loaded)
                {
                    _instance = Load(file);
                    _file = file;
                    _loaded = written;
                }

                return _instance;
            }
        }

        private static DataList Load(string file)
        {
            if (!File.Exists(file))
            {
                Debug.LogWarningFormat("{0} not found", file);
            }

            return ResourceList.Load<DataList>(file);
        }
    }

    /// <summary>
    /// A Vuforia data set of the database: its key (that of its resource), whether its targets only get the default
    /// handler (unique) rather than models, and its images.
    /// </summary>
    [Serializable]
    public class DataSet
    {
        public string key;
        public bool unique;
        public List<Image> images = new List<Image>();
    }

    /// <summary>
    /// A target of a data set: its id and key (the trackable's name), name and description (language keys), the
    /// key of its thumbnail resource, its model (directory and path under the download folder) and its size.
    /// </summary>
    [Serializable]
    public class Image
    {
        public int id;
        public string key;
        public string name;
        public string desc;
        public string thumbKey;
        public string directory;
        public string path;
        public float width;
        public float height;
        public float depth;
        public float scale = 1;
    }
}
