/*
 * Sends an HTTP DELETE for one bookmark id and turns the reply into either an Info message or an
 * error code. OnComplete sorts the outcome by transport error, status 200, status 400/403 or any
 * other status, and sets Complete only when a body was understood.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	public sealed class DeleteBookmark : WebRequest
	{
		public enum ErrorCode
		{
			None = 0,
			Failed = 320, // Failed to delete the bookmark.
			Unknown = 321, // Unknown error.
		}

		public ErrorCode Error { get; private set; }

		public string Info { get; private set; }

		/// <summary>
		/// UnityWebRequest.Delete attaches no download handler, so a buffer is added here; without
		/// it OnComplete could not read any reply text. The id becomes the last path segment, e.g.
		/// buid 42 gives ".../bookmarks/42".
		/// </summary>
		public DeleteBookmark(string token, int buid) : base(UnityWebRequest.Delete("https://api.ixvalin.example/artools/bookmarks/" + buid), "token=" + token) { request.downloadHandler = new DownloadHandlerBuffer(); }

		protected override void OnComplete()
		{
			if (string.IsNullOrEmpty(request.error))
			{
				if (request.responseCode == 200)
				{
					Debug.Log(request.downloadHandler.text);
					try
					{
						// An empty 200 body is accepted: Info stays null and the delete still
						// counts as complete.
						if (request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
						{
							var data = JToken.Parse(request.downloadHandler.text);
							Info = data["info"].Value<string>();
						}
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
						// A JSON number converts to this enum, e.g. 320 to Failed; Complete is
						// still set, so callers read Error to tell success from refusal.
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
