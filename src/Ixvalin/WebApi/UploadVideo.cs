/*
 * Uploads one video as a multipart POST and reports whether the server embedded it and the address
 * it returned. Four constructors cover a file path or raw bytes, each with or without a token; the
 * token forms go to the https artools address, the others to the http cydaria one. OnComplete
 * reads "embeded" and "href" from a 200 reply and handles 400/403 and other outcomes the same way
 * as the other requests.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	public sealed class UploadVideo : WebRequest
	{
		public enum ErrorCode
		{
			None = 0,
			Failed = 400, // Failed to upload video.
			Unknown = 401, // Unknown error.
		}

		public ErrorCode Error { get; private set; }
		public bool Embeded { get; private set; }
		public string Url { get; private set; }

		/// <summary>
		/// The path overloads read the whole file into memory with File.ReadAllBytes while the
		/// object is being built, so a missing file throws here, before any request exists. embeded
		/// is sent as lowercase "true" or "false".
		/// </summary>
		public UploadVideo(string path, bool embeded, string token) : base(UnityWebRequest.Post("https://api.ixvalin.example/artools/videos", new Form("file", File.ReadAllBytes(path), Path.GetFileName(path), "video/mp4").Add("embeded", embeded.ToString().ToLower())), "token=" + token) { }
		/// <summary>
		/// Only the file-name part of name is sent, e.g. "clips/run.mp4" becomes "run.mp4"; the
		/// content type is always video/mp4, whatever the bytes hold.
		/// </summary>
		public UploadVideo(string name, byte[] video, bool embeded, string token) : base(UnityWebRequest.Post("https://api.ixvalin.example/artools/videos", new Form("file", video, Path.GetFileName(name), "video/mp4").Add("embeded", embeded.ToString().ToLower())), "token=" + token) { }

		/// <summary>
		/// The tokenless overloads pass no second string to the base constructor.
		/// </summary>
		public UploadVideo(string path, bool embeded) : base(UnityWebRequest.Post("http://api.ixvalin.example/cydaria/videos", new Form("file", File.ReadAllBytes(path), Path.GetFileName(path), "video/mp4").Add("embeded", embeded.ToString().ToLower()))) { }
		public UploadVideo(string name, byte[] video, bool embeded) : base(UnityWebRequest.Post("http://api.ixvalin.example/cydaria/videos", new Form("file", video, Path.GetFileName(name), "video/mp4").Add("embeded", embeded.ToString().ToLower()))) { }

		protected override void OnComplete()
		{
			if (string.IsNullOrEmpty(request.error))
			{
				if (request.responseCode == 200)
				{
					Debug.Log(request.downloadHandler.text);
					try
					{
						var data = JToken.Parse(request.downloadHandler.text);
						// Both values come from the same reply object; Url is read from the "href"
						// key.
						Embeded = data["embeded"].Value<bool>();
						Url = data["href"].Value<string>();
						Complete = true;
					}
					catch (JsonException e)
					{
						Debug.LogException(e);
						Debug.LogError(request.downloadHandler.text);
						ErrorString = "Invalid response";
					}
				}
				else if (request.responseCode == 400 || request.responseCode == 403)
				{
					try
					{
						var data = JToken.Parse(request.downloadHandler.text);
						// 400 maps to Failed and 401 to Unknown; these come from the JSON body and
						// are separate from the HTTP status that led to this branch.
						Error = data["error"].ToObject<ErrorCode>();
						ErrorString = data["info"].Value<string>();
						Complete = true;
					}
					catch (JsonException e)
					{
						Debug.LogException(e);
						Debug.LogError(request.downloadHandler.text);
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
