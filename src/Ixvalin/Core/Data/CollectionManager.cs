/*
 * Keeps the user's favorite items in an in-memory list, loaded from an XML file when the singleton
 * is built and written back only when Save is called. Add, RemoveAll and Clear change the list
 * alone, so the file only changes when Save follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using IxvaLin.Core.Config;
using UnityEngine;

namespace IxvaLin.Core.Data
{
    /// <summary>
    /// The user's collection of images, kept in <c>App.Collection</c> under the persistent data path (XML).
    /// </summary>
    public class CollectionManager : SingleInstance<CollectionManager>, IEnumerable<FavoriteItem>
    {
        private readonly List<FavoriteItem> _items;

        public CollectionManager()
        {
            _items = new List<FavoriteItem>();
            if (!File.Exists(FilePath))
            {
                return;
            }

            // A file that fails to deserialize is logged and the list stays empty, so a broken
            // file gives an empty collection rather than an exception.
            try
            {
                using (StreamReader reader = new StreamReader(FilePath))
                {
                    _items = (List<FavoriteItem>)new XmlSerializer(typeof(List<FavoriteItem>)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                IxvaLin.Debug.LogException(e);
            }
        }

        private static string FilePath
        {
            // Recomputed on every access from the configured name, so the constructor and Save use
            // the same path as long as that setting does not change.
            get { return Path.Combine(Application.persistentDataPath, Configuration.Default.App.Collection); }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsInCollection(string item)
        {
            // Compares the item's ToString form: "cars/red" matches dataset cars with image red.
            return _items.Exists(x => x.ToString() == item);
        }

        public void Add(FavoriteItem item)
        {
            _items.Add(item);
        }

        public int RemoveAll(Predicate<FavoriteItem> match)
        {
            return _items.RemoveAll(match);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void Save()
        {
            using (StreamWriter writer = new StreamWriter(FilePath))
            {
                new XmlSerializer(typeof(List<FavoriteItem>)).Serialize(writer, _items);
            }
        }

        public IEnumerator<FavoriteItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
