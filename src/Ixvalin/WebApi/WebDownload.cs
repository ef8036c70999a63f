/*
 * Downloads the bytes at any URL with a plain GET, carrying the base class's standard headers, and
 * exposes them in Data. Complete is set only when the request reports no error and has a download
 * handler. The HTTP status code is not inspected here.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 包含文件下载的WebRequest
    /// </summary>
    public class WebDownload : WebRequest {
        /// <summary>
        /// Data has a protected setter so subclasses can replace or post-process what OnComplete
        /// stores.
        /// </summary>
        public WebDownload(string url) : base(UnityWebRequest.Get(url)) { }
        public byte[] Data { get; protected set; }

        protected override void OnComplete() {
            if (string.IsNullOrEmpty(request.error)) {
                if (request.downloadHandler != null) {
                    Data = request.downloadHandler.data;
                    Complete = true;
                }
                else
                    ErrorString = "Invalid request";
            }
            else
                ErrorString = request.error;
        }
    }
}
