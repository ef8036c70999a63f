using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using IxvaLin.Core.Config;

namespace IxvaLin.Core.Data
{
    /// <summary>
    /// A list of resources as the server and the local list file hold it (XML). <see cref="Instance"/> is the local
    /// list: read from <c>App.ResourceFileName</c> on first use of that file (empty when there is none yet), updated as resources
    /// are downloaded and written back by the data updater.
    /// </summary>
    [Serializable]
    public class ResourceList : List<Resource>
    {
        private static ResourceList _instance;
        private static string _file;

        public static ResourceList Instance
        {
            get
            {
                string file = Configuration.Default.App.ResourceFileName;
                if (_instance == null || file != _file)
                {
                    _instance = Load<ResourceList>(file);
                    _file = file;
                }

                return _instance;
            }
        }

        /// <summary>Reads an XML list file; a missing or broken file gives an empty list (the error is logged).</summary>
        internal static T Load<T>(string file) where T : new()
        {
            if (!File.Exists(file))
            {
                return new T();
            }

            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0} contains error content", file);
                Debug.LogException(e);
                return new T();
            }
        }
    }
}
