// Arcade mode (AcadeManager, jobs A1-A6) through the example's Arcade2 scene.
using System.Linq;
using System.Reflection;
using Billing;
using UnityEngine;
using Xunit;

public class ArcadeTests
{
    static AcadeManager M => Arcade2Scene.Manager;
    /// <summary>
    /// x is -315 + 42 × column, so the spawn column 5 gives -105; a y of 1000 or more is what Drop
    /// and the continue test take as the piece having left the field.
    /// </summary>
    static Vector3 Pos => M.moveBlock.transform.localPosition;
    static float Speed => Arcade2Scene.Get<float>("downTime");

    /// <summary>
    /// Writes a private int field of the manager by reflection; a misspelt name makes GetField
    /// return null, and SetValue then throws a NullReferenceException.
    /// </summary>
    static void Set(string field, int value)
    {
        typeof(AcadeManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(M, value);
    }

    /// <summary>Loads Arcade2; a later stage is reached by clearing the one before with the game's key 1.</summary>
    static void Start(int stage = 1)
    {
        Scene.Load("Arcade2");
        SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
        if (stage == 1) return;
        // The counter is set one below the wanted stage so that clearing it lands on that stage:
        // Start(4) stores 3, and the clear moves the game to stage 4.
        Set("stageNum", stage - 1);
        Scene.Do("key Alpha1", "wait 5.5");
    }

    /// <summary>
    /// Row r of the 19 × 11 board is read from the background objects named Line_r_c, with '.' for
    /// a blockNum of 0; stage 2's bottom row reads "4 4 4 4 . 4 4 4 4 4 4".
    /// </summary>
    static string Row(int r)
    {
        return string.Join(" ", Enumerable.Range(0, 11).Select(c =>
        {
            int n = M.bgPanel.transform.Find("Line_" + r + "_" + c).GetComponent<Block_BG>().blockNum;
            return n == 0 ? "." : n.ToString();
        }));
    }

    static int Count(string cell)
    {
        // Filled subtracts the empty cells from all 209, so an empty board gives 0.
        return Enumerable.Range(0, 19).Sum(r => Row(r).Split(' ').Count(c => c == cell));
    }

    static int Filled => 19 * 11 - Count(".");

    static void Move(int column)
    {
        // The piece spawns in column 5 and each arrow press moves it one column, so Move(8)
        // presses RightArrow three times and Move(0) LeftArrow five times; it only lands right
        // while the piece is still at the spawn.
        for (int c = 5; c < column; c++) Scene.Do("key RightArrow");
        for (int c = 5; c > column; c--) Scene.Do("key LeftArrow");
    }

    /// <summary>The falling piece becomes the given one, is moved to the column and pushed down until it parks.</summary>
    static void Drop(int piece, int rot, int column)
    {
        M.moveBlock.makeMoveBlock(piece, rot);
        Move(column);
        // Each DownArrow drops the piece one row; the loop ends once y reaches 1000, taken as
        // parked, and the cap of 40 presses keeps a piece that never parks from looping forever.
        for (int i = 0; i < 40 && Pos.y < 1000; i++) Scene.Do("key DownArrow");
        Scene.Do("wait 1.5");
    }

    /// <summary>Holds the pad down until the stack reaches the top.</summary>
    static void TopOut()
    {
        Scene.Do("mouse 256 81", "click boxBtn");
        // Half-second waits, at most 200 of them (100 s), until the continue panel or the pause
        // panel shows; once no continue is offered, the game-over text appears on the pause panel.
        for (int i = 0; i < 200 && !Kit.OnScreen(M.continuePanel) && !Kit.OnScreen(M.pausePanel); i++) Scene.Do("wait 0.5");
    }

    [Fact]
    public void StartsAtStage1AndLoadsEachStageFromItsMap()
    {
        Start();
        Assert.Equal("1", M.stageTxt.text);
        Assert.Equal("5", M.missionCountTxt.text);
        Assert.Equal(1f, Speed, 3);
        Assert.Equal(0, Filled);
        // -105 is column 5, the spawn column.
        Assert.Equal(-105, Pos.x);
        Scene.Do("key Alpha1", "wait 5.5");
        Assert.Equal("2", M.stageTxt.text);
        Assert.Equal("4 4 4 4 . 4 4 4 4 4 4", Row(0));
        // Stage 2 falls faster than stage 1: downTime goes from 1 to 0.98.
        Assert.Equal(0.98f, Speed, 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void KeysPadGravityRotationAndHoldMoveThePiece()
    {
        Start();
        Vector3 start = Pos;
        M.moveBlock.makeMoveBlock(2, 0);
        Scene.Do("key RightArrow");
        // One press moves one cell, 42 units.
        Assert.Equal(start.x + 42, Pos.x);
        Scene.Do("key LeftArrow", "key LeftArrow", "key DownArrow");
        Assert.Equal(start + new Vector3(-42, -42, 0), Pos);
        Scene.Do("key UpArrow", "key Space");
        Assert.Equal(start.y, Pos.y);
        Assert.Equal(1, M.moveBlock.rotNum);
        // Holding the pad at (156, 181) and then releasing it moved the piece two cells left.
        Scene.Do("mouse 156 181", "click boxBtn", "send AcadeManager BtnBoxClickUp");
        Assert.Equal(start.x - 84, Pos.x);
        // At stage 1's downTime of 1 s, one second of waiting drops the piece one row.
        Scene.Do("wait 1");
        Assert.Equal(start.y - 42, Pos.y);
        int next = M.nextBlock.blockNum;
        // Hold keeps piece 2 and makes the next piece the falling one, respawned at column 5; an
        // immediate second hold is refused, so no click reaches the button.
        Scene.Do("click holdBtn");
        Assert.Equal(2, M.holdBlock.blockNum);
        Assert.Equal(next, M.moveBlock.blockNum);
        Assert.Equal(-105, Pos.x);
        Assert.Contains("no click reaches", Scene.Do("click holdBtn"));
    }

    [Fact]
    public void ClearedRowsScoreAndTheBestScoreOutlastsAReplay()
    {
        Start(4);
        Drop(7, 1, 4);
        Assert.Equal(". . . . 7 . . . . . .", Row(0));
        Assert.Equal(". . . . 7 . . . . . .", Row(1));
        Assert.Equal(2, Filled);
        // 1900 + 4 × 8 + 100 × 2 × 2 = 1900 + 32 + 400 = 2332; the bar completed two rows, leaving
        // its other two cells, hence Filled 2 and the combo x2.
        Assert.Equal((1900 + 4 * 8 + 100 * 2 * 2).ToString(), M.scoreTxt.text);
        Assert.Equal("5", M.missionCountTxt.text);
        Assert.Equal("x2", M.comboImg.enabled ? M.comboImg.spriteName : "");
        Assert.Contains("achievement_16", GooglePlayManager.UnlockedAchievements);
        Scene.Do("click pauseBtn", "wait 0.5", "click replayBtn", "wait 0.5");
        // The replay zeroes the score, but the best of 2332 survives and is saved under
        // bestScore_arcade.
        Assert.Equal("0", M.scoreTxt.text);
        Assert.Equal("2332", M.bestTxt.text);
        Assert.Equal(2332, PlayerPrefs.GetInt("bestScore_arcade"));
    }

    [Fact]
    public void MissionLinesCountDownToAStageClearAndTheThirdPlayShowsTheNextPanel()
    {
        Start(2);
        // Twelve upright bars in all, the last two in column 4, stage 2's gap column, take the
        // mission count from 4 to 0.
        foreach (int column in new[] { 0, 1, 2, 3, 5, 6, 7, 8, 9, 10, 4 }) Drop(7, 1, column);
        Assert.Equal("1", M.missionCountTxt.text);
        Assert.Equal("7 7 7 7 . 7 7 7 7 7 7", Row(0));
        Drop(7, 1, 4);
        Assert.Equal("0", M.missionCountTxt.text);
        Assert.Equal(0.784f, Speed, 3);
        Scene.Do("wait 2.5");
        // 1900 + 192 + 1600 + 100 + 1360 = 5152, the last term being 10 × (1 + 2 + … + 16).
        int score = 1900 + 12 * 16 + 1600 + 100 + 10 * Enumerable.Range(1, 16).Sum();
        Assert.Equal(score.ToString(), M.scoreTxt.text);
        // The arcade leaderboard must hold an entry for the signed-in player of at least that
        // score.
        Assert.Contains(GooglePlayManager.Instance.GetLeaderBoard("leaderboard_arcade").GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL),
            s => s.PlayerId == GooglePlayManager.Instance.player.playerId && s.LongScore >= score);
        Scene.Do("wait 2");
        Assert.Equal("3", M.stageTxt.text);
        Assert.Equal("6", M.missionCountTxt.text);
        // Clearing stage 3 is the third play, which shows the next panel with round 3; closing it
        // shows an interstitial and moves on to stage 4.
        Scene.Do("key Alpha1", "wait 5");
        Assert.True(M.nextPanel.activeSelf);
        Assert.Equal("3", M.roundTxt2.text);
        // Taking the log length first means only entries written after the close are searched.
        int ads = Ads.AdService.Log.Count;
        Scene.Do("click nextCloseBtn", "wait 2");
        Assert.Contains("interstitial show", Ads.AdService.Log.Skip(ads));
        Assert.Equal("4", M.stageTxt.text);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void HazardsRaiseAGarbageRowAndDropACellWhenTheirCountsRunOut()
    {
        Start(12);
        Assert.Equal(21, Arcade2Scene.Get<int>("upCount"));
        // With both counters at 2, the single drop runs both out: a raised row pushes stage 12's
        // bottom row up to row 1, the new row 0 holds ten 9s with one gap, and the dropped 9 makes
        // eleven. The counters then restart at 21 and 14.
        Set("upCount", 2);
        Set("createCount", 2);
        Drop(1, 0, 5);
        Assert.Equal("6 6 6 6 6 6 . 6 6 6 6", Row(1));
        Assert.Equal(10, Row(0).Split(' ').Count(c => c == "9"));
        Assert.Equal(11, Count("9"));
        Assert.Equal(21, Arcade2Scene.Get<int>("upCount"));
        Assert.Equal(14, Arcade2Scene.Get<int>("createCount"));
    }

    [Fact]
    public void ADroppedCellThatWouldCompleteARowGoesToAnotherColumn()
    {
        Start(2);
        int seed = 0;
        while (new System.Random(seed).Next(0, 11) != 4) seed++;
        Random.InitState(seed);
        Scene.Do("key Alpha2");
        Assert.Equal("4 4 4 4 . 4 4 4 4 4 4", Row(0));
        Assert.Equal(1, Count("9"));
    }

    [Fact]
    public void GameOverOffersAContinueAnUnpaidPurchaseFailsThenGameOverPauseReplayAndHome()
    {
        Start();
        TopOut();
        Assert.True(Kit.OnScreen(M.continuePanel));
        // By default the store answers unpaid, so the purchase is logged as Unpaid and the failure
        // panel shows for about 1.6 s before the continue panel is back.
        Scene.Do("click continue_buy");
        Assert.Equal("continue_buy Unpaid", Store.Purchases.Last());
        Assert.Equal("Purchase\nFailed!!", M.buyResultTxt.text);
        Assert.True(Kit.OnScreen(M.buyResultPanel));
        Scene.Do("wait 1.6");
        Assert.False(Kit.OnScreen(M.buyResultPanel));
        Assert.True(Kit.OnScreen(M.continuePanel));
        // Closing the continue while releasing the held pad ends the game; the result shows the
        // score and round 1.
        Scene.Do("click continueCloseBtn", "send AcadeManager BtnBoxClickUp");
        Assert.Equal("GAME\nOVER", M.resultTxt.text);
        Assert.Equal(M.scoreTxt.text, M.resultObj.transform.Find("curScore").GetComponent<UILabel>().text);
        Assert.Equal("1", M.resultObj.transform.Find("resultRoundTxt").GetComponent<UILabel>().text);
        Scene.Do("click replayBtn", "wait 0.5");
        Assert.False(Kit.OnScreen(M.pausePanel));
        Assert.Equal("0", M.scoreTxt.text);
        Scene.Do("pause");
        Assert.Equal("PAUSE", M.resultTxt.text);
        Assert.True(Kit.OnScreen(M.pausePanel));
        Scene.Do("click resumeBtn", "wait 0.5");
        Assert.False(Kit.OnScreen(M.pausePanel));
        Scene.Do("click pauseBtn", "wait 0.5", "click homeBtn", "wait 0.5");
        Assert.Equal("Title", EngineHost.CurrentScene);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ContinuesByAdStopAfterThreeAndBackAfterOneStillPauses()
    {
        Start();
        // Three continues by ad are allowed; after them Escape pauses and resumes, and the fourth
        // top-out goes straight to game over with no continue offered.
        for (int i = 0; i < 3; i++)
        {
            TopOut();
            Assert.True(Kit.OnScreen(M.continuePanel));
            Scene.Do("click continueBtn", "wait 2");
            Assert.False(Kit.OnScreen(M.continuePanel));
        }
        Scene.Do("key Escape");
        Assert.Equal("PAUSE", M.resultTxt.text);
        Scene.Do("key Escape");
        TopOut();
        Assert.False(Kit.OnScreen(M.continuePanel));
        Assert.Equal("GAME\nOVER", M.resultTxt.text);
    }

    [Fact]
    public void AContinueOnALaterStageSpawnsOnceAndLeavesTheMusicPlaying()
    {
        Start(2);
        TopOut();
        Scene.Do("send AcadeManager BtnBoxClickUp", "click continueBtn");
        // Single frames are stepped until the continued piece is back on the field, with y below
        // 1000.
        for (int i = 0; i < 200 && Pos.y >= 1000; i++) Host.Steps(1);
        // blockNum × 4 + rotNum folds the next piece and its rotation into one number, so a second
        // spawn in the next half second shows as a change; meanwhile no sound starting with
        // "music" may be logged.
        int sounds = AudioSource.Log.Count, next = M.nextBlock.blockNum * 4 + M.nextBlock.rotNum;
        Scene.Do("wait 0.5");
        Assert.Equal(next, M.nextBlock.blockNum * 4 + M.nextBlock.rotNum);
        Assert.DoesNotContain(AudioSource.Log.Skip(sounds), s => s.StartsWith("music"));
    }

    [Fact]
    public void APaidPurchaseContinuesTheGame()
    {
        Start();
        TopOut();
        // The store goes back to unpaid in finally, so a failing step here cannot leave later
        // tests with paid purchases.
        Store.SetAnswer(PurchaseAnswer.Paid);
        try { Scene.Do("click continue_buy", "send AcadeManager BtnBoxClickUp"); }
        finally { Store.SetAnswer(PurchaseAnswer.Unpaid); }
        Assert.Equal("Purchase\nComplete!!", M.buyResultTxt.text);
        Scene.Do("wait 3.5");
        Assert.False(Kit.OnScreen(M.continuePanel));
        // After the paid continue the board is empty, and the piece falls one row, 42 units,
        // within 1.1 s at stage 1.
        Assert.Equal(0, Filled);
        float y = Pos.y;
        Scene.Do("wait 1.1");
        Assert.Equal(y - 42, Pos.y);
    }

    [Theory]
    [InlineData(30, 70, 0.30f)]
    [InlineData(31, 50, 0.09f)]
    [InlineData(40, 47, 0.07f)]
    public void StagesPast30ReuseMaps20To29AndSpeedUpByStage(int stage, int mapSpeed, float fallStep)
    {
        // Start clears stage 29, 30 or 39 first; the level's startSpeed and the downTime that
        // results are then checked.
        Start(stage);
        Assert.Equal(stage.ToString(), M.stageTxt.text);
        Assert.Equal(mapSpeed, (int)Singleton<Levels>.Instance.status["startSpeed"]);
        Assert.Equal(fallStep, Speed, 3);
    }

    [Fact]
    public void ARepeatedDrawIsBumpedToTheNextPieceAndSevenWrapsToOne()
    {
        int seed = 0;
        // Searches for a seed whose draws, made in the game's order, give piece 7, then a rotation
        // in 0..3, then 7 again; the repeat must be bumped to the next piece, and 7 wraps to 1.
        for (; ; seed++)
        {
            System.Random r = new System.Random(seed); // the stand-in's Random.Range draws
            int first = r.Next(1, 8);
            r.Next(0, 4);
            if (first == 7 && r.Next(1, 8) == 7) break;
        }
        Scene.Load("Arcade2", seed);
        Assert.Equal(7, M.moveBlock.blockNum);
        Assert.Equal(1, M.nextBlock.blockNum);
    }

    [Theory]
    [InlineData(1, 10, 8, 2)] // the bar at the +x wall is kicked two cells
    [InlineData(1, 0, 1, 2)]  // at the -x wall one cell
    [InlineData(7, 3, 3, 1)]  // down in stage 7's well no kick fits: it stays standing where it was
    public void RotationKicksOffTheWallsOrStaysWhenBlocked(int stage, int column, int endColumn, int endRot)
    {
        Start(stage);
        M.moveBlock.makeMoveBlock(7, 1);
        Move(column);
        // Only in stage 7 is the bar pushed down into the well, with at most 20 presses, until y
        // is -295 or lower. Column c sits at x = -315 + 42c, so the kick to column 8 ends at 21.
        for (int i = 0; i < 20 && stage == 7 && Pos.y > -295; i++) Scene.Do("key DownArrow");
        Scene.Do("key Space");
        Assert.Equal(-315 + 42 * endColumn, Pos.x);
        Assert.Equal(endRot, M.moveBlock.rotNum);
    }
}
