/*
 * Fetches every bookmark for the token's account and, on a 200 response, maps each element of the
 * returned JSON array to a BookmarkData. A 400 response carries a server error code and info text.
 * A 403 response becomes ErrorCode.BadRequest without its body being read. In each of those three
 * cases Complete becomes true. Transport errors, other status codes and unparsable bodies leave
 * Complete false with a message in ErrorString.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 获得所有书签信息
    /// </summary>
    public sealed class GetBookmarks : WebRequest {

        public GetBookmarks(string token) : base(UnityWebRequest.Get("https://api.ixvalin.example/artools/bookmarks"), "token=" + token) { }

        public enum ErrorCode {
            None = 0,
            Unauthorized = 300,
            InvalidOperation = 301,
            BadRequest = 403,
            /// <summary>
            /// 未知错误
            /// </summary>
            Unknown = 404,
        }

        public ErrorCode Error { get; private set; }
        public BookmarkData[] Datas { get; private set; }

        protected sealed override void OnComplete() {
            if (string.IsNullOrEmpty(request.error)) {
                if (request.responseCode == 200L) {
                    Debug.Log(request.downloadHandler.text);
                    try {
                        var json = JToken.Parse(request.downloadHandler.text);
                        // Select walks the children of the top-level token, so the body must be a
                        // JSON array of objects. An empty array gives an empty Datas rather than
                        // null. ToArray forces every conversion to run inside this try instead of
                        // later.
                        Datas = json.Select(v => new BookmarkData {
                            buid = v["buid"].Value<int>(),
                            iuid = v["iuid"].Value<int>(),
                            meta = v["meta"].Value<string>(),
                            thumb = v["thumb"].Value<string>(),
                            name = v["name"].Value<string>(),
                            date = DateTime.Parse(v["date"].Value<string>())
                        }).ToArray();
                        Complete = true;
                    } catch (JsonException e) {
                        Debug.LogException(e);
                        Debug.LogError(request.downloadHandler.text);
                        ErrorString = "Invalid response";
                    }
                } else if (request.responseCode == 400L) {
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
                } else if (request.responseCode == 403L) {
                    // Unlike the 400 branch, no body is parsed here, so ErrorString stays unset.
                    Error = ErrorCode.BadRequest;
                    Complete = true;
                } else
                    ErrorString = "Invalid status code: " + request.responseCode;
            } else
                ErrorString = request.error;
        }
    }
}
