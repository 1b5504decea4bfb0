// The Multi scene as the game's scene file would hold it: BattleManager with its board and the
// opponent's small field, RTMManager, the connect panel (Panel_connect with the two match cards)
// and the result panel. The host plays the opponent: opponent join / say <message> / leave / disconnect.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the Multi scene's battle objects in code, lets the typed host act as the opponent, and
/// prints the battle and matchmaking state. Build creates RTMManager before BattleManager, runs
/// BoardKit.Fill and hides the shared parts a battle does not use. It then links RTMManager and
/// BattleManager both ways and builds the connect panel with its two match cards. Command turns
/// opponent commands into calls on the GooglePlayRTM singleton and runs one frame. Show prints the
/// room, the cards, the result panel, saved records and the leaderboard, then, once the opponent
/// field exists, both fields side by side.
/// </summary>
public static class MultiScene
{
    public static BattleManager Manager;

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        // RTMManager first: its Start hooks the room events before BattleManager's Start starts matchmaking.
        RTMManager rtm = Kit.Obj("RTMManager", root).AddComponent<RTMManager>();
        GameObject go = Kit.Obj("BattleManager", root);
        BattleManager m = go.AddComponent<BattleManager>();
        BoardKit.Fill(m, root);
        // Find on the root looks only at its direct children; Fill creates all nine objects there,
        // even those BattleManager has no field for, so each is found and hidden.
        foreach (string unused in new[] { "pauseBtn", "holdBtn", "holdBlock", "nextPanel", "continuePanel", "bestTxt", "stageTxt", "missionCountTxt", "clearTxt" })
            root.transform.Find(unused).gameObject.SetActive(false);
        // Only resume is hidden in the pause panel, which here serves as the result panel; home
        // and replay stay.
        m.pausePanel.transform.Find("resumeBtn").gameObject.SetActive(false);
        // guestPanel starts empty; Show waits for its Guest_0_0 child before drawing the opponent
        // field.
        m.guestPanel = Kit.Obj("guestPanel", root, 180, -330);
        m.attackEffect = Kit.Prefab("attackEffect");
        m.attackEffect.AddComponent<EffectScript>().lifeTime = 1; // the whole curve, to its end
        m.boomEffect = Kit.Prefab("boomEffect");
        m.boomEffect.AddComponent<EffectScript1>().lifeTime = 1;
        // The two managers are linked both ways, so each can reach the other.
        rtm.battlePanel = m;
        m.rtmManager = rtm;

        GameObject panel = Kit.Obj("Panel_connect", root);
        Panel_connect c = panel.AddComponent<Panel_connect>();
        c.manager = m;
        c.myObj = Card("myObj", panel, -200);
        c.guestObj = Card("guestObj", panel, 200);
        // The texture is the one Card created on the guest card, found by its child name.
        c.guestTexture = c.guestObj.transform.Find("iconTexture").GetComponent<UITexture>();
        // The loading sprite sits at x 200, the guest card's x.
        c.loading = Kit.Sprite("loading", panel, "loading", 200).gameObject;
        c.exitBtn = Kit.Button("exitBtn", panel, go, "homeClick", 0, -400);
        m.connectPanel = c;
        Manager = m;
    }

    static GameObject Card(string name, GameObject panel, float x)
    {
        GameObject card = Kit.Obj(name, panel, x, 200);
        foreach (string label in new[] { "levelTxt", "nameTxt", "winTxt", "loseTxt", "pointTxt" }) Kit.Label(label, card);
        Kit.Sprite("levelicon", card);
        Kit.Sprite("flag", card);
        Kit.Obj("iconTexture", card).AddComponent<UITexture>();
        return card;
    }

    public static bool Command(List<string> w, string line, TextWriter o)
    {
        // Only opponent followed by a second word is taken here; anything else returns false and
        // Host handles the line.
        if (w[0] != "opponent" || w.Count < 2) return false;
        GooglePlayRTM room = SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance;
        bool done;
        switch (w[1])
        {
            case "join": done = room.OpponentJoin(); break;
            // The message is everything after the first say in the raw line, trimmed, e.g.
            // opponent say hello there sends hello there.
            case "say": done = room.OpponentSay(line.Substring(line.IndexOf("say") + 3).Trim()); break;
            case "leave": done = room.OpponentLeave(); break;
            case "disconnect": done = room.OpponentDisconnect(); break;
            // An unknown opponent action goes back to Host, which reports it as an unknown
            // command.
            default: return false;
        }
        // A refused action prints the room status, and one frame runs either way.
        if (!done) o.WriteLine("opponent " + w[1] + " refused: room " + room.currentRoom.status);
        Host.Steps(1);
        return true;
    }

    /// <summary>A card: its labels' texts, its sprites' names (red when tinted), whether a picture came.</summary>
    static string Card(GameObject card)
    {
        if (!card.activeInHierarchy) return "hidden";
        // Widgets come in hierarchy order: the five labels, then levelicon and flag, then the
        // texture; any widget that is neither a label nor a sprite is taken to be a UITexture.
        IEnumerable<string> parts = card.GetComponentsInChildren<UIWidget>().Select(p =>
            p is UILabel l ? l.text : p is UISprite s ? s.spriteName + (s.color == Color.red ? "(red)" : "")
            : ((UITexture)p).mainTexture != null ? "picture" : "no picture");
        // Empty texts and sprite names are dropped, so a blank but active card prints as no
        // picture alone.
        return string.Join(" ", parts.Where(p => p != ""));
    }

    public static void Show(TextWriter o)
    {
        BattleManager m = Manager;
        Panel_connect c = m.connectPanel;
        GooglePlayRTM room = SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance;
        o.WriteLine("room " + room.currentRoom.status + "; connect panel " + (Kit.OnScreen(c.gameObject) ? "on screen" : "off screen")
            + ", loading " + (c.loading.activeSelf ? "on" : "off") + ", exit button " + (c.exitBtn.activeSelf ? "on" : "off"));
        o.WriteLine("my card: " + Card(c.myObj));
        o.WriteLine("guest card: " + Card(c.guestObj));
        o.WriteLine("result panel: " + (Kit.OnScreen(m.pausePanel) ? m.resultTxt.text + ", home " + (m.homeBtn.activeSelf ? "on" : "off")
            + ", replay " + (m.replayBtn.activeSelf ? "on" : "off") : "off screen"));
        // PlayerPrefs.GetInt gives 0 for a key that was never saved.
        o.WriteLine("score " + m.scoreTxt.text + "; wins " + m.winCount + ", losses " + m.loseCount + ", points " + m.pointCount
            + "; saved win=" + PlayerPrefs.GetInt("win") + " lose=" + PlayerPrefs.GetInt("lose") + " point=" + PlayerPrefs.GetInt("point")
            + " level=" + PlayerPrefs.GetInt("level") + " levelCount=" + PlayerPrefs.GetInt("levelCount"));
        GPLeaderBoard board = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetLeaderBoard(Singleton<AdMobManager>.Instance.leaderBoardId);
        if (board != null) o.WriteLine("battle leaderboard: " + string.Join(", ", board.GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL).Select(s => s.PlayerId + " " + s.LongScore)));
        o.WriteLine("next " + Board.Piece(m.nextBlock) + "; current " + Board.Piece(m.current));
        if (m.guestPanel.transform.Find("Guest_0_0") == null) return; // the fields are built in BattleManager.Start
        StringWriter own = new StringWriter();
        Board.Print(own, m.bgPanel, m.moveBlock);
        // Print ends each row with WriteLine, so splitting on a newline can leave a carriage
        // return, which is trimmed per row below; rows[0] is board row 18.
        string[] rows = own.ToString().TrimEnd().Split('\n');
        o.WriteLine("own field".PadRight(26) + "opponent");
        for (int row = 0; row < rows.Length; row++)
        {
            int r = rows.Length - 1 - row;
            // The opponent field uses the same 11 columns, with # for any cell holding a block and
            // . otherwise.
            string guest = new string(Enumerable.Range(0, 11).Select(col =>
                m.guestPanel.transform.Find("Guest_" + r + "_" + col).GetComponent<Block_BG>().blockNum > 0 ? '#' : '.').ToArray());
            // An own row is at most 25 characters, 3 for the row number and a space plus 2 for
            // each of 11 columns, so padding to 26 always leaves a gap before the opponent row.
            o.WriteLine(rows[row].TrimEnd('\r').PadRight(26) + guest);
        }
    }
}
