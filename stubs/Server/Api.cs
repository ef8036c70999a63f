// Stand-in for the app's web API servers (api.ixvalin.example and api.arplatform.example): users, bookmarks, images,
// albums, image search, comments and video upload, with the JSON wire formats the app's WebApi classes read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace StubServer
{
    internal static class Api
    {
        public static void Map(WebApplication app, Store store)
        {
            // users
            app.MapPost("/artools/users", async (HttpRequest req) => SignUp(store, await Fields(req)));
            app.MapGet("/artools/users", (HttpRequest req) => SignIn(store, req.Headers.Authorization.ToString()));
            app.MapPut("/artools/users", async (HttpRequest req) => ResetPassword(store, await Fields(req)));
            // bookmarks
            app.MapGet("/artools/bookmarks", (HttpRequest req) => GetBookmarks(store, req.Query["token"]));
            app.MapPost("/artools/bookmarks", async (HttpRequest req) => AddBookmark(store, req.Query["token"], await Fields(req)));
            app.MapPut("/artools/bookmarks", async (HttpRequest req) => SyncBookmarks(store, req.Query["token"], await Body(req)));
            app.MapDelete("/artools/bookmarks/{buid}", (HttpRequest req, string buid) => DeleteBookmark(store, req.Query["token"], buid));
            // images, albums, search (the first two on api.arplatform.example, search on api.ixvalin.example)
            app.MapGet("/artools/images/{iuid}", (HttpRequest req, string iuid) => GetImage(store, req.Query["token"], iuid));
            app.MapGet("/artools/albums/{auid}", (HttpRequest req, string auid) => GetAlbum(store, req.Query["token"], auid));
            app.MapGet("/artools/search/images", (HttpRequest req) =>
                SearchImages(store, req.Query["token"], req.Query["vuid"], req.Query["expand"] == "true"));
            // comments
            app.MapGet("/cydaria/comments", (HttpRequest req) => GetComments(store, req.Query["target"]));
            app.MapPost("/cydaria/comments", async (HttpRequest req) =>
                PostComment(store, req.Query["target"], req.Headers["X-Device"].ToString(), await Fields(req)));
            // videos: with a token (artools) or anonymous (cydaria)
            app.MapPost("/artools/videos", async (HttpRequest req) => await UploadVideo(store, req, req.Query["token"].ToString()));
            app.MapPost("/cydaria/videos", async (HttpRequest req) => await UploadVideo(store, req, null));
        }

        private static readonly JsonSerializerOptions JsonOptions =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static string Date(DateTime date)
        {
            // A space instead of 'T' keeps Json.NET from turning the string into a DateTime token on the client.
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        internal static IResult Json(JsonNode node, int status = 200)
        {
            return Results.Text(node.ToJsonString(JsonOptions), "application/json", Encoding.UTF8, status);
        }

        internal static IResult Error(int status, int code, string info) => Json(new JsonObject { ["error"] = code, ["info"] = info }, status);

        /// <summary>
        /// Form fields of a url-encoded or multipart body; a body sent with another type (a PUT of the form's
        /// bytes) is parsed as url-encoded text.
        /// </summary>
        internal static async Task<Dictionary<string, string>> Fields(HttpRequest req)
        {
            if (req.HasFormContentType)
            {
                var form = await req.ReadFormAsync();
                return form.ToDictionary(f => f.Key, f => f.Value.ToString());
            }
            return QueryHelpers.ParseQuery(await Body(req)).ToDictionary(f => f.Key, f => f.Value.ToString());
        }

        internal static async Task<string> Body(HttpRequest req)
        {
            using (var reader = new StreamReader(req.Body, Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        private static string Get(Dictionary<string, string> fields, string key) => fields.TryGetValue(key, out var value) ? value : null;

        private static JsonObject UserJson(User user, Session session)
        {
            return new JsonObject
            {
                ["uuid"] = user.uuid, ["name"] = user.name, ["email"] = user.email, ["avatar"] = user.avatar ?? string.Empty,
                ["token"] = session.token, ["expiration"] = Date(session.expiration)
            };
        }

        private static IResult SignUp(Store store, Dictionary<string, string> f)
        {
            string name = Get(f, "name"), email = Get(f, "email"), password = Get(f, "password");
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^[\w.\-]{2,32}$"))
                return Error(400, 120, "Invalid user name");
            if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return Error(400, 121, "Invalid e-mail address");
            if (string.IsNullOrEmpty(password) || password.Length < 6)
                return Error(400, 122, "Password must have at least 6 characters");
            lock (store.Sync)
            {
                if (store.Users.Any(u => string.Equals(u.name, name, StringComparison.OrdinalIgnoreCase)))
                    return Error(400, 123, "User name already exists");
                if (store.Users.Any(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase)))
                    return Error(400, 124, "E-mail address already registered");
                var user = new User
                {
                    uuid = Store.NextId(store.Users, u => u.uuid), name = name, email = email,
                    passwordMd5 = Store.Md5Hex(password), avatar = string.Empty
                };
                store.Users.Add(user);
                return Json(UserJson(user, store.OpenSession(user)));
            }
        }

        /// <summary>Authorization: Basic base64("IXVALIN" + name + ":" + md5hex(password)); the name may be the e-mail.</summary>
        private static IResult SignIn(Store store, string authorization)
        {
            string decoded = null;
            if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try { decoded = Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())); }
                catch (FormatException) { }
            }
            int colon = decoded == null ? -1 : decoded.LastIndexOf(':');
            if (colon < 0 || !decoded.StartsWith("IXVALIN", StringComparison.Ordinal))
                return Error(400, 102, "Authorization failed");
            string name = decoded.Substring(7, colon - 7), hash = decoded.Substring(colon + 1);
            lock (store.Sync)
            {
                var user = store.FindAccount(name);
                if (user == null || !string.Equals(user.passwordMd5, hash, StringComparison.OrdinalIgnoreCase))
                    return Error(400, 100, "User name and password do not match");
                if (user.banned)
                    return Error(400, 101, "This account is temporarily banned");
                return Json(UserJson(user, store.OpenSession(user)));
            }
        }

        /// <summary>Body "uname=&lt;account&gt;" (name or e-mail); a reset mail with a one-time code goes to the outbox.</summary>
        private static IResult ResetPassword(Store store, Dictionary<string, string> f)
        {
            string account = Get(f, "uname");
            lock (store.Sync)
            {
                var user = string.IsNullOrEmpty(account) ? null : store.FindAccount(account);
                if (user == null)
                    return Error(400, 130, "No account for " + account);
                string code = Store.Hex(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8));
                store.Mails.Add(new Mail
                {
                    to = user.email, subject = "Password reset",
                    body = "Hello " + user.name + ", your password reset code is " + code
                });
                return Json(new JsonObject { ["info"] = "A password reset mail has been sent to " + user.email });
            }
        }

        private static JsonObject BookmarkJson(Store store, Bookmark b)
        {
            var image = store.Images.FirstOrDefault(i => i.iuid == b.iuid);
            return new JsonObject
            {
                ["buid"] = b.buid, ["iuid"] = b.iuid, ["meta"] = b.meta ?? string.Empty,
                ["thumb"] = image != null ? image.thumb ?? string.Empty : string.Empty,
                ["name"] = image != null ? image.name : string.Empty, ["date"] = Date(b.date)
            };
        }

        private static JsonArray BookmarkList(Store store, User user)
        {
            return new JsonArray(store.Bookmarks.Where(b => b.uuid == user.uuid).OrderByDescending(b => b.date)
                .Select(b => (JsonNode)BookmarkJson(store, b)).ToArray());
        }

        /// <summary>Adds a bookmark, or updates the meta of the user's bookmark on the same image.</summary>
        private static Bookmark Upsert(Store store, User user, int iuid, string meta)
        {
            var bookmark = store.Bookmarks.FirstOrDefault(b => b.uuid == user.uuid && b.iuid == iuid);
            if (bookmark == null)
            {
                bookmark = new Bookmark { buid = Store.NextId(store.Bookmarks, b => b.buid), uuid = user.uuid, iuid = iuid };
                store.Bookmarks.Add(bookmark);
            }
            bookmark.meta = meta ?? string.Empty;
            bookmark.date = DateTime.Now;
            return bookmark;
        }

        private static IResult GetBookmarks(Store store, string token)
        {
            lock (store.Sync)
            {
                var user = store.UserOf(token);
                // 403: the client signs the user out without reading the body.
                return user == null ? Error(403, 300, "Unauthorized") : Json(BookmarkList(store, user));
            }
        }

        private static IResult AddBookmark(Store store, string token, Dictionary<string, string> f)
        {
            int iuid;
            lock (store.Sync)
            {
                var user = store.UserOf(token);
                if (user == null)
                    return Error(403, 310, "Unauthorized");
                if (!int.TryParse(Get(f, "iuid"), out iuid) || !store.Images.Any(i => i.iuid == iuid))
                    return Error(400, 310, "No such image");
                return Json(BookmarkJson(store, Upsert(store, user, iuid, Get(f, "meta"))));
            }
        }

        private static IResult DeleteBookmark(Store store, string token, string buidText)
        {
            int buid;
            lock (store.Sync)
            {
                var user = store.UserOf(token);
                if (user == null)
                    return Error(403, 320, "Unauthorized");
                int.TryParse(buidText, out buid);
                var bookmark = store.Bookmarks.FirstOrDefault(b => b.buid == buid && b.uuid == user.uuid);
                if (bookmark == null)
                    return Error(400, 320, "No such bookmark");
                store.Bookmarks.Remove(bookmark);
                return Json(new JsonObject { ["info"] = "Bookmark " + buid + " deleted" });
            }
        }

        /// <summary>
        /// Body: a JSON array of (iuid, meta) pairs, each an object with one integer and one string member (any names)
        /// or a two-element array. Each pair is added or updated; the answer is the user's whole list.
        /// </summary>
        private static IResult SyncBookmarks(Store store, string token, string body)
        {
            var pairs = new List<Tuple<int, string>>();
            try
            {
                foreach (var item in JsonNode.Parse(body) as JsonArray ?? throw new InvalidOperationException())
                {
                    var values = item is JsonObject o ? o.Select(p => p.Value) : (item as JsonArray ?? throw new InvalidOperationException()).AsEnumerable();
                    var list = values.Where(v => v is JsonValue).Cast<JsonValue>().ToList();
                    var id = list.First(v => v.TryGetValue<int>(out _));
                    var meta = list.FirstOrDefault(v => v.TryGetValue<string>(out _));
                    pairs.Add(Tuple.Create(id.GetValue<int>(), meta == null ? string.Empty : meta.GetValue<string>()));
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is ArgumentNullException)
            {
                return Error(400, 330, "Invalid bookmark list");
            }
            lock (store.Sync)
            {
                var user = store.UserOf(token);
                if (user == null)
                    return Error(403, 330, "Unauthorized");
                foreach (var pair in pairs.Where(p => store.Images.Any(i => i.iuid == p.Item1)))
                    Upsert(store, user, pair.Item1, pair.Item2);
                return Json(BookmarkList(store, user));
            }
        }

        private static JsonObject ImageJson(Image image, bool owner)
        {
            // The scene is sent URL-escaped; the client unescapes it before parsing.
            var json = new JsonObject
            {
                ["iuid"] = image.iuid, ["name"] = image.name,
                ["json"] = Uri.EscapeDataString(image.scene == null ? "{}" : image.scene.ToJsonString()),
                ["src"] = image.src ?? string.Empty, ["vuid"] = image.vuid ?? string.Empty
            };
            if (owner)
            {
                json["usage"] = image.usage;
                json["allowance"] = image.allowance;
                json["marked"] = image.marked;
                json["published"] = image.published;
            }
            return json;
        }

        private static JsonObject AlbumJson(Store store, Album album, bool owner, bool expandUser)
        {
            var json = new JsonObject
            {
                ["auid"] = album.auid, ["name"] = album.name, ["created"] = Date(album.created),
                ["thumb"] = album.thumb ?? string.Empty, ["public"] = album.@public
            };
            if (owner)
            {
                json["usage"] = album.usage;
                json["draft"] = album.draft;
            }
            var user = expandUser ? store.Users.FirstOrDefault(u => u.uuid == album.uuid) : null;
            if (user != null)
                json["user"] = new JsonObject { ["uuid"] = user.uuid, ["name"] = user.name, ["avatar"] = user.avatar ?? string.Empty };
            else
                json["uuid"] = album.uuid;
            return json;
        }

        private static bool Owns(User viewer, Album album) => viewer != null && album != null && viewer.uuid == album.uuid;

        private static IResult GetImage(Store store, string token, string iuidText)
        {
            int iuid;
            lock (store.Sync)
            {
                var viewer = store.UserOf(token);
                if (!string.IsNullOrEmpty(token) && viewer == null)
                    return Error(403, 201, "Token expired");
                int.TryParse(iuidText, out iuid);
                var image = store.Images.FirstOrDefault(i => i.iuid == iuid);
                var album = image == null ? null : store.AlbumOf(image);
                if (image == null || !Store.Visible(album, viewer))
                    return Error(400, 202, "No such image");
                var json = ImageJson(image, Owns(viewer, album));
                json["auid"] = image.auid;
                return Json(json);
            }
        }

        private static IResult GetAlbum(Store store, string token, string auidText)
        {
            int auid;
            lock (store.Sync)
            {
                var viewer = store.UserOf(token);
                if (!string.IsNullOrEmpty(token) && viewer == null)
                    return Error(403, 231, "Token expired");
                int.TryParse(auidText, out auid);
                var album = store.Albums.FirstOrDefault(a => a.auid == auid);
                if (!Store.Visible(album, viewer))
                    return Error(400, 230, "No such album");
                return Json(AlbumJson(store, album, Owns(viewer, album), false));
            }
        }

        /// <summary>The images visible to the caller whose cloud target id equals vuid; expand embeds album and owner.</summary>
        private static IResult SearchImages(Store store, string token, string vuid, bool expand)
        {
            lock (store.Sync)
            {
                var viewer = store.UserOf(token);
                if (!string.IsNullOrEmpty(token) && viewer == null)
                    return Error(403, 600, "Token expired");
                var found = new JsonArray();
                foreach (var image in store.Images.Where(i => !string.IsNullOrEmpty(vuid) && i.vuid == vuid))
                {
                    var album = store.AlbumOf(image);
                    if (!Store.Visible(album, viewer))
                        continue;
                    var json = ImageJson(image, Owns(viewer, album));
                    if (expand)
                        json["album"] = AlbumJson(store, album, Owns(viewer, album), true);
                    else
                        json["auid"] = image.auid;
                    found.Add(json);
                }
                return found.Count == 0 ? Error(400, 600, "No image matches target " + vuid) : Json(found);
            }
        }

        private static IResult GetComments(Store store, string target)
        {
            if (string.IsNullOrEmpty(target))
                return Error(400, 500, "No target");
            lock (store.Sync)
            {
                return Json(new JsonArray(store.Comments.Where(c => c.target == target).OrderBy(c => c.date)
                    .Select(c => (JsonNode)new JsonObject
                    {
                        ["cuid"] = c.cuid, ["duid"] = c.duid ?? string.Empty, ["content"] = c.content, ["date"] = Date(c.date)
                    }).ToArray()));
            }
        }

        /// <summary>The author is the device id from the X-Device header.</summary>
        private static IResult PostComment(Store store, string target, string device, Dictionary<string, string> f)
        {
            string content = Get(f, "content");
            if (string.IsNullOrEmpty(target) || string.IsNullOrWhiteSpace(content))
                return Error(400, 510, "Empty comment or no target");
            lock (store.Sync)
            {
                var comment = new Comment
                {
                    cuid = Store.NextId(store.Comments, c => c.cuid), target = target, duid = device,
                    content = content, date = DateTime.Now
                };
                store.Comments.Add(comment);
                return Json(new JsonObject { ["cuid"] = comment.cuid, ["date"] = Date(comment.date) });
            }
        }

        private static async Task<IResult> UploadVideo(Store store, HttpRequest req, string token)
        {
            User user = null;
            if (token != null)
            {
                lock (store.Sync)
                    user = store.UserOf(token);
                if (user == null)
                    return Error(403, 400, "Unauthorized");
            }
            if (!req.HasFormContentType)
                return Error(400, 400, "Expected a multipart form");
            var form = await req.ReadFormAsync();
            var file = form.Files.GetFile("file");
            if (file == null || file.Length == 0)
                return Error(400, 400, "No video file");
            var data = new MemoryStream();
            await file.CopyToAsync(data);
            bool embeded = form["embeded"].ToString() == "true";
            Video video;
            lock (store.Sync)
            {
                video = new Video
                {
                    id = Store.NextId(store.Videos, v => v.id), uuid = user == null ? 0 : user.uuid, name = file.FileName,
                    contentType = string.IsNullOrEmpty(file.ContentType) ? "video/mp4" : file.ContentType,
                    data = data.ToArray(), embeded = embeded, date = DateTime.Now
                };
                store.Videos.Add(video);
            }
            // Embedded: a page that plays the video; otherwise the file itself.
            string href = req.Scheme + "://" + req.Host + "/videos/" + video.id + (embeded ? string.Empty : ".mp4");
            return Json(new JsonObject { ["embeded"] = embeded, ["href"] = href });
        }
    }
}
