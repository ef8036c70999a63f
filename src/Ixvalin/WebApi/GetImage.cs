/*
 * Fetches one image record from the artools images endpoint and turns the reply into image data or
 * a server error. Each constructor builds a GET request for the image id, and one also passes a
 * token string to the WebRequest base. The OnComplete override parses a 200 body into
 * PublicImageData, or into PrivateImageData when a usage field is present. For a 400 or 403 it
 * reads the error code and info text, and for any other result it only sets ErrorString.
 */
using System;
using UnityEngine.Networking;

using Newtonsoft.Json.Linq;

namespace Ixvalin.WebApi
{
    public sealed class GetImage : WebRequest
    {
        /// <summary>
        /// Values the server puts in the error field of a 400 or 403 body; they differ from the
        /// album request's codes, so each request has its own enum.
        /// </summary>
        public enum ErrorCode
        {
            None = 0,
            TokenExpired = 201,
            Unknown = 202
        }

        /// <summary>
        /// The image id is appended directly to the path, so 7 requests .../images/7.
        /// </summary>
        public GetImage(int iuid)
            : base(UnityWebRequest.Get("http://api.arplatform.example/artools/images/" + iuid)) { }

        /// <summary>
        /// The token is handed to the base as a "token=" prefixed string alongside the same URL.
        /// </summary>
        public GetImage(int iuid, string token)
        : base(UnityWebRequest.Get("http://api.arplatform.example/artools/images/" + iuid), "token=" + token) { }

        public ErrorCode Error { get; private set; }
        public PublicImageData ImageData { get; private set; }

        protected override void OnComplete()
        {
            if (string.IsNullOrEmpty(request.error))
            {
                if (request.responseCode == 200)
                {
                    UnityEngine.Debug.Log(request.downloadHandler.text);

                    try
                    {
                        var json = JToken.Parse(request.downloadHandler.text);

                        // A usage key selects the richer record; if it is absent, the four extra
                        // fields below are not read at all.
                        if (json["usage"] == null)
                        {
                            var imageData = new PublicImageData();

                            imageData.iuid = json["iuid"].Value<Int32>();
                            imageData.name = json["name"].Value<string>();
                            imageData.json = json["json"].Value<string>();
                            imageData.src = json["src"].Value<string>();
                            // Unlike iuid and auid, vuid is read as a string.
                            imageData.vuid = json["vuid"].Value<string>();
                            imageData.auid = json["auid"].Value<Int32>();

                            ImageData = imageData;
                        }
                        else
                        {
                            // PrivateImageData is stored in a PublicImageData property, so usage,
                            // allowance, marked and published are reachable only by type-testing
                            // ImageData.
                            var imageData = new PrivateImageData();

                            imageData.iuid = json["iuid"].Value<Int32>();
                            imageData.name = json["name"].Value<string>();
                            imageData.json = json["json"].Value<string>();
                            imageData.src = json["src"].Value<string>();
                            imageData.vuid = json["vuid"].Value<string>();
                            imageData.auid = json["auid"].Value<Int32>();
                            imageData.usage = json["usage"].Value<Int32>();
                            imageData.allowance = json["allowance"].Value<Int32>();
                            imageData.marked = json["marked"].Value<Int32>();
                            // Published is read as a bool, while the other flags here are read as
                            // integers.
                            imageData.published = json["published"].Value<bool>();

                            ImageData = imageData;
                        }

                        // Reached only when every read above succeeded; a JsonException skips it
                        // and leaves ImageData unassigned.
                        Complete = true;
                    }
                    catch (Newtonsoft.Json.JsonException ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                        UnityEngine.Debug.LogError(request.downloadHandler.text);

                        ErrorString = "Invalid response";
                    }
                }
                else if (request.responseCode == 400 || request.responseCode == 403)
                {
                    try
                    {
                        var json = JToken.Parse(request.downloadHandler.text);

                        Error = json["error"].ToObject<ErrorCode>();
                        ErrorString = json["info"].Value<string>();

                        // Complete also marks a parsed error reply, so a finished request with
                        // Error other than None is a server refusal.
                        Complete = true;
                    }
                    catch (Newtonsoft.Json.JsonException ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                        UnityEngine.Debug.LogError(request.downloadHandler.text);

                        ErrorString = "Invalid response";
                    }
                }
                else
                {
                    // Any other status, for example 500, sets only ErrorString, leaving Complete
                    // unset and Error at None.
                    ErrorString = "Invalid status code: " + request.responseCode;
                }
            }
            else
            {
                // A transport-level failure reported by UnityWebRequest is passed through
                // unchanged as ErrorString.
                ErrorString = request.error;
            }
        }
    }
}
