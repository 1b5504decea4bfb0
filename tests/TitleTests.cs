// Title screen (T1-T7) and the rank panel (R1), driven through the example's Title scene.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests
{
    /// <summary>
    /// Shorthand for the Play Games manager used by the rank tests.
    /// </summary>
    static GooglePlayManager Play { get { return SA.Common.Pattern.Singleton<GooglePlayManager>.Instance; } }

    /// <summary>The title, signed in, with cleared saved settings.</summary>
    static TitleManager Title()
    {
        // Scene.Load clears saved settings; connecting afterwards gives a signed-in title.
        Scene.Load("Title");
        SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
        return TitleScene.Manager;
    }

    static float X(GameObject go) { return go.transform.localPosition.x; }

    /// <summary>
    /// Returns the log entries added since a count taken earlier, so each test checks only its own.
    /// </summary>
    static List<string> Since(List<string> record, int from) { return record.Skip(from).ToList(); }

    [Fact]
    public void T1_TitleOpens()
    {
        Title();
        int ads = Ads.AdService.Log.Count, views = AndroidGoogleAnalytics.Log.Count;
        // These settings are saved before the reload, so the title must read them back on start.
        PlayerPrefs.SetInt("snd", 1);
        PlayerPrefs.SetInt("hand", 1);
        PlayerPrefs.SetInt("curLevel", 7);
        // Zeroing screenWid makes the reload work out the ratio again.
        Vars.screenWid = 0;
        EngineHost.LoadSceneNow("Title");
        Host.Steps(1);
        TitleManager m = TitleScene.Manager;

        // At 720 × 1280 the width factor is 1.6666666 / (1280 / 720) = 0.9375. That is not below
        // 0.91, so no resize is needed.
        Assert.Equal(1.6666666f / (1280f / 720f), Vars.screenWid, 4);
        Assert.False(Vars.resize);
        Assert.Equal(Vars.screenWid, m.bg.transform.localScale.x);
        Assert.Equal(7, Vars.curLevel);
        Assert.Equal(new[] { "bt_soundoff", "bt_soundon", "bt_check_01" }, new[] { m.sndBtn.spriteName, m.bgmBtn.spriteName, m.leftBtn.spriteName });
        // Closed panels rest off screen at these x positions; an open panel has x 0.
        Assert.Equal(new[] { -2500f, -1500f, -3500f }, new[] { X(m.settingPanel), X(m.exitPanel), X(m.selectRankPanel) });
        Assert.Equal(new[] { "view TITLE" }, Since(AndroidGoogleAnalytics.Log, views));
        // Opening the title asks for no ad.
        Assert.Empty(Since(Ads.AdService.Log, ads));
        Assert.True(GameObject.Find("AdMobManager"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ScreenRatio_ClampedBelow091_WorkedOutOnce()
    {
        try
        {
            // At 1080 × 2160, 1.6666666 / 2 ≈ 0.83 falls below 0.91, so the factor is clamped to 1
            // and resize is set.
            Screen.width = 1080; Screen.height = 2160;
            Vars.screenWid = 0; Vars.resize = false;
            TitleManager m = Title();
            Assert.Equal(1f, Vars.screenWid);
            Assert.True(Vars.resize);
            Assert.Equal(1f, m.bg.transform.localScale.x);
            Screen.width = 720; Screen.height = 1280;
            // Once screenWid is set, another title load keeps it, even at a screen size that would
            // give 0.9375.
            m = Title();
            Assert.Equal(1f, Vars.screenWid);
        }
        finally
        {
            // Restores the default screen and reloads the title, so later tests work out the
            // factor from 720 × 1280.
            Screen.width = 720; Screen.height = 1280;
            Vars.screenWid = 0; Vars.resize = false;
            Title();
        }
    }

    [Theory]
    [InlineData("startBtn", "Main2")]
    [InlineData("levelBtn", "StageSelect")]
    [InlineData("arcadeBtn", "Arcade2")]
    [InlineData("battleBtn", "Multi")]
    public void T2_ModeButtonLoadsItsSceneAfterClickSound(string button, string scene)
    {
        Title();
        int loads = EngineHost.SceneLoads.Count, sounds = AudioSource.Log.Count;
        // The click sound plays at once, but no scene loads within 0.25 s.
        Scene.Do("click " + button, "wait 0.25");
        Assert.Empty(Since(EngineHost.SceneLoads, loads));
        Assert.Equal(new[] { "play snd_rot 0.5" }, Since(AudioSource.Log, sounds));
        // 0.05 s later the button's scene is loaded, and only that one.
        Scene.Do("wait 0.05");
        Assert.Equal(new[] { scene }, Since(EngineHost.SceneLoads, loads));
    }

    [Theory]
    [InlineData("battleBtn")]
    [InlineData("selectLeaderBoardBtn")]
    public void SignedOut_PlayGamesButtonOnlySignsIn(string button)
    {
        TitleManager m = Title();
        int loads = EngineHost.SceneLoads.Count;
        // When signed out, the button only reconnects: no scene loads and the rank choice stays
        // closed.
        Scene.Do("signout", "click " + button, "wait 0.5");
        Assert.True(SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected);
        Assert.Empty(Since(EngineHost.SceneLoads, loads));
        Assert.Equal(-3500f, X(m.selectRankPanel));
    }

    [Fact]
    public void T3_SettingsTogglesSavedAndShown()
    {
        TitleManager m = Title();
        Scene.Do("click settingBtn", "wait 0.3");
        Assert.Equal(0f, X(m.settingPanel));
        // Each toggle saves 1. Sound and music 1 show bt_soundoff, so 1 means off.
        Scene.Do("click sndBtn", "click bgmBtn", "click leftBtn");
        Assert.Equal(new[] { 1, 1, 1 }, new[] { PlayerPrefs.GetInt("snd"), PlayerPrefs.GetInt("bgm"), PlayerPrefs.GetInt("hand") });
        Assert.Equal(new[] { "bt_soundoff", "bt_soundoff", "bt_check_01" }, new[] { m.sndBtn.spriteName, m.bgmBtn.spriteName, m.leftBtn.spriteName });
        // A second sound click saves 0 again, and the close slides the panel back to -2500.
        Scene.Do("click sndBtn", "click closeSettingBtn", "wait 0.3");
        Assert.Equal(0, PlayerPrefs.GetInt("snd"));
        Assert.Equal("bt_soundon", m.sndBtn.spriteName);
        Assert.Equal(-2500f, X(m.settingPanel));
    }

    [Theory]
    [InlineData("leftBtn", "rightBtn", 0, "bt_check_02", "bt_check_01")]
    public void Hand_SavedAndShownOnHandButtons(string first, string then, int hand, string left, string right)
    {
        TitleManager m = Title();
        // Choosing left and then right saves hand 0, and the left button shows bt_check_02.
        Scene.Do("click " + first, "click " + then);
        Assert.Equal(hand, PlayerPrefs.GetInt("hand"));
        Assert.Equal(new[] { left, right }, new[] { m.leftBtn.spriteName, m.rightBtn.spriteName });
    }

    [Fact]
    public void BackKey_ClosesLeaderBoardChoiceThenSettingsThenExitPrompt()
    {
        TitleManager m = Title();
        // The first Escape closes only the leaderboard choice and leaves settings open.
        Scene.Do("click settingBtn", "wait 0.3", "click selectLeaderBoardBtn", "key Escape");
        Assert.Equal(new[] { 0f, -3500f }, new[] { X(m.settingPanel), X(m.selectRankPanel) });
        Scene.Do("key Escape");
        Assert.Equal(new[] { -2500f, -1500f }, new[] { X(m.settingPanel), X(m.exitPanel) });
        // With every panel closed, Escape opens the exit prompt and the banner layout turns to 2;
        // the next Escape closes it and turns the layout back to 1.
        Scene.Do("key Escape");
        Assert.Equal(0f, X(m.exitPanel));
        Assert.Equal(2, Ads.AdService.BannerLayout);
        Scene.Do("key Escape");
        Assert.Equal(-1500f, X(m.exitPanel));
        Assert.Equal(1, Ads.AdService.BannerLayout);
    }

    [Fact]
    public void T4_ExitPromptYesQuitsNoCloses_IgnoredUnderFullAd()
    {
        TitleManager m = Title();
        try
        {
            // After one fullad, Escape leaves the exit prompt shut. After a second fullad, Escape
            // opens it.
            Scene.Do("fullad", "key Escape");
            Assert.Equal(-1500f, X(m.exitPanel));
            Scene.Do("fullad", "key Escape");
            Assert.Equal(0f, X(m.exitPanel));
            Scene.Do("click noBtn", "wait 0.3");
            Assert.Equal(-1500f, X(m.exitPanel));
            Assert.Equal(1, Ads.AdService.BannerLayout);
            // Quitting is requested only after 0.3 s, not at 0.25 s.
            Scene.Do("key Escape", "click yesBtn", "wait 0.25");
            Assert.False(EngineHost.QuitRequested);
            Scene.Do("wait 0.05");
            Assert.True(EngineHost.QuitRequested);
        }
        finally { EngineHost.QuitRequested = false; }
    }

    [Fact]
    public void T5_PlayGamesScreensOpen()
    {
        TitleManager m = Title();
        int screens = GooglePlayManager.Screens.Count;
        // Opening the leaderboard choice slides its panel to x 0.
        Scene.Do("click selectLeaderBoardBtn");
        Assert.Equal(0f, X(m.selectRankPanel));
        // Each button opens its Play Games screen in order, and the choice panel slides away.
        Scene.Do("click leaderBoardBtn", "click arcadeLeaderBoardBtn", "click achivementBtn");
        Assert.Equal(new[] { "leaderboards", "leaderboard leaderboard_arcade", "achievements" }, Since(GooglePlayManager.Screens, screens));
        Assert.Equal(-3500f, X(m.selectRankPanel));
    }

    [Fact]
    public void T6_SnapshotSavedAndBroughtBack()
    {
        Title();
        PlayerPrefs.SetInt("curLevel", 12);
        PlayerPrefs.SetInt("bestScore_arcade", 3456);
        PlayerPrefs.SetInt("level", 4);
        Scene.Do("click CreateNewSnapshotBtn");
        // Wiping the settings and then setting hand 1 shows whether restoring brings back the
        // saved values.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("hand", 1);
        Scene.Do("click ShowSavedGamesUIBtn", "choose");
        // The snapshot held hand 0, so restoring overwrites the later 1 with 0 and updates the
        // Vars copies as well.
        Assert.Equal(new[] { 12, 3456, 4, 0 }, new[] { "curLevel", "bestScore_arcade", "level", "hand" }.Select(PlayerPrefs.GetInt));
        Assert.Equal(12, Vars.curLevel);
        Assert.Equal(0, Vars.hand);
    }

    [Fact]
    public void T7_StorePagesResetAndKeyZero()
    {
        Title();
        int urls = EngineHost.OpenedUrls.Count, loads = EngineHost.SceneLoads.Count;
        Scene.Do("click reviewBtn", "click moreGameBtn", "wait 0.3");
        Assert.Equal(new[] { "https://play.google.com/store/apps/dev?id=0000000000000000000", "market://details?id=com.example.tetris" },
            Since(EngineHost.OpenedUrls, urls));
        PlayerPrefs.SetInt("curLevel", 5);
        Vars.curLevel = 5;
        PlayerPrefs.SetInt("snd", 1);
        // Reset wipes saved settings and the level, then reloads Title within 0.02 s.
        Scene.Do("click resetBtn", "wait 0.02");
        Assert.Equal(new[] { "Title" }, Since(EngineHost.SceneLoads, loads));
        Assert.Equal(new[] { 0, 0, 0 }, new[] { PlayerPrefs.GetInt("curLevel"), PlayerPrefs.GetInt("snd"), Vars.curLevel });
        Assert.Equal("bt_soundon", TitleScene.Manager.sndBtn.spriteName);
        PlayerPrefs.SetInt("curLevel", 5);
        // The Alpha0 key also sets the saved curLevel to 0.
        Scene.Do("key Alpha0");
        Assert.Equal(0, PlayerPrefs.GetInt("curLevel"));
    }

    /// <summary>Runs with the battle board under a fresh id, so earlier scores are not on it.</summary>
    static void OnFreshBoard(string id, System.Action body)
    {
        AdMobManager ad = Singleton<AdMobManager>.Instance;
        string kept = ad.leaderBoardId;
        // A new Guid suffix gives each run an empty board, and the finally block puts the real id
        // back.
        ad.leaderBoardId = id + System.Guid.NewGuid();
        try { body(); }
        finally { ad.leaderBoardId = kept; }
    }

    [Fact]
    public void R1_RankListRowsOwnRowAndClose()
    {
        Title();
        OnFreshBoard("r1_", () =>
        {
            string board = Singleton<AdMobManager>.Instance.leaderBoardId;
            // Scores are i × 1000 + i % 7. p32 gets 32004, shown as 32 points and LV.4, so points
            // are the thousands and the level is the remainder.
            for (int i = 1; i <= 32; i++) Play.AddPlayerScore(board, new GooglePlayerTemplate("p" + i, "P" + i, null), i * 1000 + i % 7);
            Play.AddPlayerScore(board, Play.player, 31 * 1000 + 12);
            Play.GetLeaderBoard(board).Add("not_loaded", 20500); // a player the plug-in has not loaded
            Scene.Do("click rankBtn");
            List<rankList> rows = TitleScene.Rank.panel.GetComponentsInChildren<rankList>().ToList();
            // 34 entries are on the board but only 30 rows are drawn.
            Assert.Equal(30, rows.Count);
            Assert.Equal(new[] { "1", "32", "P32", "LV.4" }, new[] { rows[0].rankTxt.text, rows[0].pointTxt.text, rows[0].nameTxt.text, rows[0].levelTxt.text });
            // Only row 1, the signed-in player's own score, is tinted red.
            Assert.Equal(new[] { 1 }, rows.Select((r, i) => (r, i)).Where(x => x.r.GetComponent<UISprite>().color == Color.red).Select(x => x.i));
            Assert.Equal(new[] { "31", "Player" }, new[] { rows[1].pointTxt.text, rows[1].nameTxt.text });
            // 20500 ranks 14th: p21 to p32 (12 players) and the player's 31012 are above it. With
            // no loaded name, its name is empty and its level reads LV.500.
            Assert.Equal(new[] { "14", "20", "", "LV.500" }, new[] { rows[13].rankTxt.text, rows[13].pointTxt.text, rows[13].nameTxt.text, rows[13].levelTxt.text });

            Scene.Do("click myRankBtn");
            rankList mine = TitleScene.Rank.myRank;
            // The own-rank row slides to y -430 and shows rank 2 with LV.12 from 31012.
            Assert.Equal(-430f, mine.transform.localPosition.y);
            Assert.Equal(new[] { "2", "31", "LV.12" }, new[] { mine.rankTxt.text, mine.pointTxt.text, mine.levelTxt.text });

            Scene.Do("click closeRankBtn");
            // Closing removes every drawn row and moves the own-rank row back to -1000.
            Assert.Empty(TitleScene.Rank.panel.GetComponentsInChildren<rankList>());
            Assert.Equal(-1000f, mine.transform.localPosition.y);
            Assert.Empty(EngineHost.Errors);
        });
    }

    [Fact]
    public void RankList_BoardNotLoadedDrawsNothing()
    {
        Title();
        OnFreshBoard("empty_", () =>
        {
            // A board with no scores draws no rows and leaves the own-rank text empty.
            Scene.Do("click rankBtn", "click myRankBtn");
            Assert.Empty(TitleScene.Rank.panel.GetComponentsInChildren<rankList>());
            Assert.Equal("", TitleScene.Rank.myRank.rankTxt.text);
            Assert.Empty(EngineHost.Errors);
        });
    }
}
