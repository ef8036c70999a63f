// Stand-in for the app's collections server (api.ixvalin.example/cydaria/collections): the catalogue of downloadable
// collections and the files it names. A collection's package is its folder under data/collections packed into a zip
// on request (entries in name order, fixed dates: the same folder gives the same bytes); its version is the package's
// MD5, so it changes when the folder does.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace StubServer
{
    internal static class Collections
    {
        private const string Route = "/cydaria/collections";

        public static void Map(WebApplication app, Store store)
        {
            string root = Path.Combine(store.DataDirectory, "collections");
            app.MapGet(Route, (HttpRequest req) => Catalogue(root, req.Scheme + "://" + req.Host + Route + "/"));
            app.MapGet(Route + "/{**path}", (string path) => File(root, path));
        }

        /// <summary>
        /// catalogue.json with the host the files are fetched from and each album's version:
        /// {"host", "assets": [{"file", "targets"}], "albums": [{"title", "cover", "file", "version", "collection"}]}.
        /// </summary>
        private static IResult Catalogue(string root, string host)
        {
            var map = JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(root, "catalogue.json"))).AsObject();
            map["host"] = host;
            foreach (JsonNode album in map["albums"].AsArray())
            {
                byte[] package = Package(root, (string)album["file"]);
                album["version"] = package == null ? null : Store.Hex(MD5.HashData(package));
            }
            return Api.Json(map);
        }

        private static readonly FileExtensionContentTypeProvider Types = new FileExtensionContentTypeProvider();

        private static IResult File(string root, string path)
        {
            byte[] package = Package(root, path);
            if (package != null)
                return Results.Bytes(package, "application/zip");
            string full = Path.GetFullPath(Path.Combine(root, path ?? string.Empty));
            if (!full.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !System.IO.File.Exists(full))
                return Results.NotFound();
            string type;
            return Results.Bytes(System.IO.File.ReadAllBytes(full), Types.TryGetContentType(full, out type) ? type : "application/octet-stream");
        }

        /// <summary>"name.zip" → the files of the folder data/collections/name, zipped; null when there is no such folder.</summary>
        private static byte[] Package(string root, string file)
        {
            if (file == null || !file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || file.IndexOfAny(new[] { '/', '\\' }) >= 0)
                return null;
            string folder = Path.Combine(root, Path.GetFileNameWithoutExtension(file));
            if (!Directory.Exists(folder) || !System.IO.File.Exists(Path.Combine(folder, "config.info")))
                return null;
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string path in Directory.GetFiles(folder).OrderBy(p => p, StringComparer.Ordinal))
                {
                    ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileName(path), CompressionLevel.Optimal);
                    entry.LastWriteTime = new DateTimeOffset(2017, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (Stream output = entry.Open())
                        output.Write(System.IO.File.ReadAllBytes(path));
                }
            }
            return stream.ToArray();
        }
    }
}
