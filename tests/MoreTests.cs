// M1: the more-games page, through the example's More scene.
using System.Linq;
using UnityEngine;
using Xunit;

public class MoreTests
{
    /// <summary>
    /// Single throws unless exactly one image has that sprite name, so a duplicated or missing app
    /// fails here.
    /// </summary>
    static UISprite App(string sprite) { return MoreScene.Manager.imgs.Single(s => s.spriteName == sprite); }

    /// <summary>
    /// An app counts as installed when its "get" mark shows. The ordinal sort lets the result be
    /// compared with the literal lists below.
    /// </summary>
    static string[] Installed() { return MoreScene.Manager.imgs.Where(s => s.transform.Find("get").GetComponent<UISprite>().enabled).Select(s => s.spriteName).OrderBy(s => s, System.StringComparer.Ordinal).ToArray(); }

    [Fact]
    public void MoreGamesListsOtherAppsGreysInstalledOnesAndOpensStorePages()
    {
        Scene.Load("More");
        // Counting the logs first lets the later checks see only this test's URLs and events.
        int urls = EngineHost.OpenedUrls.Count, events = AndroidGoogleAnalytics.Log.Count;
        Assert.Equal(new[] { "bb", "block_pop", "blockpuzzle2", "blockpuzzle4", "blockpuzzle8x8", "blockpuzzle_1", "brick2", "bricks", "bubble_pop",
            "drawpuzzle", "hexa", "hexa2", "jewelpuzzle_2", "maze", "mazerun", "monster2048", "newbricks2", "numbercoloring", "popblock", "stitchcoloring", "tetris2" },
            MoreScene.Manager.imgs.Select(s => s.spriteName).OrderBy(s => s, System.StringComparer.Ordinal));
        // No app is marked on the first frame; the installed check has run after one second.
        Assert.Empty(Installed());
        Scene.Do("wait 1");
        Assert.Equal(new[] { "block_pop", "blockpuzzle4", "blockpuzzle_1", "brick2", "maze", "monster2048" }, Installed());

        // Whole entries only: an installed hexa2 leaves hexa open.
        Scene.Do("send MoreManager getGames com.lormelin.hexa2,");
        UISprite hexa2 = App("hexa2");
        // A greyed app loses its click and scale buttons, has its red channel dropped to 0.3 and
        // hides its hot badge.
        Assert.False(hexa2.GetComponent<UIButtonMessage>().enabled || hexa2.GetComponent<UIButtonScale>().enabled);
        Assert.Equal(0.3f, hexa2.color.r);
        Assert.False(hexa2.transform.Find("hot").gameObject.activeSelf);
        Assert.DoesNotContain("hexa", Installed());

        // Clicking greyed hexa2 opens nothing. Only hexa's store page and the more-games link add
        // URLs, each with one analytics event.
        Scene.Do("click " + hexa2.name, "click " + App("hexa").name, "send MoreManager more");
        Assert.Equal(new[] { "market://details?id=com.lormelin.hexa", "https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID" }, EngineHost.OpenedUrls.Skip(urls));
        Assert.Equal(new[] { "event GET/hexa/1/1", "event GET/MoreGames/1/1" }, AndroidGoogleAnalytics.Log.Skip(events));
        Scene.Do("click closeBtn");
        // Closing returns to the Title scene.
        Assert.Equal("Title", EngineHost.CurrentScene);
        Assert.Empty(EngineHost.Errors);
    }
}
