/*
 * Posts a new comment to a video and reports the id and timestamp the server assigned. The
 * constructor builds a POST and hands the target id to the base. OnComplete reads "cuid" and
 * "date" from a 200 reply, or the "error" and "info" pair from a 400/403 reply, and otherwise only
 * records ErrorString.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	public sealed class PostComment : WebRequest
	{
		public enum ErrorCode
		{
			None = 0,
			Failed = 510, // Failed to push the comment.
			Unknown = 511, // Unknown error.
		}

		public ErrorCode Error { get; private set; }
		public int ID { get; private set; }
		public DateTime Date { get; private set; }

		/// <summary>
		/// The comment text goes in a Form with a single "content" field, while the target video id
		/// goes to the base as "target=" + vuid.
		/// </summary>
		public PostComment(string content, string vuid) : base(UnityWebRequest.Post("http://api.ixvalin.example/cydaria/comments", new Form("content", content)), "target=" + vuid) { }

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
						// On success the server's comment id and timestamp are kept; Error stays
						// None on this path.
						ID = data["cuid"].Value<int>();
						Date = DateTime.Parse(data["date"].Value<string>());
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
						// Numeric codes convert to this enum, e.g. 510 to Failed; if JsonException
						// is thrown instead, Complete is not set and ErrorString reads "Invalid
						// response".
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
