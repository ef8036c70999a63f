// Stand-in for the app's content server (www.ixvalin.example): the resource list (.resources.arx XML), the data files
// under android/ and universal/, and the crash-report endpoint.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace StubServer
{
    /// <summary>One entry of the resource list.</summary>
    public sealed class Resource
    {
        public string key;
        public string path;
        public string hash;
        public bool required;
        public bool universal;
    }

    internal static class Content
    {
        /// <summary>Root element of the resource list: XmlSerializer's default for IxvaLin.Core.Data.ResourceList (a List of Resource).</summary>
        public const string ListRoot = "ArrayOfResource";

        public static void Map(WebApplication app, Store store, List<Resource> resources)
        {
            string list = ListXml(resources);
            string root = Path.Combine(store.DataDirectory, "content");
            app.MapGet("/content/{app}/.resources.arx", () => Results.Text(list, "text/xml", Encoding.UTF8));
            app.MapGet("/content/{app}/android/{**path}", (string path) => File(Path.Combine(root, "android"), path));
            app.MapGet("/content/{app}/universal/{**path}", (string path) => File(Path.Combine(root, "universal"), path));
            app.MapPost("/content/{app}/crashreport", async (HttpRequest req) => await Crash(store, req));
        }

        /// <summary>Reads data/content/resources.json and fills in each file's MD5 hash; entries without a file are dropped.</summary>
        public static List<Resource> LoadResources(string dataDirectory)
        {
            string root = Path.Combine(dataDirectory, "content");
            string manifest = Path.Combine(root, "resources.json");
            if (!System.IO.File.Exists(manifest))
                return new List<Resource>();
            var entries = JsonSerializer.Deserialize<List<Resource>>(System.IO.File.ReadAllText(manifest),
                new JsonSerializerOptions { IncludeFields = true });
            foreach (var r in entries)
            {
                string file = Path.Combine(root, r.universal ? "universal" : "android", r.path);
                r.hash = System.IO.File.Exists(file) ? Store.Hex(MD5.HashData(System.IO.File.ReadAllBytes(file))) : null;
                if (r.hash == null)
                    Console.Error.WriteLine("stub server: resource " + r.key + " has no file " + file);
            }
            return entries.Where(r => r.hash != null).ToList();
        }

        /// <summary>The list as XmlSerializer writes a list of Resource: no DTD, one element per field.</summary>
        public static string ListXml(IEnumerable<Resource> resources)
        {
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartDocument();
                w.WriteStartElement(ListRoot);
                foreach (var r in resources)
                {
                    w.WriteStartElement("Resource");
                    w.WriteElementString("key", r.key);
                    w.WriteElementString("path", r.path);
                    w.WriteElementString("hash", r.hash);
                    w.WriteElementString("required", r.required ? "true" : "false");
                    w.WriteElementString("universal", r.universal ? "true" : "false");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static readonly FileExtensionContentTypeProvider Types = new FileExtensionContentTypeProvider();

        private static IResult File(string folder, string path)
        {
            string full = Path.GetFullPath(Path.Combine(folder, path ?? string.Empty));
            if (!full.StartsWith(Path.GetFullPath(folder) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !System.IO.File.Exists(full))
                return Results.NotFound();
            string type;
            return Results.Bytes(System.IO.File.ReadAllBytes(full), Types.TryGetContentType(full, out type) ? type : "application/octet-stream");
        }

        /// <summary>Body "condition\r\n\r\nstack\r\n\r\nsystem info"; headers id and bundleIdentifier. Answers "true".</summary>
        private static async System.Threading.Tasks.Task<IResult> Crash(Store store, HttpRequest req)
        {
            string body = await Api.Body(req);
            if (string.IsNullOrEmpty(body))
                return Results.Text("false", "text/plain");
            lock (store.Sync)
                store.CrashReports.Add(new CrashReport
                {
                    device = req.Headers["id"].ToString(), bundleIdentifier = req.Headers["bundleIdentifier"].ToString(),
                    body = body, date = DateTime.Now
                });
            return Results.Text("true", "text/plain");
        }
    }
}
