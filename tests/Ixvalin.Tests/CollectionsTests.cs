/*
 * These tests cover the collections scene: the catalogue from the stub server, album downloads
 * unpacked under persistentDataPath/remote, recognition of the downloaded targets, previews,
 * closing content and comments. Start opens the scene and waits for the catalogue twice, once at
 * start-up and once after the dock's Collections click. Download builds on Start by fetching the
 * first album, and Scan switches to the camera and shows a target. Many steps wait on UI paths and
 * view-model states rather than fixed frame counts.
 */
using System.IO;
using System.Linq;
using Ixvalin.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;
using Vuforia;
using Xunit;

/// <summary>Downloaded collections in the example's collections scene: catalogue, download, recognition, preview, comments.</summary>
public class CollectionsTests
{
    /// <summary>
    /// Animals is the Cover of the first RemoteAlbum clone in the list, which the catalogue test
    /// shows is the Animals album.
    /// </summary>
    private const string List = "Canvas/Collections/List", Animals = List + "/RemoteAlbum(Clone)/Cover";

    private static string Text(string path) => World.Find(path).GetComponent<Text>().text;
    private static string Toast => Text("Canvas/Toast/Header/Text");
    /// <summary>
    /// The albums are read again on each access, so after the catalogue reloads these are the new
    /// view models, in list order.
    /// </summary>
    private static RemoteAlbumViewModel[] Albums => World.Find(List).GetComponentsInChildren<RemoteAlbumViewModel>();
    private static bool Loaded => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>().ApplicationState == ApplicationState.Loaded;
    private static RemoteAlbumListViewModel Catalogue => World.Find("Canvas/Collections").GetComponent<RemoteAlbumListViewModel>();
    /// <summary>
    /// Downloaded collections go to the remote folder as a folder per album with a version file
    /// beside it.
    /// </summary>
    private static string Remote => Path.Combine(Application.persistentDataPath, "remote");

    private static void Start(bool online = true)
    {
        World.Start(online, scene: AppScene.BuildCollections);
        // The scene fetches the catalogue as it starts, the dock's Collections button once more.
        World.Until(() => Loaded && (!online || Catalogue.Items != null), "Loaded and the catalogue");
        // The catalogue's array reference is kept so that the second fetch can be detected by the
        // reference changing, not by its contents.
        RemoteMap.Album[] first = Catalogue.Items;
        World.Do("click Canvas/Root/Dock/Collections");
        // Offline there is no catalogue to reload, so the second wait is skipped.
        if (online) World.Until(() => Catalogue.Items != first, "the catalogue again");
    }

    /// <summary>Fetches the catalogue and downloads the first collection (Animals: targets cat and dog).</summary>
    private static void Download()
    {
        Start();
        World.Until(() => Albums.Length == 2, "the catalogue");
        World.Do("click " + Animals);
        // UpToDate on the first album marks the end of the download and unpacking.
        World.Until(() => Albums[0].State == AlbumState.UpToDate, "the download");
    }

    private static void Scan(string target)
    {
        World.Do("click Canvas/Root/Dock/Scan");
        // Showing a target before the remote data sets are initialised would not be recognised, so
        // Scan waits for Initialized first.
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
        // The cover's texture must load before the click, so the test checks that the cover image
        // is shown as well.
        World.Until(() => World.Find(Animals).GetComponent<RawImage>().texture != null, "the cover");
        World.Do("click " + Animals);
        World.Until(() => Albums[0].State == AlbumState.UpToDate, "the download");
        Assert.True(File.Exists(Path.Combine(Remote, "animals", "animals.xml")));
        Assert.True(File.Exists(Path.Combine(Remote, "animals", "config.info")));
        // The version file holds the catalogue item's version text, which marks the album as
        // current.
        Assert.Equal(Albums[0].Item.Version, File.ReadAllText(Path.Combine(Remote, "animals.version")));
        // Only the clicked album is downloaded; the second stays Downloadable.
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
        // The loaded scene must not bring editor gizmo objects into the player scene.
        Assert.Null(GameObject.Find("EditorGizmos"));
        Assert.Equal(VuforiaMode.Remote, World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>().VuforiaMode);
    }

    [Fact]
    public void An_up_to_date_collection_opens_a_tapped_target_is_previewed_until_closed_and_Scan_then_recognises_it()
    {
        Download();
        World.Do("click " + Animals);
        // Two images are the Animals album's two targets, cat and dog.
        World.Until(() => World.Find("Canvas/Collection/Images").transform.childCount == 2, "the collection's targets");
        Assert.Equal("Animals", Text("Canvas/Collection/Title"));
        Assert.Equal("Cat", Text("Canvas/Collection/Images/RemoteImage(Clone)/Title"));
        World.Do("click Canvas/Collection/Images/RemoteImage(Clone)/Image");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the preview");
        World.Do("click Canvas/Tracked/Header/Close");
        World.Until(() => GameObject.Find("cat/Cat") == null, "the preview closed");
        // Closing the preview pauses the camera; Scan resumes it.
        World.Until(() => !CameraDevice.Instance.IsActive(), "the camera paused");
        Scan("cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene");
    }

    [Fact]
    public void Content_lost_and_then_closed_goes_from_the_camera_and_comes_back_once()
    {
        Download();
        Scan("cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene");
        World.Do("hide cat");
        Transform camera = GameObject.Find("Main Camera").transform;
        // When the cat is lost, its content moves in front of the camera as the camera's only
        // child.
        World.Until(() => camera.childCount == 1, "the content in front of the camera");
        World.Do("click Canvas/Tracked/Header/Close");
        World.Until(() => camera.childCount == 0, "the content gone");
        World.Do("show cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene again");
        // One more frame lets any second copy appear before the check that exactly one scene view
        // model sits under the cat.
        Player.Run(1);
        Assert.Single(GameObject.Find("cat").GetComponentsInChildren<UnitySceneViewModel>());
    }

    [Fact]
    public void Closing_a_target_while_its_bundle_loads_stops_the_load_and_leaves_the_bundle_loadable_again()
    {
        Download();
        World.Do("click " + Animals);
        World.Until(() => World.Find("Canvas/Collection/Images").transform.childCount == 2, "the collection's targets");
        World.Do("click Canvas/Collection/Images/RemoteImage(Clone)/Image");
        // The null-conditional chain yields null, and so false, until the cat exists and its
        // bundle has given its scene names.
        World.Until(() => GameObject.Find("cat")?.GetComponent<RemoteTrackableViewModel>().sceneNames?.Length > 0, "the bundle");
        World.Do("click Canvas/Tracked/Header/Close");
        World.Until(() => !CameraDevice.Instance.IsActive(), "the camera paused");
        Scan("cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene after the closed preview");
        World.Do("hide cat");
        World.Do("click Canvas/Tracked/Header/Close");
        World.Until(() => GameObject.Find("cat/Cat") == null, "the content gone");
        World.Do("show cat");
        // Loading means the bundle is being fetched again after the earlier close destroyed the
        // content.
        World.Until(() => World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>().TargetState == TargetState.Loading, "the download");
        World.Do("hide cat");
        World.Do("click Canvas/Tracked/Header/Close");
        // RunUntil returns false when the content never appears within the given limit, so the
        // closed load must not complete.
        Assert.False(Player.RunUntil(() => GameObject.Find("cat/Cat") != null, 3), "the closed target's content");
        Assert.Equal(TargetState.Destroyed, World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>().TargetState);
    }

    [Fact]
    public void A_broken_data_set_and_one_without_its_config_leave_the_other_collections_recognised()
    {
        Download();
        // This is the second album's cover, Plants; both albums are downloaded before they are
        // altered.
        World.Do("click " + List + "/RemoteAlbum(Clone)#2/Cover");
        World.Until(() => Albums[1].State == AlbumState.UpToDate, "the second download");
        File.Delete(Path.Combine(Remote, "plants", "config.info"));
        Directory.CreateDirectory(Path.Combine(Remote, "broken"));
        // The broken data set's XML has an opening tag and nothing else, and Plants has lost its
        // config.info, which leaves two unusable collections beside Animals.
        File.WriteAllText(Path.Combine(Remote, "broken", "broken.xml"), "<QCARConfig>");
        var log = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (text, stack, type) => log.Add(text);
        Scan("cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene");
        // The message prefix is matched as the code logs it; none may appear for the good
        // collection.
        Assert.DoesNotContain(log, l => l.StartsWith("Failed to active"));
    }

    [Fact]
    public void Content_closed_while_its_loading_indicator_is_still_coming_leaves_no_indicator()
    {
        Download();
        Scan("cat");
        TrackedViewModel tracked = World.Find("Canvas/Tracked").GetComponent<TrackedViewModel>();
        World.Until(() => tracked.TargetState == TargetState.Loading, "the cat loading");
        // Close is clicked while the cat is still loading, before the progress indicator can be
        // cleaned up by a normal finish.
        World.Do("click Canvas/Tracked/Header/Close");
        Player.Run(30);
        // Thirty frames are allowed for the indicator to appear late; it must not be left in the
        // scene.
        Assert.Null(GameObject.Find("ProgressPie(Clone)"));
    }

    [Fact]
    public void After_a_restart_a_first_Scan_recognises_a_downloaded_collection()
    {
        Download();
        string data = Settings.Data;
        // The second start reuses the first run's data directory, so the downloaded Animals album
        // is already there and no download is needed.
        World.Start(beforeScene: () => Settings.Data = data, scene: AppScene.BuildCollections);
        World.Until(() => Loaded && Catalogue.Items != null, "Loaded and the catalogue");
        Scan("cat");
        World.Until(() => GameObject.Find("cat/Cat/Label") != null, "the cat's scene");
    }

    [Fact]
    public void Comments_of_a_recognised_target_are_listed_and_posted_and_an_empty_one_is_refused()
    {
        Download();
        Scan("cat");
        const string C = "Canvas/Tracked/Comments/";
        // The server's store starts with one comment for the cat, which is listed as one Item
        // clone.
        World.Until(() => World.Find(C + "List").transform.childCount == 1, "the comments");
        Assert.Equal("My cat does that too.", Text(C + "List/Item(Clone)"));
        World.Do("type " + C + "Input Purrfect");
        World.Do("click " + C + "Send");
        World.Until(() => World.Find(C + "List").transform.childCount == 2, "the new comment");
        lock (World.Server.Store.Sync)
            Assert.Equal(("c1a0", "Purrfect"), (World.Server.Store.Comments.Last().target, World.Server.Store.Comments.Last().content));
        // Typing two quote marks enters an empty string, which the Send button must refuse with a
        // toast instead of posting.
        World.Do("type " + C + "Input \"\"");
        World.Do("click " + C + "Send");
        World.Until(() => Toast == "Comment cannot be empty", "the refusal");
    }

    [Fact]
    public void An_unreachable_catalogue_shows_its_toast()
    {
        Start(online: false);
        // The toast shows a key-like text, not a sentence, and the list stays empty.
        World.Until(() => Toast == "RemoteCheckFailed", "the toast");
        Assert.Empty(Albums);
    }

    [Fact]
    public void A_failed_download_shows_its_error_and_leaves_the_collection_downloadable()
    {
        Start();
        World.Until(() => Albums.Length == 2, "the catalogue");
        // Appending to the item's URL in memory makes only this download fail; the catalogue is
        // untouched.
        Albums[0].Item.Url += ".missing";
        World.Do("click " + Animals);
        World.Until(() => Toast == "UpdateDataFailed", "the error");
        Assert.Equal(AlbumState.Downloadable, Albums[0].State);
        // A failed download leaves no partial album folder behind.
        Assert.False(Directory.Exists(Path.Combine(Remote, "animals")));
    }
}
