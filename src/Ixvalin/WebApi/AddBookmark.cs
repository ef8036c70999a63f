/*
 * Posts a bookmark for the item given by iuid, with optional meta text, authenticating with a
 * token query parameter that the base WebRequest appends to the URL. When the request finishes,
 * OnComplete sorts the outcome into three results. A 200 response yields a parsed BookmarkData. A
 * 400 or 403 response yields a server ErrorCode plus its info message. A transport failure, any
 * other status or an unparsable body yields only an ErrorString. Complete is set in the first two
 * cases, so callers check Complete first and then Error to tell success from a reported error.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 添加一个书签
    /// </summary>
    public sealed class AddBookmark : WebRequest {
        /// <summary>
        /// A null meta is sent as an empty field, so the form always carries both iuid and meta.
        /// Form converts implicitly to WWWForm, which selects that Post overload.
        /// </summary>
        public AddBookmark(string token, int iuid, string meta) :
            base(UnityWebRequest.Post(
                "https://api.ixvalin.example/artools/bookmarks",
                new Form("iuid", iuid).Add("meta", meta ?? string.Empty)
                ), "token=" + token) { }

        public enum ErrorCode {
            None = 0,
            Failed = 310,
            /// <summary>
            /// 未知错误
            /// </summary>
            Unknown = 311,
        }

        public ErrorCode Error { get; private set; }
        public BookmarkData Bookmark { get; private set; }

        protected sealed override void OnComplete() {
            if (string.IsNullOrEmpty(request.error)) {
                if (request.responseCode == 200L) {
                    Debug.Log(request.downloadHandler.text);
                    try {
                        var json = JToken.Parse(request.downloadHandler.text);
                        Bookmark = new BookmarkData {
                            buid = json["buid"].Value<int>(),
                            iuid = json["iuid"].Value<int>(),
                            date = DateTime.Parse(json["date"].Value<string>()),
                            meta = json["meta"].Value<string>(),
                            name = json["name"].Value<string>(),
                            thumb = json["thumb"].Value<string>()
                        };
                        // Error keeps its default of None here, which is what marks this as
                        // success rather than a reported error.
                        Complete = true;
                    } catch (JsonException e) {
                        Debug.LogException(e);
                        Debug.LogError(request.downloadHandler.text);
                        // Complete stays false, so the caller sees a failure with no ErrorCode and
                        // only this message.
                        ErrorString = "Invalid response";
                    }
                } else if (request.responseCode == 400L || request.responseCode == 403L) {
                    try {
                        var json = JToken.Parse(request.downloadHandler.text);
                        Error = json["error"].ToObject<ErrorCode>();
                        ErrorString = json["info"].Value<string>();
                        Complete = true;
                    } catch (JsonException e) {
                        Debug.LogException(e);
                        Debug.LogError(request.downloadHandler.text);
                        ErrorString = "Invalid response";
                    }
                } else
                    ErrorString = "Invalid status code: " + request.responseCode;
            } else
                ErrorString = request.error;
        }
    }
}
