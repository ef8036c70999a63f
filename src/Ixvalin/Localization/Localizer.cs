using System.Collections.Generic;
using UnityEngine;

namespace Ixvalin.Localization
{
    /// <summary>
    /// Looks texts up in a language table, the text asset "lang/&lt;language&gt;" in Resources:
    /// "key=translation" lines (the key is the English text; "\n" in a translation is a new
    /// line). A key without an entry, or a language without a table, reads as the key itself.
    /// </summary>
    public sealed class Localizer
    {
        private static Localizer _default;
        private readonly Dictionary<string, string> _table = new Dictionary<string, string>();

        public Localizer(string language)
        {
            Language = language;
            var asset = Resources.Load<TextAsset>("lang/" + language);
            if (!asset)
                return;

            foreach (var line in asset.text.Split('\n'))
            {
                var split = line.IndexOf('=');
                if (split > 0 && line[0] != '#')
                    _table[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// The localizer of the device's language until another one is set.
        /// </summary>
        public static Localizer Default
        {
            get { return _default ?? (_default = new Localizer(Application.systemLanguage.ToString())); }
            set { _default = value; }
        }

        public string Language { get; private set; }

        public string this[string key]
        {
            get
            {
                string text;
                return key != null && _table.TryGetValue(key, out text) ? text : key;
            }
        }
    }
}
