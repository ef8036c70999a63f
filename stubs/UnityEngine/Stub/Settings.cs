// Stand-in for the Unity engine: the stand-in's own settings (data folder, host rewrites, device identity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

namespace UnityStub
{
    /// <summary>Settings of the Unity stand-in: from the environment (STUB_DATA, STUB_HOSTS) or set from code.</summary>
    public static class Settings
    {
        private static string s_Data;
        private static Dictionary<string, string> s_Hosts;

        /// <summary>Folder under which persistentDataPath ("files"), temporaryCachePath ("cache") etc. live.</summary>
        public static string Data
        {
            get => s_Data ??= Environment.GetEnvironmentVariable("STUB_DATA") is string s && s.Length > 0
                ? Path.GetFullPath(s) : Path.Combine(Path.GetTempPath(), "ixvalin-stub");
            set => s_Data = value;
        }

        /// <summary>
        /// Host name → "127.0.0.1:port": HTTP to that host goes to this address over plain http, through the engine's
        /// WWW/UnityWebRequest and through System.Net's WebRequest/WebClient alike.
        /// </summary>
        public static Dictionary<string, string> Hosts
        {
            get => s_Hosts ?? (Hosts = ParseHosts(Environment.GetEnvironmentVariable("STUB_HOSTS")));
            set
            {
                s_Hosts = value ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string host in s_Hosts.Keys)
                {
                    WebRequest.RegisterPrefix("http://" + host + "/", Redirect.Instance);
                    WebRequest.RegisterPrefix("https://" + host + "/", Redirect.Instance);
                }
            }
        }

        private sealed class Redirect : IWebRequestCreate
        {
            public static readonly Redirect Instance = new Redirect();

            public WebRequest Create(Uri uri)
            {
                HttpWebRequest request = WebRequest.CreateHttp(HttpJob.Rewrite(uri, out string host));
                if (host != null) request.Host = host;
                return request;
            }
        }

        /// <summary>Parses "host=127.0.0.1:port;host2=…".</summary>
        public static Dictionary<string, string> ParseHosts(string spec)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in (spec ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) d[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }
            return d;
        }

        public static string DeviceId { get; set; } = "stub-" + Environment.MachineName.ToLowerInvariant();
        public static string Version { get; set; } = "1.0";
        public static string BundleIdentifier { get; set; } = "com.example.ar";
        public static SystemLanguage Language { get; set; } = SystemLanguage.ChineseSimplified;
    }
}
