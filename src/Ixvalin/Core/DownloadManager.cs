namespace IxvaLin.Core
{
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Loads content from the downloaded asset bundles.
    /// </summary>
    public class DownloadManager : SingleInstance<DownloadManager>
    {
        /// <summary>
        /// Loads the first asset of type T from the bundle file at <paramref name="path"/>; a GameObject is
        /// instantiated into the scene. Null when the file is missing or holds no such asset.
        /// </summary>
        public T LoadAssetFromFile<T>(string path) where T : Object
        {
            if (!File.Exists(path))
            {
                Debug.LogWarningFormat("{0} not found", path);
                return null;
            }

            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            if (bundle == null)
            {
                return null;
            }

            try
            {
                T[] assets = bundle.LoadAllAssets<T>();
                if (assets.Length == 0)
                {
                    return null;
                }

                T asset = assets[0];
                return asset is GameObject ? Object.Instantiate(asset) : asset;
            }
            finally
            {
                bundle.Unload(false);
            }
        }
    }
}
