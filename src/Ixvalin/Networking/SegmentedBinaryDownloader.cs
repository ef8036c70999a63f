/*
 * Downloads one URL into a byte array by splitting it into byte ranges that are fetched in
 * parallel, one WebClient per segment. MoveNext first steps the header coroutine to its end and
 * then starts every client. Each client's callbacks update the BinarySegment picked by the segment
 * index, which is passed as the async user state. Once the state is AsyncCompleted, the next
 * MoveNext copies the parts into Data at their positions, calls OnSynchronize and sets Completed.
 * Clients and BinarySegments are parallel arrays that share one index.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;

namespace Ixvalin.Networking {
    [Obsolete]
    public class SegmentedBinaryDownloader : Downloader {
        private readonly IEnumerator _prepare;

        public SegmentedBinaryDownloader(string url) : this(url, 1) {
        }

        public SegmentedBinaryDownloader(string url, uint segments) : this(url, segments, 0) {
        }

        public SegmentedBinaryDownloader(string url, uint segments, uint retryTimes) : base(url, retryTimes) {
            // A segment count of zero is raised to one, so there is always at least one client and
            // one segment.
            segments = Math.Max(segments, 1);
            BinarySegments = new BinarySegment[segments];
            for (var i = 0; i < segments; i++) BinarySegments[i] = new BinarySegment(i, retryTimes);

            Clients = new WebClient[segments];
            for (var i = 0; i < Clients.Length; i++) {
                var seg = BinarySegments[i];
                Clients[i] = new WebClient();
                Clients[i].DownloadProgressChanged += OnSegmentProgressChanged;
                Clients[i].DownloadDataCompleted += OnSegmentCompleted;
                // seg is captured per iteration, so each handler marks its own segment; Dispose
                // reads this flag to skip clients that are already disposed.
                Clients[i].Disposed += (sender, args) => seg.Disposed = true;
                Clients[i].RequestCreated += request => {
                    foreach (var key in RequestHeaders.AllKeys) {
                        request.Headers.Set(key, RequestHeaders[key]);
                    }

                    // Ranges are computed each time a request is created, retries included, from
                    // ContentLength at that moment, and the last segment also takes the remainder.
                    // With ContentLength 10 and 3 segments, chunk is 3 and tail is 1, which gives
                    // positions 0, 3 and 6 and sizes 3, 3 and 4.
                    var chunk = ContentLength/BinarySegments.Length;
                    var tail = ContentLength%BinarySegments.Length;
                    seg.Position = seg.Index*chunk;
                    seg.ChunkSize = chunk + (seg.Index == Clients.Length - 1 ? tail : 0);

                    ((HttpWebRequest)request).AddRange(
                        (int)seg.Position,
                        (int)(seg.ChunkSize + seg.Position)
                        );
                };
            }

            _prepare = GetHeaders();
        }

        protected WebClient[] Clients { get; private set; }
        protected BinarySegment[] BinarySegments { get; private set; }

        public byte[] Data { get; private set; }

        public sealed override long ReceivedLength {
            get { return BinarySegments.Sum(seg => seg.AvailableSize); }
        }

        private void OnSegmentCompleted(object sender, DownloadDataCompletedEventArgs args) {
            var index = (int)args.UserState;
            // A WebException on a request that was not cancelled restarts only this segment, on
            // the same client, while its retry count is above zero.
            if (args.Error is WebException && !args.Cancelled && BinarySegments[index].RetryTimes > 0) {
                BinarySegments[index].RetryTimes--;
                Start(index);
                return;
            }
            Clients[index].Dispose();

            if (args.Cancelled) {
                State = DownloadState.Cancelled;
            } else if (args.Error != null) {
                OnException(args.Error);
            } else {
                BinarySegments[index].Data = args.Result;
                BinarySegments[index].Completed = true;
                // This only signals completion; the parts are assembled later by Complete, which
                // MoveNext calls.
                if (BinarySegments.All(seg => seg.Completed)) State = DownloadState.AsyncCompleted;
            }
        }

        private void OnSegmentProgressChanged(object sender, DownloadProgressChangedEventArgs args) {
            var index = (int)args.UserState;
            // BytesReceived is assigned, not added, because it is cumulative for this segment's request.
            BinarySegments[index].AvailableSize = args.BytesReceived;

            State = DownloadState.Running;
        }

        private void Start() {
            try {
                for (var i = 0; i < Clients.Length; i++)
                    Clients[i].DownloadDataAsync(new Uri(Url), i);
            } catch (Exception e) {
                OnException(e);
            }
        }

        private void Start(int index) {
            try {
                Clients[index].DownloadDataAsync(new Uri(Url), index);
            } catch (Exception e) {
                OnException(e);
            }
        }

        public sealed override void Cancel() {
            foreach (var client in Clients)
                client.CancelAsync();
        }

        protected virtual void OnSynchronize() { }

        private void Complete() {
            try {
                Data = new byte[ContentLength];
                // Each segment's Data is copied to its Position in a buffer of ContentLength
                // bytes. OnSynchronize runs after this assembly and before the state turns
                // Completed, so overrides see the full Data.
                foreach (var segment in BinarySegments) segment.Data.CopyTo(Data, segment.Position);
                OnSynchronize();
                State = DownloadState.Completed;
            } catch (Exception e) {
                OnException(e);
            }
        }

        /// <summary>
        /// Returns true while polling should continue. In Unstarted it returns after each _prepare
        /// step, and when _prepare ends it starts every client in the same call. The result relies
        /// on the order of DownloadState: any state declared before Completed keeps polling.
        /// </summary>
        protected sealed override bool MoveNext() {
            if (State == DownloadState.Unstarted) {
                if (_prepare.MoveNext())
                    return true;
                State = DownloadState.Running;
                Start();
            }
            if (State == DownloadState.AsyncCompleted) Complete();

            return State < DownloadState.Completed;
        }

        public sealed override void Dispose() {
            if (Disposed) return;
            try {
                for (var i = 0; i < Clients.Length; i++) {
                    if (Clients[i].IsBusy) Clients[i].CancelAsync();
                    if (!BinarySegments[i].Disposed) Clients[i].Dispose();
                }
            } finally {
                base.Dispose();
            }
        }
    }
}
