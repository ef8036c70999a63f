/*
 * Fetches the comments attached to one video id and exposes them as an array of CommentData. A
 * plain GET goes out with the id handed to the base as a "target=" string. OnComplete reads a 200
 * reply as a JSON array, reads a 400/403 reply as an error object with "error" and "info", and for
 * any other status or transport failure only fills ErrorString.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	/// <summary>
	/// One comment as read from the reply; date comes from DateTime.Parse of the reply's text, so
	/// it is read with the current culture's rules.
	/// </summary>
	public sealed class CommentData
	{
		public int cuid;
		public string duid;
		public string content;
		public DateTime date;
	}

	public sealed class GetComments : WebRequest
	{
		public enum ErrorCode
		{
			None = 0,
			NotFound = 500, // Unable to find the requested entity.
			Unknown = 501, // Unknown error.
		}

		public ErrorCode Error { get; private set; }
		public CommentData[] Comments { get; private set; }

		public GetComments(string vuid) : base(UnityWebRequest.Get("http://api.ixvalin.example/cydaria/comments"), "target=" + vuid) { }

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
						// The reply must be a JSON array; each element becomes one CommentData in
						// the same order, and an empty array yields a zero-length Comments rather
						// than null.
						Comments = data.Select(c => new CommentData
						{
							cuid = c["cuid"].Value<int>(),
							duid = c["duid"].Value<string>(),
							content = c["content"].Value<string>(),
							date = DateTime.Parse(c["date"].Value<string>())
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
						// Complete is set here too: Error then holds the server's code (for
						// instance 500 maps to NotFound) and ErrorString its info text.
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
					// Complete is not set on this path or on the parse-failure paths, and Comments
					// stays null.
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
