using System.IO;
using System.Linq;
using Ixvalin.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Downloaded collections in the example's collections scene: catalogue, download, recognition, preview, comments.</summary>
public class CollectionsTests
{
    private const string List = "Canvas/Collections/List", Animals = List + "/RemoteAlbum(Clone)/Cover";

    private static string Text(string path) => World.Find(path).GetComponent<Text>().text;
    private static string Toast => Text("Canvas/Toast/Header/Text");
    private static RemoteAlbumViewModel[] Albums => World.Find(List).GetComponentsInChildren<RemoteAlbumViewModel>();
    private static string Remote => Path.Combine(Application.persistentDataPath, "remote");

    private static void Start(bool online = true)
    {
        World.Start(online, scene: AppScene.BuildCollections);
        World.Until(() => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>().ApplicationState == ApplicationState.Loaded, "Loaded");
        World.Do("click Canvas/Root/Dock/Collections");
    }

    /// <summary>Fetches the catalogue and downloads the first collection (Animals: targets cat and dog).</summary>
    private static void Download()
    {
        Start();
        World.Until(() => Albums.Length == 2, "the catalogue");
        World.Do("click " + Animals);
        World.Until(() => Albums[0].State == AlbumState.UpToDate, "the download");
    }

    private static void Scan(string target)
    {
        World.Do("click Canvas/Root/Dock/Scan");
        World.Until(() => GameObject.Find("ARCamera").GetComponent<RemoteRecoViewModel>().Initialized, "the data sets");
        World.Do("show " + target);
    }

    [Fact]
    public void The_catalogue_lists_two_collections_and_a_download_unpacks_one_with_its_version()
    {
        Start();
        World.Until(() => Albums.Length == 2, "the catalogue");
        Assert.Equal(new[] { "Animals", "Plants" }, Albums.Select(a => a.Item.Title));
        Assert.All(Albums, a => Assert.Equal(AlbumState.Downloadable, a.State));
        World.Until(() => World.Find(Animals).GetComponent<RawImage>().texture != null, "the cover");
        World.Do("click " + Animals);
        World.Until(() => Albums[0].State == AlbumState.UpToDate, "the download");
        Assert.True(File.Exists(Path.Combine(Remote, "animals", "animals.xml")));
        Assert.True(File.Exists(Path.Combine(Remote, "animals", "config.info")));
        Assert.Equal(Albums[0].Item.Version, File.ReadAllText(Path.Combine(Remote, "animals.version")));
        Assert.Equal(AlbumState.Downloadable, Albums[1].State);
    }

    [Fact]
    public void A_downloaded_target_is_recognised_and_its_scene_content_follows_it()
    {
        Download();
        Scan("cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene");
        Assert.Equal("Purring cat on the page", Text("cat/Cat/Label"));
        Assert.NotNull(GameObject.Find("cat/Cat").GetComponent<UnitySceneViewModel>());
        Assert.Null(GameObject.Find("EditorGizmos"));
        Assert.Equal(VuforiaMode.Remote, World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>().VuforiaMode);
    }

    [Fact]
    public void An_up_to_date_collection_opens_and_a_tapped_target_is_previewed_until_closed()
    {
        Download();
        World.Do("click " + Animals);
        World.Until(() => World.Find("Canvas/Collection/Images").transform.childCount == 2, "the collection's targets");
        Assert.Equal("Animals", Text("Canvas/Collection/Title"));
        Assert.Equal("Cat", Text("Canvas/Collection/Images/RemoteImage(Clone)/Title"));
        World.Do("click Canvas/Collection/Images/RemoteImage(Clone)/Image");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the preview");
        World.Do("click Canvas/Tracked/Header/Close");
        World.Until(() => GameObject.Find("cat/Cat") == null, "the preview closed");
    }

    [Fact]
    public void Comments_of_a_recognised_target_are_listed_and_posted_and_an_empty_one_is_refused()
    {
        Download();
        Scan("cat");
        const string C = "Canvas/Tracked/Comments/";
        World.Until(() => World.Find(C + "List").transform.childCount == 1, "the comments");
        Assert.Equal("My cat does that too.", Text(C + "List/Item(Clone)"));
        World.Do("type " + C + "Input Purrfect");
        World.Do("click " + C + "Send");
        World.Until(() => World.Find(C + "List").transform.childCount == 2, "the new comment");
        lock (World.Server.Store.Sync)
            Assert.Equal(("c1a0", "Purrfect"), (World.Server.Store.Comments.Last().target, World.Server.Store.Comments.Last().content));
        World.Do("type " + C + "Input \"\"");
        World.Do("click " + C + "Send");
        World.Until(() => Toast == "Comment cannot be empty", "the refusal");
    }

    [Fact]
    public void An_unreachable_catalogue_shows_its_toast()
    {
        Start(online: false);
        World.Until(() => Toast == "RemoteCheckFailed", "the toast");
        Assert.Empty(Albums);
    }

    [Fact]
    public void A_failed_download_shows_its_error_and_leaves_the_collection_downloadable()
    {
        Start();
        World.Until(() => Albums.Length == 2, "the catalogue");
        Albums[0].Item.Url += ".missing";
        World.Do("click " + Animals);
        World.Until(() => Toast == "UpdateDataFailed", "the error");
        Assert.Equal(AlbumState.Downloadable, Albums[0].State);
        Assert.False(Directory.Exists(Path.Combine(Remote, "animals")));
    }
}
