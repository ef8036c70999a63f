// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest with download/upload handlers over the background transport).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityStub;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public bool isDone { get; internal set; }
        public virtual byte[] data => m_Data;
        public virtual string text => m_Data == null ? null : WWW.Decode(m_Data);
        internal virtual void Complete(byte[] body) { m_Data = body; isDone = true; }
        public void Dispose() { }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler { }

    public partial class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public float progress { get; internal set; }
        public void Dispose() { }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    /// <summary>
    /// As in Unity 5.x, <see cref="error"/> is set only when no answer came (connection, timeout, abort); an HTTP error
    /// status is an answer: read <see cref="responseCode"/>.
    /// </summary>
    public partial class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HttpJob m_Job;
        private AsyncOperation m_Op;
        private bool m_Synced;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }

        public void SetRequestHeader(string name, string value)
        {
            if (m_Job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_RequestHeaders[name] = value;
        }

        public AsyncOperation Send()
        {
            if (m_Job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            string contentType = uploadHandler?.contentType;
            if (uploadHandler != null && contentType == null && !m_RequestHeaders.ContainsKey("Content-Type")) contentType = "application/octet-stream";
            m_Job = HttpJob.Start(method, url, uploadHandler?.data, contentType, m_RequestHeaders, timeout);
            m_Op = new AsyncOperation { m_Poll = () => isDone };
            return m_Op;
        }

        public bool isDone { get { Sync(); return m_Synced; } }

        /// <summary>Hands the finished exchange to the handlers (on the thread that looks first).</summary>
        private void Sync()
        {
            if (m_Synced || m_Job == null || !m_Job.Done) return;
            if (uploadHandler != null) uploadHandler.progress = 1f;
            if (m_Job.Error == null) downloadHandler?.Complete(m_Job.Body);
            m_Synced = true;
        }

        public string error { get { Sync(); return m_Synced ? m_Job.Error : null; } }
        public long responseCode { get { Sync(); return m_Synced ? m_Job.Code : -1; } }
        public float downloadProgress => m_Job == null ? -1 : m_Job.Progress;

        public void Abort() => m_Job?.Abort();
        public void Dispose()
        {
            if (m_Job != null && !m_Job.Done) m_Job.Abort();
        }
    }
}
