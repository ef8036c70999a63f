using System.Collections.Generic;
using System.Linq;
using IxvaLin.App;
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.UI;
using IxvaLin.Core.WebView;
using UnityEngine;
using Xunit;
using Image = UnityEngine.UI.Image;

/// <summary>The favourites list and the in-app browser of the AR canvas, through the example's scene and input lines.</summary>
public class ArScreensTests
{
    private readonly List<Event> events = new List<Event>();

    private void Record(Event e) => events.Add(e);

    private bool Seen(string name) => events.Any(e => e.Name == name);

    private void Run(System.Action test)
    {
        EventCenter.EventHandler += Record;
        try
        {
            World.Start();
            World.Until(() => Seen("TargetTracker/Started"), "TargetTracker started");
            test();
        }
        finally
        {
            EventCenter.EventHandler -= Record;
        }
    }

    private static bool ModelLoaded()
    {
        ARObjectManager manager = Object.FindObjectsOfType<ARObjectManager>().First(m => m.TrackbaleID == 1);
        return !manager.IsBusy && manager.transform.Find("Page1Model(Clone)") != null;
    }

    [Fact]
    public void Favourites_list_shows_the_saved_page_and_opens_its_content() => Run(() =>
    {
        SingleInstance<CollectionManager>.Instance.Clear();
        Preference.Language = Language.ChineseSimplified;
        World.Do("show 1");
        World.Until(() => Seen("TargetTracker/Target Found") && ModelLoaded(), "model of target 1 loaded");
        World.Do("click ARCanvas/Commands/Favorite");
        World.Do("click ARCanvas/Commands/CloseTarget");
        World.Until(() => Seen("TargetTracker/Asset Unloaded"), "Asset Unloaded");
        World.Do("click ARCanvas/Commands/Collection");
        Transform content = World.Find("ARCanvas/Collection/Scroll/Content").transform;
        World.Until(() => content.childCount == 1 && content.GetChild(0).Find("Thumb").GetComponent<Image>().sprite != null, "tile with thumbnail");
        Transform tile = content.GetChild(0);
        Assert.Equal("第一页", tile.Find("Name").GetComponent<MultiLangText>().text);
        Assert.Equal("第一页的立体模型", tile.Find("Desc").GetComponent<MultiLangText>().text);
        Assert.Null(World.Find("ARCanvas/Collection/EmptyHint"));
        World.Do("click ARCanvas/Collection/Scroll/Content/" + tile.name);
        Assert.Equal("book1/1", events.Last(e => e.Name == "UserActions/Open Collection Item").GetData<string>());
        World.Until(ModelLoaded, "content of the favourite loaded");
        World.Do("click ARCanvas/Collection/Close");
        World.Do("click ARCanvas/Preferences/DeleteCollections");
        World.Do("click ARCanvas/Commands/Collection");
        Assert.NotNull(World.Find("ARCanvas/Collection/EmptyHint"));
        Assert.Null(World.Find("ARCanvas/Collection/Scroll"));
    });

    [Fact]
    public void Open_site_shows_the_page_in_the_web_view_and_close_hides_it() => Run(() =>
    {
        const string url = "http://www.ixvalin.example/content/eyesarapp/.resources.arx";
        World.Do("click ARCanvas/Commands/OpenSite");
        UniWebView view = MonoMessenger<WebViewWrapper>.Instance.GetComponent<UniWebView>();
        World.Until(() => view.Content.Length > 0, "page loaded");
        Assert.Equal(url, view.url);
        Assert.Contains("<ArrayOfResource", view.Content);
        Assert.Null(World.Find("ARCanvas/Browser/WebView/Top/Stop"));
        Assert.True(view.IsShowing);
        Assert.True(view.insets.top > 0 && view.insets.top == view.insets.bottom);
        Assert.NotNull(World.Find("ARCanvas/Browser/WebView/Top/Refresh"));
        World.Do("click ARCanvas/Browser/WebView/Top/Close");
        Assert.False(view.IsShowing);
        Assert.Null(World.Find("ARCanvas/Browser/WebView"));
    });
}
