// The Title scene as the game's scene file would hold it: TitleManager and its panels and buttons.
using System.IO;
using UnityEngine;

public static class TitleScene
{
    public static TitleManager Manager;

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        GameObject go = Kit.Obj("TitleManager", root);
        TitleManager m = go.AddComponent<TitleManager>();
        m.bg = Kit.Sprite("bg", root, "title_bg").gameObject;
        m.settingPanel = Kit.Obj("settingPanel", root);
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
        string[] buttons = { "startClick", "levelClick", "arcadeClick", "battleClick", "settingClick", "selectLeaderBoard",
            "achivementClick", "reviewClick", "moreGame", "CreateNewSnapshot", "ShowSavedGamesUI" };
        for (int i = 0; i < buttons.Length; i++)
            Kit.Button(buttons[i].Replace("Click", "") + "Btn", root, go, buttons[i], 0, 400 - i * 80);
        Manager = m;
    }

    public static void Show(TextWriter o)
    {
        o.WriteLine("settingPanel at " + Host.Pos(Manager.settingPanel) + ", exitPanel at " + Host.Pos(Manager.exitPanel)
            + ", selectRankPanel at " + Host.Pos(Manager.selectRankPanel));
        o.WriteLine("sound " + Manager.sndBtn.spriteName + ", music " + Manager.bgmBtn.spriteName
            + ", left hand " + Manager.leftBtn.spriteName + ", right hand " + Manager.rightBtn.spriteName);
        o.WriteLine("saved snd=" + PlayerPrefs.GetInt("snd") + " bgm=" + PlayerPrefs.GetInt("bgm") + " hand=" + PlayerPrefs.GetInt("hand"));
    }
}
