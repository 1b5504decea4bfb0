// The Level2 scene as the game's scene file would hold it: LevelManager with the board parts every
// game screen shares (BoardKit), its missionManager with the mission and preview widgets, and the
// pause / result / continue panels' own parts.
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the Level2 scene's objects in code and prints its state. Build adds a LevelManager under
/// a new UI root and lets BoardKit.Fill create the shared parts. It then adds a missionManager with
/// two mission widgets and a mission preview, and hangs the level widgets under the pause and
/// continue panels that Fill made. Show reads everything back through the stored Manager, from the
/// board and score to the missions, pieces, on-screen panels, enabled buttons and pad layout, so it
/// needs Build to have run first.
/// </summary>
public static class Level2Scene
{
    public static LevelManager Manager;

    /// <summary>A mission widget: clearObj, img and countTxt, as missionManager finds them by name.</summary>
    static GameObject Mission(string name, GameObject parent, float x, float y)
    {
        // MissionText reads these three children back with Find, so each widget has to keep
        // exactly these child names.
        GameObject m = Kit.Obj(name, parent, x, y);
        Kit.Sprite("clearObj", m, "mission_clear");
        Kit.Sprite("img", m);
        Kit.Label("countTxt", m);
        return m;
    }

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        GameObject go = Kit.Obj("LevelManager", root);
        LevelManager m = go.AddComponent<LevelManager>();
        // Has to run before the pause and continue lines, which read panels that only Fill stores
        // on the manager.
        BoardKit.Fill(m, root);

        missionManager mm = Kit.Obj("missionManager", root).AddComponent<missionManager>();
        // Both mission widgets sit at y 350, 80 apart on x; the preview copies sit at y -70 inside
        // the preview, 60 apart.
        mm.mission_1 = Mission("mission_1", root, 200, 350);
        mm.mission_2 = Mission("mission_2", root, 280, 350);
        // The preview object is stored on the LevelManager, while its parts go to the
        // missionManager.
        m.missionPreview = Kit.Obj("missionPreview", root);
        mm.previewBg = Kit.Sprite("previewBg", m.missionPreview, "preview_bg");
        mm.previewLevelImg = Kit.Sprite("previewLevelImg", m.missionPreview, "level");
        mm.previewLevelTxt = Kit.Label("previewLevelTxt", m.missionPreview);
        mm.missionPreview_1 = Mission("missionPreview_1", m.missionPreview, 0, -70);
        mm.missionPreview_2 = Mission("missionPreview_2", m.missionPreview, 60, -70);
        m.mManager = mm;

        GameObject pause = m.pausePanel;
        // pauseObj and resultObj share one spot at y 150; Show names pauseObj while it is active
        // and otherwise the result sprite's name.
        m.pauseObj = Kit.Sprite("pauseObj", pause, "pause_en", 0, 150).gameObject;
        m.resultObj = Kit.Sprite("resultObj", pause, "", 0, 150).gameObject;
        mm.resultLevelImg = Kit.Sprite("resultLevelImg", pause, "level_en");
        mm.resultLevelTxt = Kit.Label("resultLevelTxt", pause);
        // nextBtn sends nextStage to the LevelManager's object.
        m.nextBtn = Kit.Button("nextBtn", pause, go, "nextStage");
        m.continueLevelTxt = Kit.Label("continueLevelTxt", m.continuePanel, "", 0, 100);
        Manager = m;
    }

    static string MissionText(GameObject w)
    {
        // Uses activeSelf, so a widget hidden only through its parent still prints in full, and an
        // inactive widget prints as its name and a dash.
        if (!w.activeSelf) return w.name + " -";
        // A mission counts as clear only when clearObj is active and its sprite is enabled; either
        // one alone is not enough.
        bool clear = w.transform.Find("clearObj").gameObject.activeSelf && w.transform.Find("clearObj").GetComponent<UISprite>().enabled;
        return w.name + " " + w.transform.Find("img").GetComponent<UISprite>().spriteName + " "
            + w.transform.Find("countTxt").GetComponent<UILabel>().text + (clear ? " CLEAR" : "");
    }

    public static void Show(TextWriter o)
    {
        LevelManager m = Manager;
        missionManager mm = m.mManager;
        Board.Print(o, m.bgPanel, m.moveBlock);
        // The combo shows only while its image is enabled, and the row count is the number of
        // enabled clear-line sprites.
        o.WriteLine("stage " + m.stageTxt.text + ", score " + m.scoreTxt.text + (m.comboImg.enabled ? ", combo " + m.comboImg.spriteName : "")
            + ", clear rows shown " + m.clearImgArr.Count(c => c.enabled));
        o.WriteLine("missions: " + MissionText(mm.mission_1) + ", " + MissionText(mm.mission_2));
        // Hold is reported from the hold button's collider being enabled, not from the button
        // being active.
        o.WriteLine("next " + Board.Piece(m.nextBlock) + "; current " + Board.Piece(m.current) + "; hold " + Board.Piece(m.holdBlock)
            + (m.holdBtn.GetComponent<BoxCollider>().enabled ? " (hold on)" : " (hold off)"));
        Kit.Panels(o, m.missionPreview, m.pausePanel, m.continuePanel, m.nextPanel);
        // Each detail line prints only for a panel that Kit.OnScreen accepts, so a panel still
        // active but placed at x -1500 or -2500 is skipped.
        if (Kit.OnScreen(m.missionPreview))
            o.WriteLine("preview: level " + mm.previewLevelTxt.text + ", " + MissionText(mm.missionPreview_1) + ", " + MissionText(mm.missionPreview_2));
        if (Kit.OnScreen(m.pausePanel))
            o.WriteLine("pause panel: " + m.resultTxt.text + ", " + (m.pauseObj.activeSelf ? m.pauseObj.name : m.resultObj.GetComponent<UISprite>().spriteName)
                + ", level " + mm.resultLevelTxt.text);
        if (Kit.OnScreen(m.continuePanel))
            o.WriteLine("continue panel: " + m.continueLevelTxt.text + (m.notReady.enabled ? ", not ready" : ""));
        // Searches the whole UI root, the manager's parent, for buttons with an enabled collider
        // that are on screen.
        var buttons = m.transform.parent.gameObject.GetComponentsInChildren<UIButtonMessage>().Where(b => b.GetComponent<BoxCollider>().enabled
            && Kit.OnScreen(b.gameObject)).Select(b => b.name);
        o.WriteLine("buttons: " + string.Join(" ", buttons));
        // The sprite note checks only whether the left sprite is enabled; pressed lists the pads
        // whose PadBtn reports isOn.
        o.WriteLine("pad: hand " + Vars.hand + (m.handBtn.transform.Find("left").GetComponent<UISprite>().enabled ? " (left sprite)" : " (right sprite)")
            + ", l_btn x " + m.l_btn.transform.localPosition.x + ", r_btn x " + m.r_btn.transform.localPosition.x
            + ", d_btn x " + m.d_btn.transform.localPosition.x + ", lotBtn x " + m.lotBtn.transform.localPosition.x
            + ", pressed " + string.Join(" ", new[] { m.l_btn, m.r_btn, m.d_btn }.Where(b => b.GetComponent<PadBtn>().isOn).Select(b => b.name)));
    }
}
