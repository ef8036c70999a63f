using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// The remote catalogue: the asset bundles shown on downloaded targets and the collections
	/// that can be downloaded. Files are relative to Host. Read from JSON:
	/// {"host": url, "assets": [{"file", "targets": [target id]}],
	///  "albums": [{"title", "cover", "file", "version", "collection": {target id: name}}]}
	/// </summary>
	public sealed class RemoteMap
	{
		public sealed class Asset
		{
			public string File;
			public string[] Targets;
		}

		/// <summary>
		/// A downloadable collection. Url is where its package is fetched from, Path where the
		/// package is kept; the package unpacks into the folder of the same name beside it.
		/// </summary>
		public sealed class Album
		{
			public string Title;
			public string Cover;
			public string File;
			public string Version;
			public IDictionary<string, string> Collection;
			public string Url;
			public string Path;
		}

		public string Host;
		public Asset[] Assets;
		public Album[] Albums;

		public static RemoteMap Parse(string text)
		{
			var json = JToken.Parse(text);
			var map = new RemoteMap { Host = (string)json["host"] ?? string.Empty };
			map.Assets = (json["assets"] ?? new JArray()).Select(a => new Asset {
				File = (string)a["file"],
				Targets = (a["targets"] ?? new JArray()).Select(t => (string)t).ToArray()
			}).ToArray();
			map.Albums = (json["albums"] ?? new JArray()).Select(a => new Album {
				Title = (string)a["title"],
				Cover = map.Host + (string)a["cover"],
				File = (string)a["file"],
				Version = (string)a["version"] ?? string.Empty,
				Collection = a["collection"] == null ? new Dictionary<string, string>()
					: a["collection"].Children<JProperty>().ToDictionary(p => p.Name, p => (string)p.Value),
				Url = map.Host + (string)a["file"]
			}).ToArray();
			return map;
		}
	}
}
