// Stand-in for the Unity engine: the HTTP transport under WWW and UnityWebRequest (HttpClient on a background task; host rewrites; local files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityStub
{
    /// <summary>One HTTP exchange running in the background; the fields are complete once <see cref="Done"/> is set.</summary>
    internal sealed class HttpJob
    {
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true, UseCookies = false, AutomaticDecompression = System.Net.DecompressionMethods.All
        }) { Timeout = Timeout.InfiniteTimeSpan };

        private static readonly HashSet<string> ContentHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "Content-Type", "Content-Length", "Content-Encoding", "Content-Language", "Content-Disposition", "Content-MD5", "Content-Range", "Expires", "Last-Modified" };

        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private volatile bool m_Done;
        private volatile bool m_Aborted;
        public bool Done => m_Done;
        public long Code;
        public string Error;
        public string StatusLine;
        public byte[] Body = new byte[0];
        public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public long Received, Expected = -1;
        public bool Uploaded;

        public float Progress => m_Done ? 1f : Expected > 0 ? Math.Min(0.99f, (float)Received / Expected) : 0f;

        private static int s_InFlight;
        /// <summary>Exchanges not finished yet (the loop paces frames while any run, so simulated timeouts don't outrun the network).</summary>
        public static int InFlight => Volatile.Read(ref s_InFlight);

        public static HttpJob Start(string method, string url, byte[] body, string contentType, IEnumerable<KeyValuePair<string, string>> headers, int timeoutSeconds)
        {
            var job = new HttpJob();
            var hs = headers?.ToList() ?? new List<KeyValuePair<string, string>>();
            Interlocked.Increment(ref s_InFlight);
            Task.Run(() => job.Run(method, url, body, contentType, hs, timeoutSeconds));
            return job;
        }

        public void Abort()
        {
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        /// <summary>A "file://" URL or a plain absolute path names a local file.</summary>
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return Uri.UnescapeDataString(url.Substring(url.StartsWith("file:///", StringComparison.OrdinalIgnoreCase) && Path.DirectorySeparatorChar == '\\' ? 8 : 7));
            return Path.IsPathRooted(url) && !url.Contains("://") ? url : null;
        }

        /// <summary>A host named in Settings.Hosts goes to its address over plain http; the Host header keeps the name.</summary>
        internal static Uri Rewrite(Uri uri, out string host)
        {
            host = null;
            if ((uri.Scheme != "http" && uri.Scheme != "https") || !Settings.Hosts.TryGetValue(uri.Host, out string addr)) return uri;
            host = uri.Host;
            return new Uri("http://" + addr + uri.PathAndQuery);
        }

        private async Task Run(string method, string url, byte[] body, string contentType, List<KeyValuePair<string, string>> headers, int timeoutSeconds)
        {
            try
            {
                string local = LocalPath(url);
                if (local != null)
                {
                    if (!File.Exists(local)) { Error = "Cannot connect to destination host"; return; }
                    Body = await File.ReadAllBytesAsync(local);
                    Received = Expected = Body.Length;
                    Code = 200; StatusLine = "HTTP/1.1 200 OK";
                    return;
                }
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                {
                    Error = "Malformed URL"; return;
                }
                uri = Rewrite(uri, out string host);
                var msg = new HttpRequestMessage(new HttpMethod(method), uri);
                if (host != null) msg.Headers.Host = host;
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    if (contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (var h in headers)
                {
                    if (ContentHeaders.Contains(h.Key))
                    {
                        msg.Content ??= new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                    {
                        msg.Headers.Remove(h.Key);
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                if (timeoutSeconds > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                using HttpResponseMessage resp = await Client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token);
                Uploaded = true;
                Code = (int)resp.StatusCode;
                StatusLine = $"HTTP/{resp.Version.Major}.{resp.Version.Minor} {Code} {resp.ReasonPhrase}";
                foreach (var h in resp.Headers.Concat(resp.Content.Headers))
                    Headers.Add(new KeyValuePair<string, string>(h.Key, string.Join(", ", h.Value)));
                Expected = resp.Content.Headers.ContentLength ?? -1;
                using Stream s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token);
                var ms = new MemoryStream();
                var buf = new byte[81920];
                int n;
                while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
                {
                    ms.Write(buf, 0, n);
                    Interlocked.Add(ref Received, n);
                }
                Body = ms.ToArray();
            }
            catch (OperationCanceledException)
            {
                Error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException)
            {
                Error = "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                m_Done = true;
                Interlocked.Decrement(ref s_InFlight);
            }
        }
    }
}
