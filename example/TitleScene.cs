// The Title scene as the game's scene file would hold it: TitleManager and its panels and buttons.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Build must run before Command or Show, since both read the Manager and Rank fields it fills; go,
/// the TitleManager object, is passed as the target of every button built here except closeRankBtn.
/// </summary>
public static class TitleScene
{
    public static TitleManager Manager;
    public static Panel_Rank Rank;

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        GameObject go = Kit.Obj("TitleManager", root);
        TitleManager m = go.AddComponent<TitleManager>();
        m.bg = Kit.Sprite("bg", root, "title_bg").gameObject;
        m.settingPanel = Kit.Obj("settingPanel", root);
        // The four setting buttons keep their UISprite so Show can report each spriteName as the
        // current sound, music and hand state.
        m.sndBtn = Kit.Button("sndBtn", m.settingPanel, go, "setSound", -100, 100).GetComponent<UISprite>();
        m.bgmBtn = Kit.Button("bgmBtn", m.settingPanel, go, "setBgm", 100, 100).GetComponent<UISprite>();
        m.leftBtn = Kit.Button("leftBtn", m.settingPanel, go, "setLeft", -100, -50).GetComponent<UISprite>();
        m.rightBtn = Kit.Button("rightBtn", m.settingPanel, go, "setRight", 100, -50).GetComponent<UISprite>();
        Kit.Button("closeSettingBtn", m.settingPanel, go, "closeSettingClick", 0, -250);
        Kit.Button("resetBtn", m.settingPanel, go, "reset", 0, -350);
        m.exitPanel = Kit.Obj("exitPanel", root);
        Kit.Button("yesBtn", m.exitPanel, go, "yesClick", -100, -100);
        Kit.Button("noBtn", m.exitPanel, go, "noClick", 100, -100);
        m.selectRankPanel = Kit.Obj("selectRankPanel", root);
        Kit.Button("leaderBoardBtn", m.selectRankPanel, go, "leaderBoardClick", 0, 100);
        Kit.Button("arcadeLeaderBoardBtn", m.selectRankPanel, go, "arcadeLeaderBoardClick", 0, 0);
        Kit.Button("closeLeaderBoardBtn", m.selectRankPanel, go, "closeSelectLeaderBoard", 0, -100);
        // Replace drops every "Click", so "startClick" gives "startBtn" and "selectLeaderBoard"
        // gives "selectLeaderBoardBtn"; each button sits 80 units below the last, from y 400 down
        // to -400 for the eleventh.
        string[] buttons = { "startClick", "levelClick", "arcadeClick", "battleClick", "settingClick", "selectLeaderBoard",
            "achivementClick", "reviewClick", "moreGame", "CreateNewSnapshot", "ShowSavedGamesUI" };
        for (int i = 0; i < buttons.Length; i++)
            Kit.Button(buttons[i].Replace("Click", "") + "Btn", root, go, buttons[i], 0, 400 - i * 80);
        GameObject rankGo = Kit.Obj("Panel_Rank", root);
        Rank = rankGo.AddComponent<Panel_Rank>();
        // listObj is a prefab row used as a template, while myRank is a separate row on a plain
        // object under rankGo.
        Rank.listObj = RankRow(Kit.Prefab("rankRow")).gameObject;
        Rank.panel = Kit.Obj("rankPanel", rankGo);
        Rank.spring = Rank.panel.AddComponent<SpringPanel>();
        Rank.myRank = RankRow(Kit.Obj("myRank", rankGo));
        Kit.Button("rankBtn", root, go, "showRankPanel", -200, 400);
        Kit.Button("myRankBtn", root, go, "showMyRank", -200, 320);
        // This button targets rankGo, the Panel_Rank object, not TitleManager.
        Kit.Button("closeRankBtn", rankGo, rankGo, "close", 0, -550);
        Manager = m;
    }

    /// <summary>A rank row: a sprite with rankList and its labels and icon.</summary>
    static rankList RankRow(GameObject row)
    {
        // The sprite is added so Row can read its colour to mark a row.
        row.AddComponent<UISprite>();
        rankList r = row.AddComponent<rankList>();
        r.rankTxt = Kit.Label("rankTxt", row);
        r.pointTxt = Kit.Label("pointTxt", row);
        r.nameTxt = Kit.Label("nameTxt", row);
        r.levelTxt = Kit.Label("levelTxt", row);
        r.icon = Kit.Obj("icon", row).AddComponent<UITexture>();
        return r;
    }

    static string Row(rankList r)
    {
        // The labels are joined with single spaces, and " (red)" is added only when the sprite
        // colour equals Color.red exactly.
        return r.rankTxt.text + " " + r.pointTxt.text + " " + r.nameTxt.text + " " + r.levelTxt.text
            + (r.GetComponent<UISprite>().color == Color.red ? " (red)" : "");
    }

    /// <summary>
    /// Host side of Play Games: `score &lt;player&gt; &lt;points&gt; &lt;level&gt;` puts a player's score on the battle
    /// board (the signed-in player's id gives the own row), `choose [snapshot]` picks a snapshot (else the
    /// newest) in the open saved-games screen, `signout` signs the person out, `fullad` shows or
    /// removes a full-screen ad panel.
    /// </summary>
    public static bool Command(List<string> w, string line, TextWriter o)
    {
        // w holds the line's words, so w[0] must exist; a true result means the word was handled,
        // even when only a usage line is printed.
        GooglePlayManager gm = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance;
        switch (w[0])
        {
            case "score":
                if (w.Count < 4) { o.WriteLine("score <player> <points> <level>"); return true; }
                // An unknown id still gets a board row, from a template built with w[1] passed
                // twice and a null.
                GooglePlayerTemplate p = gm.GetPlayerById(w[1]) ?? new GooglePlayerTemplate(w[1], w[1], null);
                // Points and level are packed as in BattleManager: "score p 12 3" submits
                // 12*1000+3 = 12003; a non-numeric points or level makes Parse throw.
                gm.AddPlayerScore(Singleton<AdMobManager>.Instance.leaderBoardId, p, long.Parse(w[2]) * 1000 + int.Parse(w[3]));
                return true;
            case "choose":
                // With no name given, the last snapshot's name is used, or null when the list is
                // empty.
                string name = w.Count > 1 ? w[1] : gm.Snapshots.LastOrDefault()?.name;
                if (!gm.ChooseSnapshot(name)) o.WriteLine("no snapshot " + name + " to choose (is the saved-games screen open?)");
                // Steps runs whether or not a snapshot was chosen.
                Host.Steps(1);
                return true;
            case "signout":
                SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Disconnect();
                return true;
            case "fullad":
                // A toggle on the name "Panel_FullAd", the same name Show looks for: an existing
                // panel is destroyed, otherwise an empty object with that name is made.
                GameObject ad = GameObject.Find("Panel_FullAd");
                if (ad != null) Object.Destroy(ad);
                else Kit.Obj("Panel_FullAd");
                // Destroy takes effect at the end of a frame, so stepping once keeps a following
                // Show from still finding the panel.
                Host.Steps(1);
                return true;
        }
        // Any other first word returns false, leaving the line to other handlers.
        return false;
    }

    public static void Show(TextWriter o)
    {
        o.WriteLine("settingPanel at " + Host.Pos(Manager.settingPanel) + ", exitPanel at " + Host.Pos(Manager.exitPanel)
            + ", selectRankPanel at " + Host.Pos(Manager.selectRankPanel) + "; screen scale " + Vars.screenWid + (Vars.resize ? " (resize)" : ""));
        o.WriteLine("sound " + Manager.sndBtn.spriteName + ", music " + Manager.bgmBtn.spriteName
            + ", left hand " + Manager.leftBtn.spriteName + ", right hand " + Manager.rightBtn.spriteName);
        // PlayerPrefs.GetInt gives 0 for a key that was never saved, so unset settings print as 0.
        o.WriteLine("saved snd=" + PlayerPrefs.GetInt("snd") + " bgm=" + PlayerPrefs.GetInt("bgm") + " hand=" + PlayerPrefs.GetInt("hand")
            + " curLevel=" + PlayerPrefs.GetInt("curLevel") + " level=" + PlayerPrefs.GetInt("level") + " bestScore_arcade=" + PlayerPrefs.GetInt("bestScore_arcade"));
        o.WriteLine("signed in: " + SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected
            + ", snapshots: " + string.Join(" ", SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.Snapshots.Select(s => s.name))
            + (GameObject.Find("Panel_FullAd") ? ", full-screen ad up" : ""));
        // Only rankList rows under Rank.panel are listed; the template and myRank rows are not its
        // children.
        o.WriteLine("rank rows: " + string.Join(" | ", Rank.panel.GetComponentsInChildren<rankList>().Select(Row)));
        // The player's own row prints only while Kit.OnScreen reports it visible.
        if (Kit.OnScreen(Rank.myRank.gameObject)) o.WriteLine("my rank: " + Row(Rank.myRank));
    }
}
