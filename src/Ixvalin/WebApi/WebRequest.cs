/*
 * Base class for the API calls. It wraps a UnityWebRequest, stamps product, version, platform and
 * device headers on it, and can append a query string or a Basic Authorization header. It
 * implements IEnumerator so a caller can step it, for example as a coroutine. The first MoveNext
 * sends the request. When a step sees it finished, OnComplete runs so the subclass can fill
 * Complete, ErrorString and its own results, and MoveNext returns false. Dispose releases the
 * UnityWebRequest, and the nested Form builds request bodies.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 提交WebRequest，并不断地检查状态
    /// </summary>
    public abstract class WebRequest : IDisposable, IEnumerator {
        /// <summary>
        /// Shared with subclasses, which read error, responseCode and downloadHandler from it in
        /// OnComplete.
        /// </summary>
        protected readonly UnityWebRequest request;

        /// <summary>
        /// Null until the first MoveNext sends the request, and null again after Reset or Dispose.
        /// </summary>
        private AsyncOperation _operation;

        protected WebRequest(UnityWebRequest request) {
            this.request = request;
            request.SetRequestHeader("X-Product", Application.bundleIdentifier);
            request.SetRequestHeader("X-Product-Version", Application.version);
            request.SetRequestHeader("X-Platform", "Android");
            request.SetRequestHeader("X-Device", SystemInfo.deviceUniqueIdentifier);
        }

        protected WebRequest(UnityWebRequest request, string query) : this(request) {
            // Joins URL and query with exactly one "?". For example, ".../bookmarks" and
            // "token=abc" give ".../bookmarks?token=abc", and so does a query passed as
            // "?token=abc".
            request.url = request.url.TrimEnd('?') + '?' + query.TrimStart('?');
        }

        protected WebRequest(UnityWebRequest request, string name, string password) : this(request) {
            using (MD5 md5Hash = MD5.Create()) {
                // The password is reduced to an MD5 digest. The credentials are the constant
                // prefix IXVALIN, then the name, a colon and that digest in hex, all Base64
                // encoded.
                byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(password));
                var sBuilder = new StringBuilder();
                // "x2" gives two lowercase hex digits per byte, so the 16-byte digest becomes 32
                // characters.
                foreach (var d in data)
                    sBuilder.Append(d.ToString("x2"));
                string basic = Convert.ToBase64String(Encoding.ASCII.GetBytes("IXVALIN" + name + ':' + sBuilder));
                request.SetRequestHeader("Authorization", "Basic " + basic);
            }
        }

        bool IEnumerator.MoveNext() {
            // Sending is deferred to the first step, so constructing a request does nothing on the
            // network.
            if (_operation == null)
                _operation = request.Send();
            // OnComplete runs on every step that sees isDone, so stepping again after false was
            // returned runs it again.
            if (_operation.isDone)
                OnComplete();
            return !_operation.isDone;
        }

        void IEnumerator.Reset() {
            // Aborts any request in flight and clears the operation, so the next MoveNext calls
            // Send again on the same UnityWebRequest.
            request.Abort();
            _operation = null;
        }

        object IEnumerator.Current {
            // Always null; under a Unity coroutine, yielding null waits one frame between status
            // checks.
            get { return null; }
        }

        /// <summary>
        /// These members are obsolete with error set to true, so any use in source fails to
        /// compile. The throwing getters only guard other access.
        /// </summary>
        [Obsolete("ResponseBody has been deprecated. Use request instead", true)]
        public long StatusCode {
            get { throw new NotSupportedException(); }
        }

        [Obsolete("ResponseBody has been deprecated. Use ErrorString instead", true)]
        public virtual string Exception {
            get { throw new NotSupportedException(); }
        }

        [Obsolete("ResponseBody has been deprecated. Use Complete instead", true)]
        public virtual bool Success {
            get { throw new NotSupportedException(); }
        }

        [Obsolete("ResponseBody has been deprecated. Use request instead", true)]
        public string ResponseBody {
            get { throw new NotSupportedException(); }
        }

        [Obsolete("Bytes has been deprecated. Use request instead", true)]
        public byte[] Bytes {
            get { throw new NotSupportedException(); }
        }

        [Obsolete("Bytes has been deprecated. Use request instead", true)]
        public float Progress {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Each request implements this to read request and decide Complete, ErrorString and its
        /// own result properties.
        /// </summary>
        protected abstract void OnComplete();
        /// <summary>
        /// True when the call produced a usable answer, which in the API subclasses includes a
        /// server-reported ErrorCode. False when ErrorString holds a transport or parse failure.
        /// </summary>
        public bool Complete { get; protected set; }
        public string ErrorString { get; protected set; }

        public void Dispose() {
            // Disposes the UnityWebRequest that subclasses share through request.
            request.Dispose();
            _operation = null;
        }

        /// <summary>
        /// Fluent wrapper around WWWForm. The constructors add a first field, and each Add appends
        /// a field and returns the same instance. Implicit conversions let a Form be passed where a
        /// WWWForm or a byte[] body is expected.
        /// </summary>
        protected sealed class Form {
            private readonly WWWForm _form;

            public Form() {
                _form = new WWWForm();
            }

            public Form(string key, string value) : this() {
                _form.AddField(key, value);
            }

            public Form(string key, int value) : this() {
                _form.AddField(key, value);
            }

            public Form(string key, byte[] value) : this() {
                _form.AddBinaryData(key, value);
            }

            public Form(string key, byte[] value, string name) : this() {
                _form.AddBinaryData(key, value, name);
            }

            public Form(string key, byte[] value, string name, string mime) : this() {
                _form.AddBinaryData(key, value, name, mime);
            }

            public Form Add(string key, string value) {
                _form.AddField(key, value);
                return this;
            }

            public Form Add(string key, int value) {
                _form.AddField(key, value);
                return this;
            }

            public Form Add(string key, byte[] value) {
                _form.AddBinaryData(key, value);
                return this;
            }

            public Form Add(string key, byte[] value, string name) {
                _form.AddBinaryData(key, value, name);
                return this;
            }

            public Form Add(string key, byte[] value, string name, string mime) {
                _form.AddBinaryData(key, value, name, mime);
                return this;
            }

            public static implicit operator WWWForm(Form form) {
                return form._form;
            }

            /// <summary>
            /// Returns the form's encoded body, which lets a Form serve as the byte[] argument of
            /// UnityWebRequest.Put.
            /// </summary>
            public static implicit operator byte[](Form form) {
                return form._form.data;
            }
        }
    }
}
