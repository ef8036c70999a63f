/*
 * Downloads a URL as a string using the single-client polling of WebClientDownloader. It decodes
 * with the given encoding, or UTF-8 when none is given.
 */
using System;
using System.Net;
using System.Text;

namespace Ixvalin.Networking {
    [Obsolete]
    public sealed class StringDownloader : WebClientDownloader {
        public StringDownloader(string url) : this(url, Encoding.UTF8) {
        }

        public StringDownloader(string url, uint retryTimes) : this(url, Encoding.UTF8, retryTimes) {
        }

        public StringDownloader(string url, Encoding encoding) : this(url, encoding, 0) {
        }

        public StringDownloader(string url, Encoding encoding, uint retryTimes) : base(url, retryTimes) {
            Encoding = encoding;
            Client.Encoding = encoding;
            Client.DownloadStringCompleted += OnDownloadStringCompleted;
        }

        public string Data { get; private set; }
        public Encoding Encoding { get; private set; }

        private void OnDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs args) {
            // Data is set only when the base handler reports success; after a retry or a failure
            // it stays unset.
            if (OnDownloadCompleted(sender, args)) Data = args.Result;
        }

        protected override void Start() {
            try {
                Client.DownloadStringAsync(new Uri(Url));
            } catch (Exception e) {
                OnException(e);
            }
        }
    }
}
