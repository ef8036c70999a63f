/*
 * Uploads the client's bookmark list with a PUT and replaces it with the list the server returns.
 * The constructor reduces each bookmark to its image id and meta before sending. OnComplete turns
 * a 200 array into full BookmarkData records, reads the "error" and "info" pair for 400/403, and
 * otherwise only records ErrorString.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	public sealed class SyncBookmarks : WebRequest
	{
		public enum ErrorCode
		{
			None = 0,
			Failed = 330, // Failed to sync bookmarks.
			Unknown = 331, // Unknown error.
		}

		public ErrorCode Error { get; private set; }

		public BookmarkData[] Datas { get; private set; }

		/// <summary>
		/// Each bookmark is reduced to its iuid and meta, wrapped in Pair and serialized as a JSON
		/// array for the PUT body; buid, thumb, name and date are not sent. bookmarks must not be
		/// null, since Select would throw while the request is being built.
		/// </summary>
		public SyncBookmarks(string token, BookmarkData[] bookmarks) : base(UnityWebRequest.Put("https://api.ixvalin.example/artools/bookmarks", JsonConvert.SerializeObject(bookmarks.Select(b => new Pair<int, string>(b.iuid, b.meta)).ToArray())), "token=" + token) { }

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
						// Datas is the server's list rather than a merge with the input, and it
						// carries buid, thumb, name and date that the request did not send.
						Datas = data.Select(v => new BookmarkData
						{
							buid = v["buid"].Value<int>(),
							iuid = v["iuid"].Value<int>(),
							meta = v["meta"].Value<string>(),
							thumb = v["thumb"].Value<string>(),
							name = v["name"].Value<string>(),
							date = DateTime.Parse(v["date"].Value<string>())
						}).ToArray();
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
						// 330 maps to Failed and 331 to Unknown; Complete is still set on this
						// branch.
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
