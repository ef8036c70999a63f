/*
 * Reads the settings text once, on the first lookup, into a key/value table, and fills fields
 * marked with ConfigurableAttribute through reflection. Config visits the target's type, and its
 * base types when asked, and looks up each marked field's key with TryGetValue. It converts the
 * raw string with the converter registered for the field's exact type, or parses it as an enum.
 * The static constructor fills the converter table, and Register adds converters or replaces them.
 * Setting Source clears the cached table, so the next lookup reads the settings again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Ixvalin.ComponentModel.Configuration
{
    /// <summary>
    /// Fills [Configurable("key")] fields from the settings: plain "key=value" lines, with blank
    /// lines and lines starting with '#' skipped, read from the source. A key the settings lack
    /// leaves the field's initial value. Values are converted to the field's type: string, bool,
    /// int, float, Color ("r,g,b[,a]" in 0-1), Vector3 ("x,y,z") and any enum by member name.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// Keyed by exact type, so a field of a derived or nullable type finds no converter here.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, object>> Converters = new Dictionary<Type, Func<string, object>>();
        private static IConfigurationSourceProvider _source = new ResourceSource("settings");
        /// <summary>
        /// Null until the first TryGetValue. An empty table, from missing settings, is cached as
        /// well, so the asset is not loaded again until Source is set.
        /// </summary>
        private static Dictionary<string, string> _values;

        static ConfigurationManager()
        {
            Register(new Converter<string>(raw => raw));
            Register(new Converter<bool>(raw => bool.Parse(raw)));
            Register(new Converter<int>(raw => int.Parse(raw, CultureInfo.InvariantCulture)));
            Register(new Converter<float>(raw => float.Parse(raw, CultureInfo.InvariantCulture)));
            // For example, "1,0,0" gives opaque red with alpha 1. Fewer than three parts throws,
            // and Config catches and logs that.
            Register(new Converter<Color>(raw =>
            {
                var c = Floats(raw);
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
            }));
            Register(new Converter<Vector3>(raw =>
            {
                var v = Floats(raw);
                return new Vector3(v[0], v[1], v[2]);
            }));
        }

        /// <summary>
        /// Where the settings text comes from; setting another source drops the values read so far.
        /// </summary>
        public static IConfigurationSourceProvider Source
        {
            get { return _source; }
            set
            {
                _source = value;
                _values = null;
            }
        }

        public static void Register<T>(IConfigurationConverter<T> converter)
        {
            // Wraps the typed converter in an untyped delegate. Registering another converter for
            // the same T replaces the earlier one, built-in converters included.
            Converters[typeof(T)] = raw => converter.Convert(raw);
        }

        public static bool TryGetValue(string key, out string raw)
        {
            // A null Source also ends in an empty table after Parse logs a warning.
            if (_values == null)
                _values = Parse(_source == null ? null : _source.ConfigSource);
            return _values.TryGetValue(key, out raw);
        }

        /// <summary>
        /// Fills the target's [Configurable] fields, those declared by its base classes too when
        /// includeBaseTypes is set.
        /// </summary>
        public static void Config(object target, bool includeBaseTypes)
        {
            // The loop stops at MonoBehaviour or object, so Unity's own base classes are never
            // scanned. When includeBaseTypes is false, it runs once, for the runtime type only.
            for (var type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = includeBaseTypes ? type.BaseType : null)
            {
                // DeclaredOnly, used together with the walk up the base types, reaches private
                // fields declared by base classes.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = (ConfigurableAttribute)Attribute.GetCustomAttribute(field, typeof(ConfigurableAttribute));
                    string raw;
                    if (attribute == null || !TryGetValue(attribute.Key, out raw))
                        continue;

                    try
                    {
                        // A failed conversion logs a warning and leaves this field unchanged, and
                        // the remaining fields are still filled.
                        field.SetValue(target, Convert(raw, field.FieldType));
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning(string.Format("Configuration: \"{0}\" = \"{1}\" is no {2}: {3}", attribute.Key, raw, field.FieldType.Name, e.Message));
                    }
                }
            }
        }

        private static object Convert(string raw, Type type)
        {
            Func<string, object> converter;
            if (Converters.TryGetValue(type, out converter))
                return converter(raw);
            if (type.IsEnum)
                return Enum.Parse(type, raw, true);

            throw new NotSupportedException("no converter");
        }

        private static float[] Floats(string raw)
        {
            // Each part is trimmed, so "1, 0.5, 0" parses. The invariant culture makes '.' the
            // decimal separator.
            return Array.ConvertAll(raw.Split(','), part => float.Parse(part.Trim(), CultureInfo.InvariantCulture));
        }

        private static Dictionary<string, string> Parse(string text)
        {
            var values = new Dictionary<string, string>();
            if (text == null)
            {
                Debug.LogWarning("Configuration: no settings found");
                return values;
            }

            // Trim later removes the '\r' that CRLF line endings leave behind.
            foreach (var line in text.Split('\n'))
            {
                var trimmed = line.Trim();
                var split = trimmed.IndexOf('=');
                if (trimmed.Length == 0 || trimmed[0] == '#' || split < 0)
                    continue;

                // Only the first '=' splits the line, so "a=b=c" stores "b=c" under key "a". A
                // repeated key keeps its last value.
                values[trimmed.Substring(0, split).Trim()] = trimmed.Substring(split + 1).Trim();
            }

            return values;
        }

        private sealed class Converter<T> : IConfigurationConverter<T>
        {
            private readonly Func<string, T> _convert;

            public Converter(Func<string, T> convert)
            {
                _convert = convert;
            }

            public T Convert(string raw)
            {
                return _convert(raw);
            }
        }

        /// <summary>
        /// The settings text asset shipped in Resources.
        /// </summary>
        public sealed class ResourceSource : IConfigurationSourceProvider
        {
            private readonly string _path;

            public ResourceSource(string path)
            {
                _path = path;
            }

            public string ConfigSource
            {
                get
                {
                    var asset = Resources.Load<TextAsset>(_path);
                    return asset ? asset.text : null;
                }
            }
        }
    }
}
