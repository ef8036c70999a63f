/*
 * Downloads one URL to a file by fetching byte ranges in parallel into separate part files and
 * then merging them. MoveNext steps the header coroutine to its end and starts one WebClient per
 * segment, each writing to its own part file. Callbacks find their FileSegment through the index
 * passed as the async user state. Once every segment has completed, MoveNext steps Merge until it
 * ends and then sets Completed. Merge writes each part at its offset in the output file and
 * deletes the part after it is written.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;

namespace Ixvalin.Networking {
    [Obsolete]
    public sealed class SegmentedFileDownloader : Downloader {
        private readonly IEnumerator _prepare;
        private readonly IEnumerator _merge;

        public SegmentedFileDownloader(string url) : this(url, 1) {
        }

        public SegmentedFileDownloader(string url, string fileName) : this(url, fileName, 1) {
        }

        public SegmentedFileDownloader(string url, uint segments) : this(url, segments, 0) {
        }

        public SegmentedFileDownloader(string url, string fileName, uint segments) : this(url, fileName, segments, 0) {
        }

        /// <summary>
        /// Without a file name, the last path segment of the URL is used. A URL ending in
        /// /files/a.zip?x=1 gives a.zip, because LocalPath excludes the query.
        /// </summary>
        public SegmentedFileDownloader(string url, uint segments, uint retryTimes)
            : this(url, Path.GetFileName(new Uri(url).LocalPath), segments, retryTimes) {
        }

        public SegmentedFileDownloader(string url, string fileName, uint segments, uint retryTimes)
            : base(url, retryTimes) {
            FileName = fileName;

            segments = Math.Max(segments, 1);
            FileSegments = new FileSegment[segments];
            for (var i = 0; i < segments; i++)
                FileSegments[i] = new FileSegment(i, retryTimes, fileName + ".part" + (i + 1));

            Clients = new WebClient[segments];
            for (var i = 0; i < Clients.Length; i++) {
                var seg = FileSegments[i];
                Clients[i] = new WebClient();
                Clients[i].DownloadProgressChanged += OnSegmentProgressChanged;
                Clients[i].DownloadFileCompleted += OnSegmentCompleted;
                // Each handler captures its own segment; Dispose reads this flag and skips clients
                // that are already disposed.
                Clients[i].Disposed += (sender, args) => seg.Disposed = true;
                Clients[i].RequestCreated += request => {
                    foreach (var key in RequestHeaders.AllKeys) {
                        request.Headers.Set(key, RequestHeaders[key]);
                    }

                    // The range is recomputed at each request, retries included, from
                    // ContentLength at that moment, and the last segment also takes the remainder.
                    // With ContentLength 10 and 4 segments, chunk is 2 and tail is 2, which gives
                    // positions 0, 2, 4 and 6 and sizes 2, 2, 2 and 4. Merge later uses the
                    // Position and ChunkSize set here.
                    var chunk = ContentLength/FileSegments.Length;
                    var tail = ContentLength%FileSegments.Length;
                    seg.Position = seg.Index*chunk;
                    seg.ChunkSize = chunk + (seg.Index == Clients.Length - 1 ? tail : 0);

                    ((HttpWebRequest)request).AddRange(
                        (int)seg.Position,
                        (int)(seg.ChunkSize + seg.Position)
                        );
                };
            }

            _prepare = GetHeaders();
            // Both coroutines are only created here. Their bodies run when MoveNext first steps
            // them, so Merge sees the segment positions set by the requests.
            _merge = Merge();
        }

        private WebClient[] Clients { get; set; }
        private FileSegment[] FileSegments { get; set; }

        public string FileName { get; private set; }

        public override long ReceivedLength {
            get { return FileSegments.Sum(seg => seg.AvailableSize); }
        }

        private void OnSegmentCompleted(object sender, AsyncCompletedEventArgs args) {
            var index = (int)args.UserState;
            // A WebException on a request that was not cancelled restarts only this segment, into
            // the same part file, while its retry count is above zero.
            if (args.Error is WebException && !args.Cancelled && FileSegments[index].RetryTimes > 0) {
                FileSegments[index].RetryTimes -= 1;
                Start(index);
                return;
            }

            Clients[index].Dispose();
            if (args.Cancelled) {
                State = DownloadState.Cancelled;
            } else if (args.Error != null) {
                OnException(args.Error);
            } else {
                FileSegments[index].Completed = true;
                // This only marks the state; the merge is driven from MoveNext, not from this
                // callback.
                if (FileSegments.All(seg => seg.Completed)) State = DownloadState.AsyncCompleted;
            }
        }

        private void OnSegmentProgressChanged(object sender, DownloadProgressChangedEventArgs args) {
            var index = (int)args.UserState;
            FileSegments[index].AvailableSize = args.BytesReceived;
            State = DownloadState.Running;
        }

        private void Start() {
            try {
                // The index also serves as user state for every callback. If starting one client
                // throws, the clients after it are not started and OnException gets the error.
                for (var i = 0; i < Clients.Length; i++)
                    Clients[i].DownloadFileAsync(new Uri(Url), FileSegments[i].FileName, i);
            } catch (Exception e) {
                OnException(e);
            }
        }

        private void Start(int index) {
            try {
                Clients[index].DownloadFileAsync(new Uri(Url), FileSegments[index].FileName, index);
            } catch (Exception e) {
                OnException(e);
            }
        }

        public override void Cancel() {
            foreach (var client in Clients)
                client.CancelAsync();
        }

        /// <summary>
        /// Steps through the segments in array order and stops at the first failure. Each failure
        /// path closes the open streams before reporting. The read and write callbacks can only
        /// close the streams and report, so the loop checks State after each wait.
        /// </summary>
        private IEnumerator Merge() {
            FileStream output;
            try {
                output = new FileStream(FileName, FileMode.Create);
            } catch (Exception e) {
                OnException(e);
                yield break;
            }

            using (output) {
                foreach (var segment in FileSegments) {
                    FileStream input;
                    try {
                        input = new FileStream(segment.FileName, FileMode.Open);
                    } catch (Exception e) {
                        OnException(e);
                        yield break;
                    }

                    using (input) {
                        // The buffer is sized from the segment's ChunkSize and filled by a single
                        // BeginRead. The segment is passed as async state so the callback can
                        // clear IsReading.
                        var buffer = new byte[segment.ChunkSize];
                        segment.IsReading = true;
                        try {
                            input.BeginRead(buffer, 0, buffer.Length, ar => {
                                try {
                                    input.EndRead(ar);
                                    ((FileSegment)ar.AsyncState).IsReading = false;
                                } catch (Exception e) {
                                    input.Close();
                                    output.Close();
                                    OnException(e);
                                }
                            }, segment);
                        } catch (Exception e) {
                            input.Close();
                            output.Close();
                            OnException(e);
                            yield break;
                        }
                        while (segment.IsReading) yield return null;
                        // If the state is Error after the read, the merge ends without writing
                        // this segment.
                        if (State == DownloadState.Error) yield break;

                        segment.IsWritting = true;
                        try {
                            // Seeking to Position places the part at the offset of its range in
                            // the output file.
                            output.Position = segment.Position;
                            output.BeginWrite(buffer, 0, buffer.Length, ar => {
                                try {
                                    output.EndWrite(ar);
                                    ((FileSegment)ar.AsyncState).IsWritting = false;
                                } catch (Exception e) {
                                    input.Close();
                                    output.Close();
                                    OnException(e);
                                }
                            }, segment);
                        } catch (Exception e) {
                            input.Close();
                            output.Close();
                            OnException(e);
                            yield break;
                        }
                        while (segment.IsWritting) yield return null;
                        if (State == DownloadState.Error) yield break;
                    }

                    try {
                        // A part file is deleted only after its bytes are written, and a failed
                        // delete ends the merge.
                        File.Delete(segment.FileName);
                    } catch (Exception e) {
                        output.Close();
                        OnException(e);
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// In Unstarted it returns after each _prepare step and starts all clients when _prepare
        /// ends. In AsyncCompleted it returns true while Merge has steps left, and then sets
        /// Completed. States declared before Completed mean polling continues.
        /// </summary>
        protected override bool MoveNext() {
            if (State == DownloadState.Unstarted) {
                if (_prepare.MoveNext())
                    return true;
                State = DownloadState.Running;
                Start();
            }
            if (State == DownloadState.AsyncCompleted) {
                if (_merge.MoveNext())
                    return true;
                State = DownloadState.Completed;
            }

            return State < DownloadState.Completed;
        }

        /// <summary>
        /// Cancels busy clients, disposes those not yet disposed and deletes any part files that
        /// remain. The merged file is also deleted unless the state is Completed. The base cleanup
        /// runs even if this throws.
        /// </summary>
        public override void Dispose() {
            if (Disposed) return;
            try {
                for (var i = 0; i < Clients.Length; i++) {
                    if (Clients[i].IsBusy) Clients[i].CancelAsync();
                    if (!FileSegments[i].Disposed) Clients[i].Dispose();
                    if (File.Exists(FileSegments[i].FileName))
                        File.Delete(FileSegments[i].FileName);
                    if (State != DownloadState.Completed)
                        if (File.Exists(FileName))
                            File.Delete(FileName);
                }
            } finally {
                base.Dispose();
            }
        }
    }
}
