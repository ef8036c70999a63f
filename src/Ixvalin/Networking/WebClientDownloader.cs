/*
 * Base for downloaders that use one WebClient. MoveNext starts the download on the first poll, and
 * progress events update length, received bytes and speed. Subclasses call OnDownloadCompleted
 * from their completion handler to retry or set the final state. The next MoveNext then calls
 * OnSynchronize, which marks Completed. RequestHeaders are copied onto every request the client
 * creates.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Ixvalin.Networking {
    [Obsolete]
    public abstract class WebClientDownloader : Downloader {
        protected WebClientDownloader(string url, uint retryTimes) : base(url, retryTimes) {
            Client = new WebClient();
            Client.DownloadProgressChanged += OnDownloadProgressChanged;
            Client.RequestCreated += ClientOnRequestCreated;
        }

        protected WebClient Client { get; private set; }

        public sealed override double CurrentSpeed { get; protected set; }
        public sealed override double PeekSpeed { get; protected set; }

        private DateTime LastReceivedTime { get; set; }

        protected virtual bool AdditiveProgress { get { return false; } }

        private void ClientOnRequestCreated(WebRequest request) {
            foreach (var key in RequestHeaders.AllKeys) {
                request.Headers.Set(key, RequestHeaders[key]);
            }
        }

        private void Prepare() {
            State = DownloadState.Running;
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args) {
            ContentLength = args.TotalBytesToReceive;
            var elapse = (DateTime.Now - LastReceivedTime).TotalSeconds;

            // Speed is the bytes since the last event divided by the seconds since then. With
            // ReceivedLength 1,000, BytesReceived 3,000 and 0.5 s elapsed, the non-additive branch
            // gives 4,000 bytes/s. AdditiveProgress treats each report as a new amount, and a zero
            // interval keeps the previous speed.
            if (AdditiveProgress) {
                ReceivedLength += args.BytesReceived;
                CurrentSpeed = elapse > 0 ? args.BytesReceived/elapse : CurrentSpeed;
            } else {
                CurrentSpeed = elapse > 0 ? (args.BytesReceived - ReceivedLength)/elapse : CurrentSpeed;
                ReceivedLength = args.BytesReceived;
            }

            PeekSpeed = Math.Max(PeekSpeed, CurrentSpeed);

            LastReceivedTime = DateTime.Now;
            State = DownloadState.Running;
        }

        protected bool OnDownloadCompleted(object sender, AsyncCompletedEventArgs args) {
            // A WebException that is not a cancellation restarts the whole download while
            // RetryTimes is above zero. It returns false so the caller ignores this result.
            if (args.Error is WebException && !args.Cancelled && RetryTimes > 0) {
                RetryTimes -= 1;
                Start();
                return false;
            }
            if (args.Cancelled) {
                State = DownloadState.Cancelled;
            } else if (args.Error != null) {
                OnException(args.Error);
            } else {
                State = DownloadState.AsyncCompleted;
            }

            return State == DownloadState.AsyncCompleted;
        }

        protected virtual void OnSynchronize() {
            State = DownloadState.Completed;
        }

        protected abstract void Start();

        public sealed override void Cancel() {
            Client.CancelAsync();
        }

        /// <summary>
        /// LastReceivedTime is set before Start so the first speed sample measures from the start.
        /// The return value relies on the order of DownloadState: any state before Completed keeps
        /// polling.
        /// </summary>
        protected sealed override bool MoveNext() {
            if (State == DownloadState.Unstarted) {
                Prepare();
                LastReceivedTime = DateTime.Now;
                Start();
            }

            if (State == DownloadState.AsyncCompleted) OnSynchronize();

            return State < DownloadState.Completed;
        }

        public sealed override void Dispose() {
            if (Disposed) return;

            try {
                if (Client.IsBusy) Client.CancelAsync();
                Client.Dispose();
            } finally {
                base.Dispose();
            }
        }
    }
}
