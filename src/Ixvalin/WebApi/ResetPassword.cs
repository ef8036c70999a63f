/*
 * Asks the server to reset an account's password by sending a PUT with the account as the uname
 * form field, with no token or credentials. A 200 response yields a server message in Info. A 400
 * response yields an ErrorCode plus a message in ErrorString. Both of these set Complete. Any
 * other outcome leaves Complete false and explains itself in ErrorString.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 重置密码
    /// </summary>
    public sealed class ResetPassword : WebRequest {
        /// <summary>
        /// UnityWebRequest.Put takes a byte[] body here, supplied by Form's implicit conversion to
        /// its encoded data.
        /// </summary>
        public ResetPassword(string account) :
            base(UnityWebRequest.Put(
                "https://api.ixvalin.example/artools/users",
                new Form("uname", account)
                )) { }

        public enum ErrorCode {
            None = 0,
            /// <summary>
            /// 未知错误
            /// </summary>
            Unknown = 130,
        }

        public ErrorCode Error { get; private set; }
        public string Info { get; private set; }

        protected sealed override void OnComplete() {
            if (string.IsNullOrEmpty(request.error)) {
                if (request.responseCode == 200L) {
                    Debug.Log(request.downloadHandler.text);
                    try {
                        var json = JToken.Parse(request.downloadHandler.text);
                        // On success, the only result is the server's info text; Error stays None.
                        Info = json["info"].Value<string>();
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
                } else
                    ErrorString = "Invalid status code: " + request.responseCode;
            } else
                ErrorString = request.error;
        }
    }
}
