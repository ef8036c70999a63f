/*
 * Downloads a URL as bytes from inside a polling loop. The Download coroutine is created in the
 * constructor but only runs when it is stepped, through MoveNext or IsBusy. It gets length and
 * type from AsyncRequest.Head and splits the content into ranged binary requests. It then polls
 * those requests with per-segment retries, joins the parts and passes the bytes to
 * OnDownloadComplete, which subclasses override.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using UnityEngine;

namespace Ixvalin.Networking {
    public class UnityRequest : IDisposable, IEnumerator, IRequest {
        protected readonly IEnumerator handler;

        protected UnityRequest(string url) {
            Uri = new Uri(url);
            handler = Download();
        }

        #region Implementation of IEnumerator

        bool IEnumerator.MoveNext() {
            return handler.MoveNext();
        }

        void IEnumerator.Reset() {
            Error = null;
            Data = null;
            handler.Reset();
        }

        object IEnumerator.Current {
            get { return handler.Current; }
        }

        #endregion

        #region Implementation of IRequest

        WebHeaderCollection IRequest.Headers { get { throw new NotSupportedException(); } }

        #endregion

        public WebException Error { get; protected set; }
        public Uri Uri { get; private set; }
        public long ContentLength { get; private set; }
        public string ContentType { get; private set; }
        public ICredentials Credentials { get; set; }
        public int TimeOut { get; set; }
        public long ReceivedLength { get; private set; }
        public byte[] Data { get; private set; }
        public int RetryTimes { get; set; }
        public int Segments { get; set; }

        public float Progress {
            get { return ContentLength > 0 ? (1.0f*ReceivedLength/ContentLength) : 0.0f; }
        }

        /// <summary>
        /// Each read steps the download once, and it stays true until the download has finished.
        /// </summary>
        public bool IsBusy {
            get { return handler.MoveNext(); }
        }

        private IEnumerator Download() {
            // Fetch content length from head request.
            using (var head = AsyncRequest.Head(Uri.OriginalString)) {
                // Credentials and TimeOut are read when the coroutine first runs, so values set
                // after construction but before the first step still apply.
                if (Credentials != null)
                    head.Credentials = Credentials;
                if (TimeOut > 0)
                    head.TimeOut = TimeOut;

                while (head.IsBusy) yield return null;

                // A failed head request ends the download with its error.
                if (head.Error != null) {
                    Error = head.Error;
                    yield break;
                }
                ContentLength = head.ContentLength;
                ContentType = head.ContentType;
            }

            // Divide the content to n chunks for multi segmented download.
            Segments = ContentLength < 2 << 20 ? 1 : Math.Max(Segments, 1);
            // Content under 2 << 20 bytes (2,097,152) uses one segment, and Segments is
            // overwritten with the count used. For 5,000,000 bytes in 3 segments, chunk is
            // 1,666,666 and tail is 2, so the last range starts at 3,333,332 and is 1,666,668
            // long.
            var chunk = ContentLength/Segments;
            var tail = ContentLength%Segments;

            var requests = new IBinaryRequest[Segments];
            // Each segment has its own retry budget, which starts at RetryTimes.
            var trys = Enumerable.Repeat(RetryTimes, Segments).ToArray();
            for (var i = 0; i < Segments; i++) {
                var position = i*chunk;
                var length = chunk + (i == Segments - 1 ? tail : 0);

                requests[i] = AsyncRequest.GetBinary(Uri.OriginalString);
                if (Credentials != null) requests[i].Credentials = Credentials;
                if (TimeOut > 0) requests[i].TimeOut = TimeOut;
                requests[i].AddRange((int)position, (int)(length + position));
            }

            // Multi segmented download.
            var busy = true;
            while (busy) {
                var received = 0L;
                busy = false;
                for (var i = 0; i < requests.Length; i++) {
                    var request = requests[i];

                    if (request.IsBusy) {
                        busy = true;
                    } else if (request.Error != null) {
                        // A failed segment is reset and polled again while its budget lasts; once
                        // the budget runs out, its error ends the whole download.
                        if(trys[i] > 0) {
                            trys[i]--;
                            ((IEnumerator)request).Reset();
                            busy = true;
                        }
                        else {
                            Error = request.Error;
                            yield break;
                        }
                    }
                    received += request.ReceivedLength;
                }
                // Progress is rebuilt from every segment's ReceivedLength on each pass.
                ReceivedLength = received;
                yield return null;
            }

            // Combine all chunks together.
            var data = new byte[ContentLength];
            for (var i = 0; i < Segments; i++) {
                var position = i*chunk;
                requests[i].Response.CopyTo(data, position);
            }

            var complete = OnDownloadComplete(data);

            while (complete.MoveNext()) yield return null;
        }

        /// <summary>
        /// The default keeps the bytes as Data. Overrides run inside the download coroutine and may
        /// yield across several polls.
        /// </summary>
        protected virtual IEnumerator OnDownloadComplete(byte[] data) {
            Data = data;
            yield break;
        }

        public void Dispose() {
        }

        public static UnityRequest Download(string url) {
            return new UnityRequest(url);
        }
    }
}
