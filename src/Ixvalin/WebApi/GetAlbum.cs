/*
 * Fetches one album from the artools albums endpoint and turns the reply into album data or a
 * server error. A constructor builds a GET request for the album id, optionally with a token
 * string for the WebRequest base, and the OnComplete override then reads the finished request. A
 * 200 reply becomes PublicAlbumData, or PrivateAlbumData when a draft field is present. A 400 or
 * 403 reply fills Error and ErrorString from the body, and any other outcome only records
 * ErrorString.
 */
using System;

using UnityEngine.Networking;

using Newtonsoft.Json.Linq;

namespace Ixvalin.WebApi
{
    public sealed class GetAlbum : WebRequest
    {
        /// <summary>
        /// Codes the server sends in the error field of a 400 or 403 body; Error stays None after a
        /// 200 reply because None is the enum default.
        /// </summary>
        public enum ErrorCode
        {
            None = 0,
            NotFound = 230,
            Unknown = 231
        }

        /// <summary>
        /// The album id is appended straight to the path, so an id of 42 requests .../albums/42.
        /// </summary>
        public GetAlbum(int auid)
            : base(UnityWebRequest.Get("http://api.arplatform.example/artools/albums/" + auid)) { }

        /// <summary>
        /// Same URL as above; the token reaches the base as "token=" plus the value, so abc becomes
        /// token=abc.
        /// </summary>
        public GetAlbum(int auid, string token)
        : base(UnityWebRequest.Get("http://api.arplatform.example/artools/albums/" + auid), "token=" + token) { }

        public ErrorCode Error { get; private set; }
        public PublicAlbumData AlbumData { get; private set; }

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

                        // The draft key is the only switch between the two shapes. A key present
                        // with a JSON null still takes the else branch, since the indexer then
                        // returns a null token rather than C# null.
                        if (json["draft"] == null)
                        {
                            var albumData = new PublicAlbumData();

                            albumData.auid = json["auid"].Value<Int32>();
                            albumData.name = json["name"].Value<string>();
                            albumData.uuid = json["uuid"].Value<Int32>();

                            albumData.created = DateTime.Parse(json["created"].Value<string>());

                            albumData.thumb = json["thumb"].Value<string>();
                            albumData.@public = json["public"].Value<Int32>();

                            AlbumData = albumData;
                        }
                        else
                        {
                            // This object is stored in a PublicAlbumData property, so callers must
                            // type-test AlbumData to read draft.
                            var albumData = new PrivateAlbumData();

                            albumData.auid = json["auid"].Value<Int32>();
                            albumData.name = json["name"].Value<string>();
                            albumData.uuid = json["uuid"].Value<Int32>();

                            albumData.created = DateTime.Parse(json["created"].Value<string>());

                            albumData.thumb = json["thumb"].Value<string>();
                            albumData.@public = json["public"].Value<Int32>();
                            albumData.draft = json["draft"].Value<Int32>();

                            AlbumData = albumData;
                        }

                        // Complete is raised only after every field has been read, so a
                        // JsonException thrown partway leaves it unset and AlbumData unassigned.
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

                        // Complete is set on this error path too, so it marks a readable reply,
                        // not success; callers must also check Error.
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
                    ErrorString = "Invalid status code: " + request.responseCode;
                }
            }
            else
            {
                ErrorString = request.error;
            }
        }
    }
}
