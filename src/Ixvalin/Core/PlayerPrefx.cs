/*
 * Reads and writes typed preferences stored as strings in Unity's PlayerPrefs.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace IxvaLin.Core
{
    /// <summary>
    /// Typed values kept in <see cref="PlayerPrefs"/> as text (enums by name, numbers in invariant form).
    /// </summary>
    public static class PlayerPrefx
    {
        public static T GetValue<T>(string key, T defaultValue)
        {
            // A missing key, or a stored string that cannot be parsed as T, yields defaultValue.
            if (!PlayerPrefs.HasKey(key))
            {
                return defaultValue;
            }

            string text = PlayerPrefs.GetString(key);
            try
            {
                // Enums parse by member name and other types go through Convert in invariant
                // culture, so SetValue("vol", 0.5f) stores "0.5" on any device and reads back as
                // 0.5f.
                return typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarningFormat("Preference {0} unreadable ({1}): {2}", key, text, e.Message);
                return defaultValue;
            }
        }

        public static void SetValue<T>(string key, T value)
        {
            PlayerPrefs.SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
