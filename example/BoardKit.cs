// The parts LevelManager, AcadeManager and BattleManager share, built once for whichever manager a
// scene holds: each field is set when the manager has a field of that name.
using System.Reflection;
using UnityEngine;

/// <summary>
/// Creates the board widgets, effect prefabs, panels and pad buttons that the game-screen managers
/// share, and assigns each one to the manager by field name. Fill builds everything under the given
/// root whatever the manager's type and passes each object to Set. Set writes the value only if the
/// manager's type has a public instance field of that name. Objects for fields the manager lacks
/// are still created and stay in the hierarchy. Buttons send their messages to the manager's own
/// GameObject.
/// </summary>
public static class BoardKit
{
    /// <summary>The x of the walls: one half cell past the outer columns (-315 and 105).</summary>
    public const float WallRight = -336, WallLeft = 126;

    static void Set(MonoBehaviour m, string field, object value)
    {
        // GetField returns null for an absent or non-public field and the ?. then skips the write
        // without any error, so a misspelt name just leaves the manager field unset; a value of
        // the wrong type makes SetValue throw.
        m.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public)?.SetValue(m, value);
    }

    /// <summary>A cell prefab: Block_BG with its image and chain sprites.</summary>
    public static GameObject Cell(string name)
    {
        // Made under the prefab holder, so the cell stays inactive; its image and chain sprites
        // are child objects, reached through the Block_BG fields.
        GameObject cell = Kit.Prefab(name);
        Block_BG b = cell.AddComponent<Block_BG>();
        b.img = Kit.Sprite("img", cell);
        b.lockImg = Kit.Sprite("lockImg", cell);
        return cell;
    }

    public static MoveBlock Piece(string name, GameObject parent, GameObject cell, float x, float y)
    {
        // The piece only gets the cell prefab as its block; no cells are added under it here.
        MoveBlock piece = Kit.Obj(name, parent, x, y).AddComponent<MoveBlock>();
        piece.block = cell;
        return piece;
    }

    public static GameObject Fill(MonoBehaviour m, GameObject root)
    {
        GameObject go = m.gameObject;
        // This one cell prefab serves all four pieces, while bgObj gets a second, separate cell
        // prefab.
        GameObject cell = Cell("block");
        Set(m, "bg1", Kit.Sprite("bg1", root, "bg_01").gameObject);
        Set(m, "bg2", Kit.Sprite("bg2", root, "bg_02").gameObject);
        GameObject bgPanel = Kit.Obj("bgPanel", root);
        Set(m, "bgPanel", bgPanel);
        Set(m, "bgObj", Cell("bgObj"));
        Set(m, "effectPanel", Kit.Obj("effectPanel", root));
        // moveBlock starts at y 1000, above the board, and the three previews are stacked at x
        // 220, 150 apart (450, 300, 150).
        Set(m, "moveBlock", Piece("moveBlock", root, cell, 0, 1000));
        Set(m, "nextBlock", Piece("nextBlock", root, cell, 220, 450));
        Set(m, "current", Piece("current", root, cell, 220, 300));
        Set(m, "holdBlock", Piece("holdBlock", root, cell, 220, 150));
        // wall_r takes the negative x and wall_l the positive one: -336 is 21, half of a 42 cell,
        // left of -315, and 126 is 21 right of 105.
        Set(m, "wall_r", Kit.Obj("wall_r", root, WallRight));
        Set(m, "wall_l", Kit.Obj("wall_l", root, WallLeft));
        Set(m, "scoreTxt", Kit.Label("scoreTxt", root, "0", 250, 550));
        Set(m, "bestTxt", Kit.Label("bestTxt", root, "0", 250, 500));
        Set(m, "stageTxt", Kit.Label("stageTxt", root, "1", -250, 550));
        Set(m, "missionCountTxt", Kit.Label("missionCountTxt", root, "", 250, 400));
        Set(m, "clearTxt", Kit.Label("clearTxt", root, "CLEAR", 0, 200));
        UISprite combo = Kit.Sprite("comboImg", root, "x2", 0, 100);
        combo.gameObject.AddComponent<Animation>();
        Set(m, "comboImg", combo);

        GameObject effect = Kit.Prefab("effect");
        effect.AddComponent<T_Effect>();
        Set(m, "effect", effect);
        GameObject breakEffect = Kit.Prefab("breakEffect");
        // The break effect's sprite is on the prefab root itself, not on a child, and is handed to
        // breakChine's img.
        breakEffect.AddComponent<breakChine>().img = breakEffect.AddComponent<UISprite>();
        Set(m, "breakEffect", breakEffect);
        GameObject scoreEffect = Kit.Prefab("scoreEffect");
        scoreEffect.AddComponent<scoreEff>();
        scoreEffect.AddComponent<UILabel>();
        scoreEffect.AddComponent<Animation>();
        Set(m, "scoreEffect", scoreEffect);
        Set(m, "missionEffect", Kit.Prefab("missionEffect"));
        Set(m, "levelupEffect", Kit.Prefab("levelupEffect"));

        GameObject clearPanel = Kit.Obj("clearPanel", root, -105, 419);
        // As many clear-line sprites as Board has rows (19); none is given a position, so all sit
        // at the clear panel's origin.
        UISprite[] clearImgArr = new UISprite[19];
        for (int i = 0; i < clearImgArr.Length; i++) clearImgArr[i] = Kit.Sprite("clearImg_" + i, clearPanel, "clear_line");
        Set(m, "clearImgArr", clearImgArr);

        // The pause panel starts at x -1500 and the continue panel at -2500, both outside
        // Kit.OnScreen's ±800, while nextPanel starts at the origin and counts as on screen
        // whenever it is active.
        GameObject pausePanel = Kit.Obj("pausePanel", root, -1500);
        Set(m, "pausePanel", pausePanel);
        Set(m, "resultTxt", Kit.Label("resultTxt", pausePanel, "", 0, 300));
        Set(m, "homeBtn", Kit.Button("homeBtn", pausePanel, go, "homeClick"));
        Set(m, "resumeBtn", Kit.Button("resumeBtn", pausePanel, go, "resumeClick"));
        Set(m, "replayBtn", Kit.Button("replayBtn", pausePanel, go, "replayClick"));
        // The pause button hangs directly under the root and is kept in no field; MultiScene finds
        // it there by this name to hide it.
        Kit.Button("pauseBtn", root, go, "pauseClick", 300, 600);

        GameObject nextPanel = Kit.Obj("nextPanel", root);
        Kit.Button("nextCloseBtn", nextPanel, go, "clearClick");
        Set(m, "nextPanel", nextPanel);

        GameObject continuePanel = Kit.Obj("continuePanel", root, -2500);
        Set(m, "continuePanel", continuePanel);
        // continueBtn is stored as its UISprite, as handBtn is below, while the other buttons are
        // stored as GameObjects.
        Set(m, "continueBtn", Kit.Button("continueBtn", continuePanel, go, "continueOk", 0, -100).GetComponent<UISprite>());
        Kit.Button("continueCloseBtn", continuePanel, go, "continueClose", 0, -250);
        Set(m, "notReady", Kit.Label("notReady", continuePanel, "Not Ready", 0, -170));

        // Each pad sprite goes to the manager field of the same name and gets a PadBtn, but no
        // collider and no button message.
        foreach (string pad in new[] { "l_btn", "r_btn", "d_btn" })
        {
            GameObject p = Kit.Sprite(pad, root, pad).gameObject;
            p.AddComponent<PadBtn>();
            Set(m, pad, p);
        }
        Set(m, "lotBtn", Kit.Button("lotBtn", root, go, "ROTATE_PRESS"));
        Set(m, "boxBtn", Kit.Button("boxBtn", root, go, "BtnBoxClick"));
        // boxPoint starts at x 1000, outside the on-screen range.
        Set(m, "boxPoint", Kit.Sprite("boxPoint", root, "pad_point", 1000).gameObject);
        // Level2Scene.Show finds the child sprites by the names left and right to tell which hand
        // is drawn.
        UISprite hand = Kit.Button("handBtn", root, go, "changeHand", -300, 600).GetComponent<UISprite>();
        Kit.Sprite("left", hand.gameObject, "hand_left");
        Kit.Sprite("right", hand.gameObject, "hand_right");
        Set(m, "handBtn", hand);
        Set(m, "holdBtn", Kit.Button("holdBtn", root, go, "hold", 220, 60));
        return bgPanel;
    }
}
