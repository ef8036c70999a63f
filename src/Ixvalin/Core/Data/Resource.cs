using System;

namespace IxvaLin.Core.Data
{
    /// <summary>
    /// A file of the app's content: its key, its path relative to the data folder and to the server's folder, its
    /// hash, whether the app needs it, and whether it comes from the universal folder rather than the platform's.
    /// </summary>
    [Serializable]
    public class Resource
    {
        public string key;
        public string path;
        public string hash;
        public bool required;
        public bool universal;
    }
}
