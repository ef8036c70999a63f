/*
 * Static accessors over PlayerPrefx for user settings: auto-update, auto-dispose, sound,
 * help-improve, a version string and a Language. Each property reads and writes under its own
 * fixed key. A getter returns its listed default when nothing is stored: true, false, true, true,
 * an empty string, and the configured default language. Save forwards to PlayerPrefx.Save.
 */
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using UnityEngine;
using Vuforia;
using System;

namespace IxvaLin.App
{
    public static class Preference
    {
        public static bool EnableAutoUpdate
        {
            // These keys must stay the same between releases; if one changes, values saved under
            // the old key are no longer read and the getter falls back to its default.
            get { return PlayerPrefx.GetValue<bool>("A62C9766-1479-4901-97E2-C3C25E685E90", true); }
            set { PlayerPrefx.SetValue("A62C9766-1479-4901-97E2-C3C25E685E90", value); }
        }

        public static bool EnableAutoDispose
        {
            get { return PlayerPrefx.GetValue<bool>("1DBCD6A4-A0AB-4381-80F9-5A9125F4CE93", false); }
            set { PlayerPrefx.SetValue("1DBCD6A4-A0AB-4381-80F9-5A9125F4CE93", value); }
        }

        public static bool EnableSound
        {
            get { return PlayerPrefx.GetValue<bool>("DB04FACE-6CFF-48D2-A1CA-60EC1264FBE3", true); }
            set { PlayerPrefx.SetValue("DB04FACE-6CFF-48D2-A1CA-60EC1264FBE3", value); }
        }      
        
        public static bool EnableHelpImprove
        {
            get { return PlayerPrefx.GetValue<bool>("7F9AFB04-9B3B-48C1-9E7F-F91CABDA90FB", true); }
            set { PlayerPrefx.SetValue("7F9AFB04-9B3B-48C1-9E7F-F91CABDA90FB", value); }
        }      
        
        public static string Version
        {
            get { return PlayerPrefx.GetValue<string>("0EF85A40-DB0B-4637-9451-01D055172FE0", string.Empty); }
            set { PlayerPrefx.SetValue("0EF85A40-DB0B-4637-9451-01D055172FE0", value); }
        }

        /// <summary>
        /// The default is read from Configuration each time the getter runs, and a stored value
        /// always takes precedence over it.
        /// </summary>
        public static Language Language
        {
            get { return PlayerPrefx.GetValue("EF4DFD7F-2ADB-4365-9E39-A8FD5DDB2CD7", Configuration.Default.App.DefaultLanguage); }
            set { PlayerPrefx.SetValue("EF4DFD7F-2ADB-4365-9E39-A8FD5DDB2CD7", value); }
        }

        public static void Save()
        {
            PlayerPrefx.Save();
        }
    }
}
