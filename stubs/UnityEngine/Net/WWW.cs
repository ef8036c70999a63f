// Stand-in for the Unity engine: WWW and WWWForm (legacy HTTP over the background transport).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityStub;

namespace UnityEngine
{
    /// <summary>Form fields; url-encoded, or multipart/form-data once binary data is added (as Unity does).</summary>
    public partial class WWWForm
    {
        private readonly List<(string Name, byte[] Data, string File, string Mime)> m_Fields = new List<(string, byte[], string, string)>();
        private bool m_Multipart;
        private readonly string m_Boundary = "----UnityStub" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_Fields.Add((fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"utf-8\""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (!m_Multipart)
                {
                    W(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.Data)))));
                    return ms.ToArray();
                }
                foreach (var f in m_Fields)
                {
                    W("--" + m_Boundary + "\r\n");
                    W("Content-Disposition: form-data; name=\"" + f.Name + "\"" + (f.File != null ? "; filename=\"" + f.File + "\"" : "") + "\r\n");
                    W("Content-Type: " + f.Mime + "\r\n\r\n");
                    ms.Write(f.Data, 0, f.Data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    /// <summary>GET, or POST with form/bytes; error is "code reason" on a non-2xx answer or the transport's message.</summary>
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpJob m_Job;
        private readonly string m_Url;
        private Dictionary<string, string> m_Headers;
        private AssetBundle m_Bundle;
        private bool m_Disposed;

        public WWW(string url) : this(url, null, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }
        private WWW(string url, byte[] postData, Dictionary<string, string> headers, object _)
        {
            m_Url = url;
            headers = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            string contentType = null;
            if (postData != null && !headers.TryGetValue("Content-Type", out contentType)) contentType = "application/x-www-form-urlencoded";
            headers.Remove("Content-Type");
            m_Job = HttpJob.Start(postData == null ? "GET" : "POST", url, postData, contentType, headers, 0);
        }

        public override bool keepWaiting => !isDone;
        public bool isDone => m_Job.Done;
        public string url => m_Url;
        public float progress => m_Job.Progress;

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_Job.Error != null) return m_Job.Error;
                if (m_Job.Code >= 200 && m_Job.Code < 300) return null;
                string reason = m_Job.StatusLine?.Split(new[] { ' ' }, 3).ElementAtOrDefault(2) ?? "";
                return (m_Job.Code + " " + reason).Trim();
            }
        }

        public byte[] bytes => isDone ? m_Job.Body : new byte[0];
        public string text => isDone ? Decode(m_Job.Body) : "";
        internal static string Decode(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }

        /// <summary>Upper-case names, as Unity's WWW gives them, plus "STATUS" holding the status line.</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                if (!isDone) return new Dictionary<string, string>();
                if (m_Headers != null) return m_Headers;
                var d = new Dictionary<string, string>();
                if (m_Job.StatusLine != null) d["STATUS"] = m_Job.StatusLine;
                foreach (var h in m_Job.Headers) d[h.Key.ToUpperInvariant()] = h.Value;
                return m_Headers = d;
            }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(m_Url.Split('?', '#')[0]) };
                if (isDone) t.LoadImage(m_Job.Body);
                return t;
            }
        }
        public AudioClip audioClip => GetAudioClip(false);
        public AudioClip GetAudioClip(bool threeD) => GetAudioClip(threeD, false);
        public AudioClip GetAudioClip(bool threeD, bool stream) => isDone ? AudioClip.FromBytes(Path.GetFileNameWithoutExtension(m_Url.Split('?', '#')[0]), m_Job.Body) : null;
        public AssetBundle assetBundle => m_Bundle ??= isDone && error == null ? AssetBundle.LoadFromMemory(m_Job.Body) : null;

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (!m_Job.Done) m_Job.Abort();
        }
    }
}
