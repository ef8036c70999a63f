// The scene of downloaded collections (example/start.sh collections): the same shell with the downloaded-collections
// recogniser in place of the cloud one, the collection list and a collection's targets, the comments under the
// tracked screen, and the prefabs their views load from Resources, as the scene file would hold them. Plain data.
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.View;
using Ixvalin.External;
using UnityEngine;
using UnityEngine.UI;
using Prefabs = UnityStub.Prefabs;

public static partial class AppScene
{
    /// <summary>
    /// Creates every object of the collections scene: the AR camera without the AppLauncher chain of the other code
    /// family, whose data sets' targets the recogniser would take for its own.
    /// </summary>
    public static void BuildCollections()
    {
        GameObject arCamera = new GameObject("ARCamera");
        arCamera.AddComponent<Vuforia.VuforiaBehaviour>();
        Child(arCamera, "Camera").AddComponent<Camera>();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        BuildShell();
        BuildWebScreens();
        BuildRemoteReco();
    }

    /// <summary>Recognition of downloaded collections: the catalogue, the collections, their targets and comments.</summary>
    private static void BuildRemoteReco()
    {
        Transform canvas = GameObject.Find("Canvas").transform;
        GameObject arCamera = GameObject.Find("ARCamera");
        arCamera.AddComponent<RemoteRecoViewModel>();
        arCamera.AddComponent<RemoteReco>();

        // The catalogue's collections; the dock's Collections button fetches the catalogue and shows them.
        GameObject listObject = Screen("Collections", canvas, 0, typeof(RemoteAlbumListViewModel), typeof(RemoteAlbumList));
        RemoteAlbumList list = listObject.GetComponent<RemoteAlbumList>();
        Set(list, "_list", UI("List", listObject.transform, 1080, 1700, typeof(VerticalLayoutGroup)).GetComponent<VerticalLayoutGroup>());
        ButtonUI("Close", listObject.transform, "Close").onClick.AddPersistentListener(list, "Hide");
        Button collections = ButtonUI("Collections", GameObject.Find("Canvas/Root/Dock").transform, "Collections");
        ExternalSender check = collections.gameObject.AddComponent<ExternalSender>();
        check.message = ExternalSender.CommandType.CheckRemote;
        collections.onClick.AddPersistentListener(check, "Send");
        collections.onClick.AddPersistentListener(list, "Show");
        // The catalogue is fetched when the scene starts too, so a first Scan recognises downloaded collections.
        GameObject updater = new GameObject("RemoteUpdater", typeof(RemoteUpdaterViewModel));
        updater.SetActive(false);
        ExternalReceiver onStart = updater.AddComponent<ExternalReceiver>();
        onStart.message = ExternalReceiver.MessageType.Start;
        Set(onStart.method, "_component", check);
        Set(onStart.method, "_member", "Send");
        Set(onStart.method, "_signature", "Send");
        updater.SetActive(true);

        // An opened collection's targets; tapping one previews its content.
        GameObject itemObject = Screen("Collection", canvas, 0, typeof(RemoteAlbumItemViewModel), typeof(RemoteAlbumItem));
        RemoteAlbumItem item = itemObject.GetComponent<RemoteAlbumItem>();
        Set(item, "_title", Text<Text>("Title", itemObject.transform));
        Set(item, "_list", UI("Images", itemObject.transform, 1080, 1600, typeof(VerticalLayoutGroup)).GetComponent<VerticalLayoutGroup>());
        ButtonUI("Close", itemObject.transform, "Close").onClick.AddPersistentListener(item, "Hide");

        // Comments of the recognised target: the shell's comments view model, under the tracked screen, with its view.
        GameObject commentsObject = GameObject.Find("Comments");
        commentsObject.transform.SetParent(GameObject.Find("Canvas/Tracked").transform, false);
        Comments comments = commentsObject.AddComponent<Comments>();
        Set(comments, "_list", UI("List", commentsObject.transform, 1080, 600, typeof(VerticalLayoutGroup)).GetComponent<VerticalLayoutGroup>());
        Text row = Text<Text>("Item", commentsObject.transform);
        row.gameObject.SetActive(false);
        Set(comments, "_item", row);
        Set(comments, "_input", Input("Input", commentsObject.transform));
        ButtonUI("Send", commentsObject.transform, "Send").onClick.AddPersistentListener(comments, "Send");

        RegisterRemotePrefabs();
    }

    /// <summary>The prefabs the collection views load from Resources/Views.</summary>
    private static void RegisterRemotePrefabs()
    {
        GameObject album = Prefabs.New("RemoteAlbum");
        album.AddComponent<RectTransform>();
        album.AddComponent<RemoteAlbumViewModel>();
        RemoteAlbum albumView = album.AddComponent<RemoteAlbum>();
        Set(albumView, "_title", Text<Text>("Title", album.transform));
        RawImage cover = UI("Cover", album.transform, 1000, 500, typeof(CanvasRenderer), typeof(RawImage), typeof(AspectRatioFitter), typeof(Button)).GetComponent<RawImage>();
        cover.GetComponent<Button>().onClick.AddPersistentListener(albumView, "OnClick");
        Set(albumView, "_image", cover);
        foreach (string state in new[] { "downloadable", "updatable", "uptodate" })
            Set(albumView, "_" + state, Sprite.Create(new Texture2D(2, 2) { name = state }, new Rect(0, 0, 2, 2), Vector2.zero));
        Set(albumView, "_indicator", Text<Image>("Indicator", album.transform));
        GameObject progress = UI("Progress", album.transform, 200, 200);
        Set(albumView, "_progress", progress);
        Set(albumView, "_progressText", Text<Text>("Text", progress.transform));
        Set(albumView, "_mask", Text<Image>("Mask", album.transform).gameObject);
        Prefabs.Register("Views/RemoteAlbum", album);

        GameObject image = Prefabs.New("RemoteImage");
        image.AddComponent<RectTransform>();
        image.AddComponent<RemoteImageVewModel>();
        RemoteImage imageView = image.AddComponent<RemoteImage>();
        Set(imageView, "_title", Text<Text>("Title", image.transform));
        RawImage thumb = UI("Image", image.transform, 300, 300, typeof(CanvasRenderer), typeof(RawImage), typeof(Button)).GetComponent<RawImage>();
        thumb.GetComponent<Button>().onClick.AddPersistentListener(imageView, "OnClick");
        Set(imageView, "_image", thumb);
        Prefabs.Register("Views/RemoteImage", image);
    }
}
