// Level mode (L1-L7, P4) through the Level2 scene, and the rules its jobs rest on.
using System.Linq;
using SA.Common.Pattern;
using UnityEngine;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// The level scene's manager, looked up again on every use, so each helper follows the scene
    /// most recently loaded by Play.
    /// </summary>
    static LevelManager M => Level2Scene.Manager;
    /// <summary>
    /// The falling piece's local position; Drop and TopOut treat a y of 1000 or more as the gap
    /// between a piece parking and the next one spawning below 1000.
    /// </summary>
    static Vector3 Pos => M.moveBlock.transform.localPosition;

    /// <summary>
    /// Sets the level before the scene loads and zeroes both volume settings. By default it then
    /// waits past the 3-second mission preview, which L1 shows closing after 3 seconds, so play has
    /// begun when the test starts.
    /// </summary>
    static void Play(int level, bool waitPreview = true)
    {
        Vars.selectLevel = level;
        Vars.snd = Vars.bgm = 0;
        Scene.Load("Level2");
        if (waitPreview) Scene.Do("wait 3.1");
    }

    /// <summary>
    /// Cells are found by object name, row first: Line_0_5 is row 0, column 5. Row 0 is where
    /// dropped pieces come to rest first, as L3 shows.
    /// </summary>
    static Block_BG Cell(int r, int c) => M.bgPanel.transform.Find("Line_" + r + "_" + c).GetComponent<Block_BG>();

    /// <summary>A board row, column 0 first: image digits, '.' empty.</summary>
    static string Row(int r) => string.Concat(Enumerable.Range(0, 11).Select(c => Cell(r, c).blockNum == 0 ? "." : Cell(r, c).blockNum.ToString()));

    static string Count(GameObject mission) => mission.transform.Find("countTxt").GetComponent<UILabel>().text;

    /// <summary>The count, and CLEAR when the mission's clear mark shows.</summary>
    static string Mission(GameObject m) => Count(m) + (m.transform.Find("clearObj").gameObject.activeSelf
        && m.transform.Find("clearObj").GetComponent<UISprite>().enabled ? " CLEAR" : "");

    /// <summary>Keys by letter: R / L arrows, U up, D down, S space.</summary>
    static void Keys(string keys)
    {
        // Any letter other than R, L, U or D is sent as Space, so a typo in a key string turns
        // into a rotation instead of failing.
        foreach (char k in keys)
            Scene.Do("key " + (k == 'R' ? "RightArrow" : k == 'L' ? "LeftArrow" : k == 'U' ? "UpArrow" : k == 'D' ? "DownArrow" : "Space"));
    }

    /// <summary>Makes the falling piece the given one at the spawn point, plays the keys, then drops it until it parks.</summary>
    static void Drop(int piece, int rot, string keys = "")
    {
        // Putting the piece back at the spawn point makes every drop start from the same column,
        // whatever the last piece or key did.
        M.moveBlock.transform.localPosition = new Vector3(-105, 377, 0);
        M.moveBlock.makeMoveBlock(piece, rot);
        Keys(keys);
        // Soft drops stop as soon as the piece parks (y reaches 1000). The cap of 40 keeps a piece
        // that never parks from looping forever.
        for (int i = 0; i < 40 && Pos.y < 1000; i++) Keys("D");
        // Waits up to 180 frames for the next piece to appear below 1000. When the game has
        // stopped, no piece comes back and the loop simply runs out.
        for (int i = 0; i < 180 && Pos.y >= 1000; i++) Host.Steps(1);
    }

    static bool Stopped => Kit.OnScreen(M.continuePanel) || Kit.OnScreen(M.pausePanel);

    /// <summary>Stacks bars in column 5 until the game stops.</summary>
    static void TopOut()
    {
        // Stops as soon as either panel shows, so the caller's next assertion sees the first stop.
        // Eight bars are the most it will try.
        for (int i = 0; i < 8 && !Stopped; i++) Drop(7, 1);
    }

    /// <summary>Frames until the falling piece next moves.</summary>
    static int Fall()
    {
        float y = Pos.y;
        int n = 0;
        // Returns 200 if the piece does not move within 200 frames, so a frozen piece reads as a
        // very slow fall instead of hanging the test.
        while (Pos.y == y && n < 200) { Host.Steps(1); n++; }
        return n;
    }

    [Fact]
    public void L1_LevelLoadsFromItsMapAndShowsMissionPreviewFor3Seconds()
    {
        int music = AudioSource.Log.Count;
        // No preview wait, so the preview is still on screen for the next checks.
        Play(2, false);
        Assert.Equal("123.5671234", Row(0));
        Assert.Equal("123.5671.34", Row(2));
        Assert.True(M.missionPreview.activeSelf);
        Assert.Equal("8", Count(M.mManager.missionPreview_1));
        Assert.False(M.mManager.missionPreview_2.activeSelf);
        Assert.Equal("2", M.stageTxt.text);
        Scene.Do("wait 3");
        Assert.False(M.missionPreview.activeSelf);
        Assert.Contains("music snd_bgm_arcade 0.3", AudioSource.Log.Skip(music));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void L2_GravityKeysPadRotationWallKickAndHoldOnce()
    {
        Play(1);
        // Forces a known piece, so start is a fixed reference for the moves below.
        M.moveBlock.makeMoveBlock(2, 0);
        Vector3 start = Pos;
        Scene.Do("wait 1.1");
        // After 1.1 s the piece has fallen exactly one 42-unit cell, so level 1 gravity fires once
        // in that span.
        Assert.Equal(start.y - 42, Pos.y);
        Keys("RRLUD");
        // Net effect of RRLUD: two rights and a left give one cell right, D gives one cell down,
        // and U leaves the position unchanged.
        Assert.Equal(start + new Vector3(42, -42, 0), Pos);
        Keys("S");
        Assert.Equal(1, M.moveBlock.rotNum);
        // A press at that screen point acts as the pad's left button. The piece goes back one cell
        // to start.x, and l_btn stays held until BtnBoxClickUp.
        Scene.Do("mouse 100 181", "send LevelManager BtnBoxClick");
        Assert.Equal(start.x, Pos.x);
        Assert.True(M.l_btn.GetComponent<PadBtn>().isOn);
        Scene.Do("send LevelManager BtnBoxClickUp");
        Assert.False(M.l_btn.GetComponent<PadBtn>().isOn);
        // The position is not reset here, so the vertical bar starts wherever the pad left the
        // last piece.
        M.moveBlock.makeMoveBlock(7, 1);
        Keys("LLLLLS");
        // Five lefts put the bar at the left side. Turning it there must still succeed (rotNum 2),
        // and the bar must end one 42 cell right of -315.
        Assert.Equal((2, -315f + 42), (M.moveBlock.rotNum, Pos.x));
        int next = M.nextBlock.blockNum;
        // Hold puts the bar into the hold slot and makes the queued next piece the falling one.
        // The second hold in the same fall gets no click.
        Scene.Do("click holdBtn");
        Assert.Equal((7, next), (M.holdBlock.blockNum, M.moveBlock.blockNum));
        Assert.Contains("no click reaches", Scene.Do("click holdBtn"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void L3_ParkingScores8_FullRowsClearFor100xRowsxRows_WithCombo()
    {
        Play(1);
        // The vertical bar in column 5 fills the gap of two rows. These clear, and the two bar
        // cells above them fall into rows 0 and 1.
        Drop(7, 1);
        Assert.Equal(".....7.....", Row(0));
        Assert.Equal(".....7.....", Row(1));
        Assert.Equal("", Row(2).Trim('.'));
        // 8 for the piece and 400 for two rows; the repeat pass parks nothing and scores nothing.
        Assert.Equal(("408", "x2"), (M.scoreTxt.text, M.comboImg.spriteName));
        Assert.True(M.comboImg.enabled);
        Assert.Equal("x3", Count(M.mManager.mission_2));
        // A square pushed five to the left lands in columns 0 and 1 and clears nothing, so only
        // the parking 8 is added: 408 + 8 = 416.
        Drop(1, 0, "LLLLL");
        Assert.Equal("11...7.....", Row(0));
        Assert.Equal("416", M.scoreTxt.text);
    }

    [Fact]
    public void L4_MissionsDoneShowClearSaveLevelAndOpenNextStage()
    {
        // Starting from curLevel 0 makes the saved 14 a value written by this stage clear.
        Vars.curLevel = 0;
        Play(14);
        // One bar is enough to finish both missions of stage 14.
        Drop(7, 1);
        Assert.Equal(("x0", "x0"), (Count(M.mManager.mission_1), Count(M.mManager.mission_2)));
        Scene.Do("wait 4");
        Assert.Equal(("CLEAR!!", "clear_en", "2618"), (M.resultTxt.text, M.resultObj.GetComponent<UISprite>().spriteName, M.scoreTxt.text));
        Assert.True(Kit.OnScreen(M.pausePanel));
        Assert.Equal(14, PlayerPrefs.GetInt("curLevel"));
        Scene.Do("click nextBtn", "wait 0.1");
        Assert.Equal(("15", 15), (M.stageTxt.text, Vars.selectLevel));
        // The Levels singleton now holds map 15's missions, so nextBtn loaded the new map.
        Assert.Equal("3_4", Singleton<Levels>.Instance.mission["mission1"].ToString());
        // Only the chains of map 15 show: none is left from stage 14's board.
        Assert.Equal(Enumerable.Range(0, 209).Select(i => Singleton<Levels>.Instance.cubes[i / 11, i % 11] % 10),
            Enumerable.Range(0, 209).Select(i => Cell(i / 11, i % 11).lockImg.enabled ? Cell(i / 11, i % 11).lockNum : 0));
        Scene.Do("click pauseBtn", "wait 0.4", "click homeBtn", "wait 0.4");
        Assert.Equal("StageSelect", EngineHost.CurrentScene);
        // levelselect_02 marks stage 15 as the next stage to play, just as S1 shows for stage 10
        // after curLevel 9.
        Assert.Equal("levelselect_02", Scene.Find<StageBtn>("STAGE 15").stageImg.spriteName);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void L5_HazardsDropACellRaiseARowAndSpeedUp()
    {
        Play(40);
        // Piece, rotation, keys: squares and bars beside the open shaft (columns 4 and 5), so no row clears.
        string[] plan = { "10LLLLL", "10LLL", "10R", "10RRR", "71RRRRR", "10LLLLL", "10LLL", "10R", "10RRR", "70LLLL", "10LLLLL" };
        int nines = 0, before = 0;
        for (int park = 1; park <= 11; park++)
        {
            // The 9 cells are counted just before the seventh park, so its effect can be measured
            // as a difference.
            if (park == 7) nines = Enumerable.Range(0, 19).Sum(r => Row(r).Count(ch => ch == '9'));
            Drop(plan[park - 1][0] - '0', plan[park - 1][1] - '0', plan[park - 1].Substring(2));
            // The seventh park adds exactly one 9 cell, and row 3 holds the squares-and-bar
            // pattern.
            if (park == 7) Assert.Equal((nines + 1, "8111..11118"), (Enumerable.Range(0, 19).Sum(r => Row(r).Count(ch => ch == '9')), Row(3)));
            // After the eighth park the same pattern sits in row 4, so the board moved up one row.
            // Row 0 is a new row with ten 9 cells and one gap.
            if (park == 8) Assert.Equal(("8111..11118", 10), (Row(4), Row(0).Count(ch => ch == '9')));
            // Frames per gravity step are measured just after the tenth park.
            if (park == 10) before = Fall();
        }
        // After the eleventh park a step takes one frame less: 24, then 23.
        Assert.Equal((24, 23), (before, Fall()));
        // Stage 20 raises no rows: nothing is left of stage 19's count.
        Play(19);
        Scene.Do("key Alpha1", "wait 4", "click nextBtn", "wait 0.1");
        // upCount is private and is read by reflection. It must be 0 once stage 20 opens after
        // stage 19.
        Assert.Equal(("20", 0), (M.stageTxt.text, (int)typeof(LevelManager).GetField("upCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(M)));
    }

    [Fact]
    public void L6_GameOverOffersContinueThreeTimesThenFail_PauseResumeReplayHome()
    {
        // The signed-in player is kept so it can be restored at the end; the Singleton state
        // outlives this test.
        GooglePlayerTemplate signedIn = GooglePlayConnection.LocalPlayer;
        Scene.SignIn(new GooglePlayerTemplate("level_player", "Player", null));
        Play(40);
        Singleton<AdMobManager>.Instance.RequestAd();
        // The pause command must open the pause panel with PAUSE, and Escape closes it again.
        Scene.Do("pause");
        Assert.Equal(("PAUSE", true), (M.resultTxt.text, Kit.OnScreen(M.pausePanel)));
        Scene.Do("key Escape");
        Assert.False(Kit.OnScreen(M.pausePanel));
        Scene.Do("click pauseBtn", "wait 0.4", "click resumeBtn", "wait 0.4");
        Assert.False(Kit.OnScreen(M.pausePanel));
        for (int round = 0; round < 3; round++)
        {
            TopOut();
            Assert.True(Kit.OnScreen(M.continuePanel));
            Assert.Equal("LEVEL 40", M.continueLevelTxt.text);
            // On the first top-out, the arcade leaderboard entry for level_player must equal the
            // score on screen.
            if (round == 0) Assert.Equal(M.scoreTxt.text, SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetLeaderBoard("leaderboard_arcade")
                .GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL).Single(s => s.PlayerId == "level_player").LongScore.ToString());
            // A continue empties rows 8 through 18 (Range(8, 11)) but keeps the lower stack, so
            // row 7 still has the bar cell in column 5.
            Scene.Do("click continueBtn", "wait 1.5");
            Assert.Equal('7', Row(7)[5]);
            Assert.True(Enumerable.Range(8, 11).All(r => Row(r) == "..........."));
            Assert.True(Pos.y < 1000 && !Stopped);
            // The Escape behaviour after a continue is checked only in the first round.
            if (round > 0) continue;
            Scene.Do("key Escape"); // back after a continue pauses; it does not decline the continue
            Assert.Equal(("PAUSE", true), (M.resultTxt.text, Kit.OnScreen(M.pausePanel)));
            Scene.Do("key Escape");
        }
        // The fourth top-out offers no continue after three have been used. The game shows FAIL
        // and hides resume.
        TopOut();
        Assert.False(Kit.OnScreen(M.continuePanel));
        Assert.Equal(("FAIL", "fail_en"), (M.resultTxt.text, M.resultObj.GetComponent<UISprite>().spriteName));
        Assert.False(M.resumeBtn.activeSelf);
        // Replay restarts the stage with score 0 and an empty row 9. The continue offer comes back
        // after the next top-out, so replay resets the continue count.
        Scene.Do("click replayBtn", "wait 3.5");
        Assert.Equal(("0", "..........."), (M.scoreTxt.text, Row(9)));
        TopOut();
        Assert.True(Kit.OnScreen(M.continuePanel));
        // Escape on the continue panel declines it and shows FAIL; a second Escape leaves to
        // StageSelect.
        Scene.Do("key Escape");
        Assert.Equal(("FAIL", false), (M.resultTxt.text, Kit.OnScreen(M.continuePanel)));
        Scene.Do("key Escape");
        Assert.Equal("StageSelect", EngineHost.CurrentScene);
        Assert.Empty(EngineHost.Errors);
        Scene.SignIn(signedIn);
    }

    [Fact]
    public void L7_HandChangeMirrorsThePad()
    {
        Play(1, false);
        // Pad x positions are recorded before the switch so they can be compared after it.
        float l = M.l_btn.transform.localPosition.x, r = M.r_btn.transform.localPosition.x, lot = M.lotBtn.transform.localPosition.x;
        Scene.Do("click handBtn");
        Assert.Equal((1, 1), (Vars.hand, PlayerPrefs.GetInt("hand")));
        // The switch mirrors the pad about x = 0. The left button moves to minus the old right,
        // the right button to minus the old left, and the rotate button to minus itself.
        Assert.Equal((-r, -l, -lot), (M.l_btn.transform.localPosition.x, M.r_btn.transform.localPosition.x, M.lotBtn.transform.localPosition.x));
        Assert.Equal(M.d_btn.transform.localPosition.x, M.boxBtn.transform.localPosition.x);
        Assert.True(M.handBtn.transform.Find("left").GetComponent<UISprite>().enabled);
    }

    /// <summary>
    /// Lists each child cell's local x,y in transform order, giving a piece's shape relative to its
    /// own origin.
    /// </summary>
    static string Cells(MoveBlock b) => string.Join(" ", b.transform.Cast<Transform>().Select(t => t.localPosition.x + "," + t.localPosition.y));

    [Fact]
    public void P4_PieceCellsRotationAndCentredPreview()
    {
        Play(1, false);
        M.nextBlock.makeMoveBlock(7, 0);
        M.moveBlock.makeMoveBlock(5, 1);
        Host.Steps(1);
        // The preview bar's cells are spaced 42 apart from -63 to 63, so their midpoint is 0.
        Assert.Equal("-63,0 -21,0 21,0 63,0", Cells(M.nextBlock));
        Assert.Equal("0,-42 0,0 0,42 42,42", Cells(M.moveBlock));
        // The rotation is made with the same two calls, prepareRot then rotate. One turn moves
        // rotNum from 1 to 2.
        M.moveBlock.prepareRot();
        M.moveBlock.rotate();
        Host.Steps(1);
        Assert.Equal((2, "42,0 -42,42 0,42 42,42"), (M.moveBlock.rotNum, Cells(M.moveBlock)));
    }

    [Theory]
    [InlineData(7, "L3 L2", "x1", "x3")]
    [InlineData(1, "L4 L4 S600", "500 CLEAR", "x0 CLEAR")]
    [InlineData(16, "B8 B8 B8 B2", "x0 CLEAR", "8")]
    [InlineData(14, "L2 L4 B2 B1 B12 L3", "x0 CLEAR", "x14")]
    [InlineData(34, "L3 L4 B9", "x0 CLEAR", "x14")]
    public void MissionsCountTheirOwnGoals(int level, string calls, string one, string two)
    {
        Play(level, false);
        missionManager mm = M.mManager;
        // Each call is a letter and a number. L goes to checkLine, B to checkBlock and any other
        // letter to checkScore. For example, level 1 with "L4 L4 S600" must read "500 CLEAR" and
        // "x0 CLEAR".
        foreach (string c in calls.Split(' '))
        {
            int n = int.Parse(c.Substring(1));
            if (c[0] == 'L') mm.checkLine(n); else if (c[0] == 'B') mm.checkBlock(n); else mm.checkScore(n);
        }
        Assert.Equal((one, two), (Mission(mm.mission_1), Mission(mm.mission_2)));
    }

    [Fact]
    public void ChainedCellLosesOneChainAndFallsWithTheRowsAbove()
    {
        Play(18);
        // A square moved one cell left completes a row that holds chained cells.
        Drop(1, 0, "L");
        Assert.Equal("5257..72582", Row(0));
        Assert.Equal("7572..25725", Row(1));
        // The chained cell at 0,0 has lost its chain and now holds no lock.
        Assert.Equal(0, Cell(0, 0).lockNum);
        Assert.Equal(("x2", "x1"), (Count(M.mManager.mission_1), Count(M.mManager.mission_2)));
    }

    [Fact]
    public void FallenCellsBlockRotationAndSpawn()
    {
        // A T fills row 1's gap; its top row falls into row 1, then a flat bar resting on it may not turn into it.
        Play(1);
        // A T is dropped in rotation 2 at the spawn column.
        Drop(2, 2);
        Assert.Equal("....222....", Row(1));
        M.moveBlock.transform.localPosition = new Vector3(-105, 377, 0);
        M.moveBlock.makeMoveBlock(7, 0);
        // Fifteen soft drops bring the flat bar down onto the fallen cells, then Space tries to
        // turn it. It must stay at rotNum 0, resting at -337 + 84 = -253.
        Keys(new string('D', 15) + "S");
        Assert.Equal((0, -337f + 2 * 42), (M.moveBlock.rotNum, Pos.y));

        // A tower in column 10 holds a lifted flat bar on row 18; the T's clear drops it into the spawn row.
        Play(1);
        // Four vertical bars five cells to the right build the column 10 tower.
        for (int i = 0; i < 4; i++) Drop(7, 1, "RRRRR");
        Drop(7, 0, "URRR");
        // The piece queued after the T is forced to be a flat bar, so the spawn after the clear
        // meets the bar that fell.
        M.nextBlock.makeMoveBlock(7, 0);
        Drop(2, 2);
        // Substring(7) is columns 7 to 10, where the dropped flat bar now lies in row 17.
        Assert.Equal("7777", Row(17).Substring(7));
        // The spawn is blocked, so a panel has stopped the game.
        Assert.True(Stopped);
    }
}
