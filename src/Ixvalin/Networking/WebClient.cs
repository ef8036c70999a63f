/*
 * Extends System.Net.WebClient so its async operations can be polled and its requests and
 * responses observed. GetWebRequest and both GetWebResponse overrides raise RequestCreated and
 * ResponseReceived, so callers can edit headers or ranges before a request goes out. Each
 * completion override runs the base handler, keeps the result unless the operation failed or was
 * cancelled, and then records the outcome. MoveNext returns true until that happens, so the client
 * can be yielded on in a coroutine.
 */
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Ixvalin.Networking {
    [System.Obsolete]
    public sealed class WebClient : System.Net.WebClient, IEnumerator {
        public event WebClientRequestDelegate RequestCreated;
        public event WebClientResponseDelegate ResponseReceived;
        
        #region IEnumerator

        bool IEnumerator.MoveNext() {
            // Completed is only ever set to true, so once any operation has completed, MoveNext
            // keeps returning false.
            return !Completed;
        }

        void IEnumerator.Reset() { }
        object IEnumerator.Current { get { return null; } }

        #endregion

        public bool Completed { get; private set; }
        public System.Exception Exception { get; private set; }
        public bool Cancelled { get; private set; }
        /// <summary>
        /// Holds the string, bytes or stream from the last successful operation, or null after a
        /// failure or cancellation.
        /// </summary>
        public object Result { get; private set; }

        protected override WebRequest GetWebRequest(System.Uri address) {
            var request = base.GetWebRequest(address);
            // Handlers run before the request is returned, so their changes are on the request the
            // base class then uses.
            OnRequestCreated(request);
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request, System.IAsyncResult result) {
            var response = base.GetWebResponse(request, result);
            OnResponseReceived(response);
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request) {
            var response = base.GetWebResponse(request);
            OnResponseReceived(response);
            return response;
        }

        protected override void OnUploadStringCompleted(UploadStringCompletedEventArgs args) {
            base.OnUploadStringCompleted(args);
            // The base handler runs first, so subscribers to the public completion event run
            // before Result and Completed are updated.
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnUploadValuesCompleted(UploadValuesCompletedEventArgs args) {
            base.OnUploadValuesCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs args) {
            base.OnDownloadDataCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs args) {
            base.OnDownloadStringCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnUploadDataCompleted(UploadDataCompletedEventArgs args) {
            base.OnUploadDataCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs args) {
            // File downloads produce no result object, so Result keeps whatever value it had.
            base.OnDownloadFileCompleted(args);
            OnAsyncComplete(args);
        }

        protected override void OnOpenWriteCompleted(OpenWriteCompletedEventArgs args) {
            base.OnOpenWriteCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnOpenReadCompleted(OpenReadCompletedEventArgs args) {
            base.OnOpenReadCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        protected override void OnUploadFileCompleted(UploadFileCompletedEventArgs args) {
            base.OnUploadFileCompleted(args);
            Result = args.Error == null && !args.Cancelled ? args.Result : null;
            OnAsyncComplete(args);
        }

        private void OnRequestCreated(WebRequest request) {
            if (RequestCreated != null) RequestCreated.Invoke(request);
        }

        private void OnResponseReceived(WebResponse response) {
            if (ResponseReceived != null) ResponseReceived.Invoke(response);
        }

        /// <summary>
        /// Completed is set last, after the result and the error and cancel flags, so a poller that
        /// sees it also sees those.
        /// </summary>
        private void OnAsyncComplete(AsyncCompletedEventArgs args) {
            Exception = args.Error;
            Cancelled = args.Cancelled;
            Completed = true;
        }

        public string GetString() {
            // Strings are returned as they are, byte results are decoded with the client's
            // Encoding, and any other result, including a stream or null, gives null.
            if (Result is string) return (string)Result;

            if (Result is byte[]) return Encoding.GetString((byte[])Result);

            return null;
        }

        public byte[] GetBytes() {
            if (Result is byte[]) return (byte[])Result;

            // The reverse of GetString: bytes are returned as they are, strings are encoded with
            // the client's Encoding, and anything else gives null.
            if (Result is string) return Encoding.GetBytes((string)Result);

            return null;
        }

        public Stream GetStream() {
            // Only OpenRead and OpenWrite results are streams; any other result gives null.
            return Result as Stream;
        }
    }

}
