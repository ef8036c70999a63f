using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	public sealed class ImageSearchData
	{
		public PublicAlbumData album;
		public PublicImageData image;
		public PublicUserData user;
	}

	public class PublicImageData
	{
		public int auid;
		public int iuid;
		public string json;
		public string name;
		public string src;
		public string vuid;
	}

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
						foreach (var data_ in data)
						{
							var id = new ImageSearchData();

							if (data_["usage"] == null)
							{
								var image = new PublicImageData();
								image.iuid = data_["iuid"].Value<int>();
								image.name = data_["name"].Value<string>();
								image.json = data_["json"].Value<string>();
								image.src = data_["src"].Value<string>();
								image.vuid = data_["vuid"].Value<string>();
								id.image = image;
							}
							else
							{
								var image = new PrivateImageData();
								image.iuid = data_["iuid"].Value<int>();
								image.name = data_["name"].Value<string>();
								image.json = data_["json"].Value<string>();
								image.src = data_["src"].Value<string>();
								image.vuid = data_["vuid"].Value<string>();
								image.usage = data_["usage"].Value<int>();
								image.allowance = data_["allowance"].Value<int>();
								image.marked = data_["marked"].Value<int>();
								image.published = data_["published"].Value<bool>();
								id.image = image;
							}

							if (data_["album"] == null)
							{
								id.image.auid = data_["auid"].Value<int>();
							}
							else
							{
								var data__ = data_["album"];

								if (data__["draft"] == null)
								{
									var album = new PublicAlbumData();
									album.auid = data__["auid"].Value<int>();
									album.name = data__["name"].Value<string>();
									album.created = DateTime.Parse(data__["created"].Value<string>());
									album.thumb = data__["thumb"].Value<string>();
									album.@public = data__["public"].Value<int>();
									id.album = album;

									if (data__["user"] == null)
									{
										album.uuid = data__["uuid"].Value<int>();
									}
									else
									{
										var data___ = data__["user"];
										id.user = new PublicUserData();
										id.user.uuid = data___["uuid"].Value<int>();
										id.user.name = data___["name"].Value<string>();
										id.user.avatar = data___["avatar"].Value<string>();
									}
								}
								else
								{
									var album = new PrivateAlbumData();
									album.auid = data__["auid"].Value<int>();
									album.name = data__["name"].Value<string>();
									album.created = DateTime.Parse(data__["created"].Value<string>());
									album.thumb = data__["thumb"].Value<string>();
									album.@public = data__["public"].Value<int>();
									album.draft = data__["draft"].Value<int>();
									id.album = album;

									if (data__["user"] == null)
									{
										album.uuid = data__["uuid"].Value<int>();
									}
									else
									{
										var data___ = data__["user"];
										id.user = new PublicUserData();
										id.user.uuid = data___["uuid"].Value<int>();
										id.user.name = data___["name"].Value<string>();
										id.user.avatar = data___["avatar"].Value<string>();
									}
								}
							}

							datas.Add(id);
						}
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
