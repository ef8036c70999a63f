/*
 * Signs in by sending a GET to the users endpoint with a Basic Authorization header, which the
 * base WebRequest builds from the name and a hash of the password. A 200 response is parsed into
 * PrivateUserData, including the session token and its expiration. A 400 response gives an
 * ErrorCode and message. Both of these set Complete. Transport errors, other status codes and
 * unparsable JSON leave Complete false with ErrorString set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 用于登录Eyesar账户
    /// </summary>
    public sealed class SignIn : WebRequest {
        public SignIn(string name, string pwd) :
            base(UnityWebRequest.Get("https://api.ixvalin.example/artools/users"), name, pwd) { }

        public enum ErrorCode {
            None = 0,
            Mismatch = 100,
            TemporarilyBanned = 101,
            AuthorizationFailed = 102,
            /// <summary>
            /// 未知错误
            /// </summary>
            Unknown = 103,
        }

        public ErrorCode Error { get; private set; }
        public PrivateUserData UserData { get; private set; }

        protected sealed override void OnComplete() {
            if (string.IsNullOrEmpty(request.error)) {
                if (request.responseCode == 200L) {
                    try {
                        var json = JToken.Parse(request.downloadHandler.text);
                        // UserData is assigned before its fields are read, so if parsing fails
                        // partway it is non-null but only partly filled while Complete stays
                        // false. Callers should go by Complete, not by UserData being set.
                        UserData = new PrivateUserData();
                        UserData.uuid = json["uuid"].ToObject<int>();
                        UserData.name = json["name"].Value<string>();
                        UserData.email = json["email"].Value<string>();
                        UserData.avatar = json["avatar"].Value<string>();
                        UserData.token = json["token"].Value<string>();
                        // The expiration string is parsed with DateTime.Parse under the current
                        // culture.
                        UserData.expiration = DateTime.Parse(json["expiration"].Value<string>());
                        Complete = true;
                    } catch (JsonException e) {
                        Debug.LogException(e);
                        Debug.LogError(request.downloadHandler.text);
                        ErrorString = "Invalid response";
                    }
                } else if (request.responseCode == 400L) {
                    try {
                        var json = JToken.Parse(request.downloadHandler.text);
                        // A numeric code such as 101 maps to TemporarilyBanned, and the info text
                        // goes to ErrorString.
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
