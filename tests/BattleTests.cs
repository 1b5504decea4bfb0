// Battle (jobs B1-B4): BattleManager, RTMManager and Panel_connect in the Multi scene; the host
// plays the opponent through the room stand-in.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test and disposes it afterwards, so after every test Dispose
/// signs back in the player who was signed in when the class loaded.
/// </summary>
public class BattleTests : System.IDisposable
{
    /// <summary>
    /// After the tag, ^ separates name, a null field, level, country, wins, losses and points; B2's
    /// card shows LV.3, Rival, 2, 1, 40 and the kr flag.
    /// </summary>
    const string Rival = "USER$Rival^null^3^kr^2^1^40";
    static BattleManager M { get { return MultiScene.Manager; } }
    static GooglePlayRTM Room { get { return SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance; } }
    static string Me { get { return SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.name; } }
    static readonly GooglePlayerTemplate signedIn = GooglePlayConnection.LocalPlayer;
    /// <summary>
    /// Static, so every Load signs in a new id (battle_1, battle_2, …) across tests.
    /// </summary>
    static int players;
    /// <summary>
    /// Length of the sent-message log at Load; Sent lists only what went out after it.
    /// </summary>
    int sent;

    public void Dispose() { Scene.SignIn(signedIn); }

    void Load()
    {
        // Signed in as a new player, so the battle board holds only this test's scores.
        Scene.SignIn(new GooglePlayerTemplate("battle_" + ++players, "Player", null));
        // The country is set before the scene loads and the level and counters after it; together
        // they make the own USER message name^null^2^en^0^0^0, as B2 expects.
        Vars.countryCode = "en";
        Scene.Load("Multi");
        Vars.level = 2;
        Vars.levelCount = 0;
        Vars.snd = 0;
        sent = GooglePlayRTM.Sent.Count;
    }

    /// <summary>Joined, the opponent's USER received and the round started at once (key A).</summary>
    void Round()
    {
        Load();
        Scene.Do("opponent join", "opponent say " + Rival, "key A");
    }

    List<string> Sent { get { return GooglePlayRTM.Sent.Skip(sent).ToList(); } }

    /// <summary>
    /// Cells of the player's field are named Line_row_col, with 19 rows of 11 and row 0 at the
    /// bottom, where raised rows appear; Filled counts the cells of a row with a blockNum above 0.
    /// </summary>
    static int Cell(int row, int col) { return Scene.Find<Block_BG>("Line_" + row + "_" + col).blockNum; }

    static int Filled(int row) { return Enumerable.Range(0, 11).Count(c => Cell(row, c) > 0); }

    static string Text(GameObject card, string part) { return card.transform.Find(part).GetComponent<UILabel>().text; }

    static bool OnScreen(Component c) { return Kit.OnScreen(c.gameObject); }

    [Fact]
    public void B1_MatchmakingFillsOwnCardOnAndroidAndShowsExitAfter3s()
    {
        Load();
        // Stats saved before the start appear on the own card; Android is set only around
        // Host.Start and the first step and is restored in finally, so other tests keep
        // LinuxPlayer.
        PlayerPrefs.SetInt("win", 4);
        PlayerPrefs.SetInt("lose", 5);
        PlayerPrefs.SetInt("point", 40);
        Vars.level = 61;
        Application.platform = RuntimePlatform.Android;
        try
        {
            Host.Start("Multi");
            Host.Steps(1);
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
        Panel_connect c = M.connectPanel;
        Assert.Equal(new[] { "LV.61", Me, "4", "5", "40" }, new[] { "levelTxt", "nameTxt", "winTxt", "loseTxt", "pointTxt" }.Select(p => Text(c.myObj, p)));
        UISprite icon = c.myObj.transform.Find("levelicon").GetComponent<UISprite>();
        Assert.Equal(("class_1_1", Color.red), (icon.spriteName, icon.color));
        Assert.Equal("en-hd", c.myObj.transform.Find("flag").GetComponent<UISprite>().spriteName);
        Assert.Equal((GP_RTM_RoomStatus.AUTO_MATCHING, 2), (Room.currentRoom.status, Room.currentRoom.variant));
        Assert.True(OnScreen(c) && c.loading.activeSelf && !c.guestObj.activeSelf && !c.exitBtn.activeSelf);
        Scene.Do("wait 3");
        Assert.True(c.exitBtn.activeSelf);
        // CONNECTING brings the panel back with its loading sign.
        c.transform.localPosition = new Vector3(2000, 0, 0);
        c.loading.SetActive(false);
        Scene.Do("opponent join");
        Assert.True(OnScreen(c) && c.loading.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void B2_OwnUserSentOnceOnJoin_GuestCardFilled_PlayStarts3sLater()
    {
        Load();
        Scene.Do("opponent join");
        Assert.Equal(new[] { "USER$" + Me + "^null^2^en^0^0^0" }, Sent);
        // 2.9 s after the opponent's USER the guest card is filled but play has not begun; 0.2 s
        // later, past 3 s, the field shows, and still only one USER was sent.
        Scene.Do("opponent say " + Rival, "wait 2.9");
        GameObject guest = M.connectPanel.guestObj;
        Assert.Equal(new[] { "LV.3", "Rival", "2", "1", "40" }, new[] { "levelTxt", "nameTxt", "winTxt", "loseTxt", "pointTxt" }.Select(p => Text(guest, p)));
        Assert.Equal("kr-hd", guest.transform.Find("flag").GetComponent<UISprite>().spriteName);
        Assert.True(guest.activeSelf && !M.connectPanel.loading.activeSelf && OnScreen(M.connectPanel));
        Assert.False(OnScreen(M.moveBlock));
        Scene.Do("wait 0.2");
        Assert.False(OnScreen(M.connectPanel));
        Assert.True(OnScreen(M.moveBlock));
        Assert.Single(Sent);
    }

    [Fact]
    public void B2_KeyAStartsAtOnceAndThePendingStartIsCalledOff()
    {
        Load();
        Scene.Do("opponent join", "opponent say " + Rival, "key A");
        Assert.True(OnScreen(M.moveBlock) && !OnScreen(M.connectPanel));
        // The row raised by ATTACK$1 must still be full after 3.5 s, past the point where the 3 s
        // start would have fired and reset the field.
        Scene.Do("opponent say ATTACK$1", "wait 3.5");
        Assert.Equal(10, Filled(0));
    }

    /// <summary>A seed whose first n gap draws are the same column.</summary>
    static int SameGaps(int n)
    {
        // Seeds are tried from 0 until Random.Range(0, 11) gives the same column n times in a row,
        // so ATTACK$n raises n rows with a common gap; for n = 1 there are no further draws to
        // compare and seed 0 is returned.
        for (int seed = 0; ; seed++)
        {
            Random.InitState(seed);
            int gap = Random.Range(0, 11);
            if (Enumerable.Range(1, n - 1).All(i => Random.Range(0, 11) == gap)) return seed;
        }
    }

    [Theory]
    [InlineData(1, "BOOM$1")]
    [InlineData(2, "ATTACK$1")]
    public void B3_ParkSendsFieldAndClearsSendBoomOrAttack(int rows, string attack)
    {
        Round();
        while (M.moveBlock.blockNum != 7 || M.moveBlock.blockGrid.GetLength(0) != 4) M.gameReset();
        Random.InitState(SameGaps(rows));
        Scene.Do("opponent say ATTACK$" + rows);
        // Row 0's only empty cell is the gap, and every raised row shares it.
        int gap = Enumerable.Range(0, 11).Single(c => Cell(0, c) == 0);
        Assert.All(Enumerable.Range(0, rows), r => Assert.Equal(0, Cell(r, gap)));
        // The upright bar spawns in column 5; RightArrow moves it one column to +x.
        for (int col = 5; col != gap; col += gap > 5 ? 1 : -1) Scene.Do(gap > 5 ? "key RightArrow" : "key LeftArrow");
        int before = Sent.Count;
        // Nineteen seconds lets the bar fall and park without DownArrow.
        Scene.Do("wait 19");
        StringBuilder park = new StringBuilder("PARK$");
        // The PARK body has 209 characters, cell i at row i / 11 and column i % 11; after the
        // raised rows clear, the bar's remaining 4 − rows cells stay in the gap column at the
        // bottom. For rows = 2 these are cells gap and 11 + gap.
        for (int i = 0; i < 209; i++) park.Append(i / 11 < 4 - rows && i % 11 == gap ? '1' : '0');
        Assert.Equal(new[] { park.ToString(), attack }, Sent.Skip(before).Take(2));
        // One row gives 8 + 100 = 108 and sends BOOM$1; two rows give 8 + 400 = 408 and send
        // ATTACK$1.
        Assert.Equal((8 + 100 * rows * rows).ToString(), M.scoreTxt.text);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void B3_ReceivedAttackRaisesRows_BoomFliesInACell_ParkShowsOpponent()
    {
        Round();
        Scene.Do("opponent say ATTACK$2");
        Assert.Equal(new[] { 10, 10, 0 }, new[] { Filled(0), Filled(1), Filled(2) });
        int sounds = AudioSource.Log.Count;
        Scene.Do("opponent say BOOM$1");
        // A boom flies as one effect and lands only after about a second: row 2 then holds a
        // single cell of 9, and the boom sound is logged.
        Assert.Single(Object.FindObjectsOfType(typeof(EffectScript1)));
        Assert.Equal(0, Filled(2));
        Scene.Do("wait 1");
        Assert.Equal(1, Filled(2));
        Assert.Equal(9, Enumerable.Range(0, 11).Max(c => Cell(2, c)));
        Assert.Contains("play snd_effect_boom 0.5", AudioSource.Log.Skip(sounds));
        // The body marks cells 0 to 10 and cell 12 (row 1, column 1), which show as 9s on the
        // Guest_ field.
        Scene.Do("opponent say PARK$" + new string('1', 11) + "01" + new string('0', 196));
        int[] guest = Enumerable.Range(0, 209).Select(i => Scene.Find<Block_BG>("Guest_" + i / 11 + "_" + i % 11).blockNum).ToArray();
        Assert.Equal(Enumerable.Range(0, 209).Select(i => i < 11 || i == 12 ? 9 : 0), guest);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void B3_BoomCellInFlightWhileRowsRiseNeverLeavesTheFieldAndItsViewApart()
    {
        Round();
        // The private grid is read by reflection; on each of 80 frames, while a boom cell flies
        // and a row rises, every cell filled in the grid must be filled on screen and every empty
        // one empty.
        int[,] grid = (int[,])typeof(BattleManager).GetField("grid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(M);
        Scene.Do("opponent say BOOM$2", "opponent say ATTACK$1");
        for (int frame = 0; frame < 80; frame++)
        {
            Host.Steps(1);
            Assert.All(Enumerable.Range(0, 209), i => Assert.Equal(grid[i / 11, i % 11] > 0, Cell(i / 11, i % 11) > 0));
        }
        Assert.Empty(Object.FindObjectsOfType(typeof(EffectScript1)));
    }

    [Fact]
    public void B4_ToppingOutSendsEndAndLoses_ReplayFromBothSidesStartsNewRound()
    {
        Round();
        // Eighteen raised rows top the field out within 3 s; the loss sends END$ and counts one
        // lose.
        Scene.Do("opponent say ATTACK$18", "wait 3");
        Assert.StartsWith("END$", Sent.Last());
        Assert.Equal(("LOSE", 1), (M.resultTxt.text, PlayerPrefs.GetInt("lose")));
        Assert.True(OnScreen(M.resultTxt));
        Assert.Empty(Scores()); // a loss puts no score on the board
        // The opponent asks first: its card is refreshed; the player's replay starts the round 3 s later.
        Scene.Do("opponent say REPLAY$Rival^null^3^kr^3^1^50", "click replayBtn");
        Assert.Equal("3", Text(M.connectPanel.guestObj, "winTxt"));
        Assert.Equal("REPLAY$" + Me + "^null^2^en^0^1^0", Sent.Last());
        Scene.Do("wait 3.1");
        Assert.False(OnScreen(M.resultTxt));
        Assert.Equal(0, Enumerable.Range(0, 19).Sum(Filled));
        // The player asks first: the opponent's replay starts it.
        Scene.Do("opponent say END$0", "click replayBtn", "wait 3.1");
        Assert.True(OnScreen(M.resultTxt));
        Scene.Do("opponent say REPLAY$Rival^null^3^kr^3^2^50", "wait 3.1");
        Assert.False(OnScreen(M.resultTxt));
        Assert.True(OnScreen(M.moveBlock));
        Assert.Empty(EngineHost.Errors);
    }

    static IEnumerable<long> Scores()
    {
        // Only the signed-in player's scores on the board whose id AdMobManager holds; since each
        // test signs in a new player, only this test's submissions show.
        GPLeaderBoard board = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetLeaderBoard(Singleton<AdMobManager>.Instance.leaderBoardId);
        return board.GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL).Where(s => s.PlayerId == SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.playerId).Select(s => s.LongScore);
    }

    [Theory]
    [InlineData("opponent say END$120")]
    [InlineData("opponent leave")]
    [InlineData("opponent disconnect")]
    public void B4_OpponentEndOrLeavingWins_StatsSavedAndScoreSubmitted(string command)
    {
        Round();
        // The win adds 10 points to 1000; the level goes from 2 to 3 and levelCount back to 0. The
        // board score is points × 1000 + level = 1010 × 1000 + 3 = 1010003.
        Vars.levelCount = 4;
        M.pointCount = 1000;
        Scene.Do(command);
        Assert.Equal("WIN", M.resultTxt.text);
        Assert.Equal(new[] { 1, 0, 1010, 3, 0 }, new[] { "win", "lose", "point", "level", "levelCount" }.Select(k => PlayerPrefs.GetInt(k)));
        Assert.Equal(new[] { 1010L * 1000 + 3 }, Scores());
    }

    [Fact]
    public void B4_OpponentLeavingOutsideARoundReturnsToMatchmaking()
    {
        Load();
        // The opponent leaves after its USER but before any round; 3.1 s later matchmaking has
        // restarted, with the exit button shown.
        Scene.Do("opponent join", "opponent say " + Rival, "opponent leave", "wait 3.1");
        Assert.Equal(GP_RTM_RoomStatus.AUTO_MATCHING, Room.currentRoom.status);
        Assert.True(OnScreen(M.connectPanel) && M.connectPanel.loading.activeSelf && !M.connectPanel.guestObj.activeSelf);
        Assert.True(M.connectPanel.exitBtn.activeSelf);
        Assert.False(OnScreen(M.moveBlock));
    }

    [Fact]
    public void Rtm_DropsOutsideJoined_TagOrder_UserOncePerJoin_MalformedUserIgnored()
    {
        Load();
        GameObject rtm = GameObject.Find("RTMManager");
        // A package delivered straight to RTMManager before any join is dropped, so no guest card
        // appears.
        rtm.SendMessage("OnGCDataReceived", new GP_RTM_Network_Package(Encoding.UTF8.GetBytes(Rival)));
        Assert.False(M.connectPanel.guestObj.activeSelf);
        // A USER with six fields instead of seven is ignored: there is no card after 3.1 s, and
        // the exit button is offered.
        Scene.Do("opponent join", "opponent say USER$Rival^null^3^kr^2^1", "wait 3.1");
        Assert.False(M.connectPanel.guestObj.activeSelf);
        Assert.True(M.connectPanel.exitBtn.activeSelf && OnScreen(M.connectPanel));
        // ATTACK$2$5 raises two rows; the extra field is ignored.
        Scene.Do("opponent say " + Rival, "key A", "opponent say ATTACK$2$5");
        Assert.Equal(new[] { 10, 10, 0 }, new[] { Filled(0), Filled(1), Filled(2) });
        // END is tested before REPLAY: a replay from "BENDER" reads as the opponent's END.
        Scene.Do("opponent say REPLAY$BENDER^null^1^kr^0^0^0");
        Assert.Equal("WIN", M.resultTxt.text);
        // Leaving and joining again sends a second USER, one per join.
        Scene.Do("opponent leave", "opponent join");
        Assert.Equal(2, Sent.Count(s => s.StartsWith("USER$")));
    }

    [Fact]
    public void AttackAndBoomOnANearlyFullField()
    {
        Round();
        // ATTACK$16 fills sixteen rows and BOOM$3 leaves no effect flying; three more rows fill
        // all 19, and within 3 s the field tops out, sending END$ and losing.
        Scene.Do("opponent say ATTACK$16", "opponent say BOOM$3");
        Assert.All(Enumerable.Range(0, 16), r => Assert.Equal(10, Filled(r)));
        Assert.Empty(Object.FindObjectsOfType(typeof(EffectScript1)));
        Scene.Do("opponent say ATTACK$3");
        Assert.All(Enumerable.Range(0, 19), r => Assert.Equal(10, Filled(r)));
        Scene.Do("wait 3");
        Assert.StartsWith("END$", Sent.Last());
        Assert.Equal("LOSE", M.resultTxt.text);
        Assert.Empty(EngineHost.Errors);
    }
}
