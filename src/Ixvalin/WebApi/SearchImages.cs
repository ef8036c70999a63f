/*
 * Searches images by video id and builds one ImageSearchData per hit, choosing public or private
 * data classes by which keys each reply item carries. The constructor picks the tokenless or token
 * form of the request. OnComplete walks the reply array item by item: the presence of "usage"
 * selects the image class, "album" decides whether a nested album is built or a flat auid copied,
 * "draft" selects the album class, and a nested "user" fills the result's user instead of the
 * album's uuid. Errors follow the same 400/403 and status handling as the other requests.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	/// <summary>
	/// One search hit; album and user stay null when the reply omits them, and image is a
	/// PrivateImageData when the item carried owner-only fields.
	/// </summary>
	public sealed class ImageSearchData
	{
		public PublicAlbumData album;
		public PublicImageData image;
		public PublicUserData user;
	}

	/// <summary>
	/// Image fields shared by both reply shapes; auid is filled only when the hit has no nested
	/// album.
	/// </summary>
	public class PublicImageData
	{
		public int auid;
		public int iuid;
		public string json;
		public string name;
		public string src;
		public string vuid;
	}

	/// <summary>
	/// Extra fields filled only when the reply item has a "usage" key.
	/// </summary>
	public sealed class PrivateImageData : PublicImageData
	{
		public int allowance;
		public int marked;
		public bool published;
		public int usage;
	}

	public class PublicAlbumData
	{
		public int auid;
		public DateTime created;
		public string name;
		public int @public;
		public string thumb;
		public int uuid;
	}

	/// <summary>
	/// Chosen when the album JSON has a "draft" key.
	/// </summary>
	public sealed class PrivateAlbumData : PublicAlbumData
	{
		public int draft;
	}

	public sealed class SearchImages : WebRequest
	{
		public enum ErrorCode
		{
			None = 0,
			Failed = 600, // Failed to search images.
			Unknown = 601, // Unknown error.
		}

		public ErrorCode Error { get; private set; }
		public ImageSearchData[] SearchDatas { get; private set; }

		/// <summary>
		/// expand is sent in lowercase, so true becomes "expand=true"; this overload uses the http
		/// address without a token, the next one the https address with the token appended.
		/// </summary>
		public SearchImages(string vuid, bool expand) : base(UnityWebRequest.Get("http://api.ixvalin.example/artools/search/images"), "vuid=" + vuid + "&expand=" + expand.ToString().ToLower()) { }
		public SearchImages(string vuid, bool expand, string token) : base(UnityWebRequest.Get("https://api.ixvalin.example/artools/search/images"), "vuid=" + vuid + "&expand=" + expand.ToString().ToLower() + "&token=" + token) { }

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
						var datas = new List<ImageSearchData>();
						foreach (var item in data)
						{
							var search = new ImageSearchData();

							// The JToken indexer returns null for a missing key, so the presence
							// of "usage" alone decides the image type; an item without it yields a
							// PublicImageData and allowance, marked and published are never read.
							if (item["usage"] == null)
							{
								var image = new PublicImageData();
								image.iuid = item["iuid"].Value<int>();
								image.name = item["name"].Value<string>();
								image.json = item["json"].Value<string>();
								image.src = item["src"].Value<string>();
								image.vuid = item["vuid"].Value<string>();
								search.image = image;
							}
							else
							{
								var image = new PrivateImageData();
								image.iuid = item["iuid"].Value<int>();
								image.name = item["name"].Value<string>();
								image.json = item["json"].Value<string>();
								image.src = item["src"].Value<string>();
								image.vuid = item["vuid"].Value<string>();
								image.usage = item["usage"].Value<int>();
								image.allowance = item["allowance"].Value<int>();
								image.marked = item["marked"].Value<int>();
								image.published = item["published"].Value<bool>();
								search.image = image;
							}

							// Without a nested album the item carries a flat auid copied onto the
							// image, and search.album and search.user remain null; with a nested
							// album image.auid keeps its default 0.
							if (item["album"] == null)
							{
								search.image.auid = item["auid"].Value<int>();
							}
							else
							{
								var albumJson = item["album"];

								// The "draft" key picks PrivateAlbumData; both branches otherwise
								// read the same five album fields and apply the same user logic.
								if (albumJson["draft"] == null)
								{
									var album = new PublicAlbumData();
									album.auid = albumJson["auid"].Value<int>();
									album.name = albumJson["name"].Value<string>();
									album.created = DateTime.Parse(albumJson["created"].Value<string>());
									album.thumb = albumJson["thumb"].Value<string>();
									album.@public = albumJson["public"].Value<int>();
									search.album = album;

									// When the album embeds a user, that user is built and
									// album.uuid keeps its default 0; otherwise the album's own
									// uuid is stored and search.user stays null.
									if (albumJson["user"] == null)
									{
										album.uuid = albumJson["uuid"].Value<int>();
									}
									else
									{
										var userJson = albumJson["user"];
										search.user = new PublicUserData();
										search.user.uuid = userJson["uuid"].Value<int>();
										search.user.name = userJson["name"].Value<string>();
										search.user.avatar = userJson["avatar"].Value<string>();
									}
								}
								else
								{
									var album = new PrivateAlbumData();
									album.auid = albumJson["auid"].Value<int>();
									album.name = albumJson["name"].Value<string>();
									album.created = DateTime.Parse(albumJson["created"].Value<string>());
									album.thumb = albumJson["thumb"].Value<string>();
									album.@public = albumJson["public"].Value<int>();
									album.draft = albumJson["draft"].Value<int>();
									search.album = album;

									if (albumJson["user"] == null)
									{
										album.uuid = albumJson["uuid"].Value<int>();
									}
									else
									{
										var userJson = albumJson["user"];
										search.user = new PublicUserData();
										search.user.uuid = userJson["uuid"].Value<int>();
										search.user.name = userJson["name"].Value<string>();
										search.user.avatar = userJson["avatar"].Value<string>();
									}
								}
							}

							datas.Add(search);
						}
						// SearchDatas keeps the reply's order; an empty array gives an empty,
						// non-null result.
						SearchDatas = datas.ToArray();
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
						// Codes such as 600 map to Failed; Complete is still set, so callers must
						// inspect Error.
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
