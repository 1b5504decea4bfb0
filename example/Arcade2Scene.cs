// The Arcade2 scene as the game's scene file would hold it: AcadeManager with the board parts every
// game screen shares (BoardKit) and its own parts: the stage images, the result scores, the buy
// button and the purchase result panel.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the Arcade2 scene's objects in code and prints its state as text. Build adds an
/// AcadeManager under a new UI root and lets BoardKit.Fill create and assign the shared board
/// parts. It then hangs the arcade-only widgets under the pause, continue and next panels that Fill
/// made, so Fill has to run first. Build stores the manager in the static Manager field, which both
/// Get and Show read, so neither works before Build has run.
/// </summary>
public static class Arcade2Scene
{
    public static AcadeManager Manager;

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        GameObject go = Kit.Obj("AcadeManager", root);
        AcadeManager m = go.AddComponent<AcadeManager>();
        // The lines below read m.pausePanel, m.continuePanel and m.nextPanel, which only Fill
        // sets, and Fill sets a field only when AcadeManager has a public field of that name.
        BoardKit.Fill(m, root);

        m.resultImg = Kit.Sprite("resultImg", m.pausePanel, "title_pause_en", 0, 450);
        m.resultObj = Kit.Obj("resultObj", m.pausePanel, 0, 100);
        Kit.Label("curScore", m.resultObj, "0", 0, 60);
        Kit.Label("bestScore", m.resultObj, "0", 0, 0);
        Kit.Sprite("resultRoundImg", m.resultObj, "round_en", 0, -60);
        Kit.Label("resultRoundTxt", m.resultObj, "1", 0, -60);
        // Only resultObj is stored on the manager; the score labels and round widgets under it are
        // kept by name alone, and the whole block starts inactive.
        m.resultObj.SetActive(false);

        m.roundimg = Kit.Sprite("roundimg", m.continuePanel, "round_en", 0, 83);
        m.roundTxt = Kit.Label("roundTxt", m.continuePanel, "1", 0, 102);
        // The buy button sends BtnClick to the manager's own object and is not kept in any field.
        Kit.Button("continue_buy", m.continuePanel, go, "BtnClick", 0, -350);
        m.roundimg2 = Kit.Sprite("roundimg2", m.nextPanel, "round_en", 0, 83);
        m.roundTxt2 = Kit.Label("roundTxt2", m.nextPanel, "1", 0, 102);

        // Placed at x 4500, well past the ±800 that Kit.OnScreen accepts, so the purchase panel
        // counts as off screen until it is moved.
        m.buyResultPanel = Kit.Obj("buyResultPanel", root, 4500);
        m.buyResultTxt = Kit.Label("buyResultTxt", m.buyResultPanel);
        Manager = m;
    }

    /// <summary>A private field of AcadeManager, e.g. "downTime" (the fall step in seconds).</summary>
    public static T Get<T>(string field)
    {
        // Reads a non-public instance field of the stored manager by reflection; a misspelt name
        // makes GetField return null and the GetValue call throw, and a wrong T makes the cast
        // throw.
        return (T)typeof(AcadeManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Manager);
    }

    public static void Show(TextWriter o)
    {
        AcadeManager m = Manager;
        Board.Print(o, m.bgPanel, m.moveBlock);
        // downTime is formatted with the invariant culture so the decimal mark does not follow the
        // machine's locale, e.g. 0.5 prints as 0.500; the combo part appears only while the combo
        // image is enabled.
        o.WriteLine("stage " + m.stageTxt.text + ", score " + m.scoreTxt.text + ", best " + m.bestTxt.text
            + ", lines left " + m.missionCountTxt.text + ", fall step " + Get<float>("downTime").ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)
            + " s" + (m.comboImg.enabled ? ", combo " + m.comboImg.spriteName : "") + ", covered rows " + m.clearImgArr.Count(c => c.enabled));
        o.WriteLine("next " + Board.Piece(m.nextBlock) + "; current " + Board.Piece(m.current) + "; hold " + Board.Piece(m.holdBlock));
        GameObject[] panels = { m.pausePanel, m.continuePanel, m.nextPanel, m.buyResultPanel };
        Kit.Panels(o, panels);
        // Only panels that pass Kit.OnScreen (active and inside ±800 by ±900) get their labels
        // listed, each after its name.
        foreach (GameObject p in panels.Where(Kit.OnScreen))
        {
            o.Write(p.name + " ");
            Kit.Labels(o, p);
        }
        // Searches the whole UI root, the manager's parent, and keeps the buttons whose collider
        // is enabled and that are on screen.
        var buttons = m.transform.parent.gameObject.GetComponentsInChildren<UIButtonMessage>()
            .Where(b => b.GetComponent<BoxCollider>().enabled && Kit.OnScreen(b.gameObject)).Select(b => b.name);
        o.WriteLine("buttons: " + string.Join(" ", buttons));
        GPLeaderBoard board = GooglePlayManager.Instance.GetLeaderBoard(Singleton<AdMobManager>.Instance.arcadeLeaderBoardId);
        // Nothing is printed when GooglePlayManager has no board for the arcade leaderboard id.
        if (board != null)
            o.WriteLine("arcade leaderboard: " + string.Join(", ", board.GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL).Select(s => s.PlayerId + " " + s.LongScore)));
    }
}
