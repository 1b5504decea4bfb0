// The StageSelect scene as the game's scene file would hold it: SelectStagePanel with its scroll view
// and the stage button prefab (StageBtn, a collider and a message sending btnClick to itself).
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class StageSelectScene
{
    public static SelectStagePanel Panel;

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        GameObject go = Kit.Obj("SelectStagePanel", root);
        SelectStagePanel p = go.AddComponent<SelectStagePanel>();
        p.bg = Kit.Sprite("bg", root, "select_bg").gameObject;
        p.bgObj = Kit.Sprite("bgObj", root, "select_top").gameObject;
        GameObject view = Kit.Obj("scrollView", root);
        p.spring = view.AddComponent<SpringPanel>();
        p.spring.enabled = false;
        p.dragBg = Kit.Sprite("dragBg", view);
        p.btns = Kit.Obj("btns", view);
        GameObject btn = Kit.Prefab("btnPrefab");
        StageBtn stage = btn.AddComponent<StageBtn>();
        stage.stageImg = btn.AddComponent<UISprite>();
        stage.stageTxt = Kit.Label("stageTxt", btn);
        btn.AddComponent<BoxCollider>();
        btn.AddComponent<UIButtonMessage>().functionName = "btnClick";
        p.btnPrefab = btn;
        Kit.Button("backBtn", root, go, "backMenu", -300, 600);
        Kit.Button("hexaBtn", root, go, "getHexa", 300, 600);
        Panel = p;
    }

    /// <summary>The buttons four a row: "n" open, "[n]" current, "x" locked (no collider).</summary>
    public static void Show(TextWriter o)
    {
        StageBtn[] all = Panel.btns.GetComponentsInChildren<StageBtn>().OrderBy(b => b.stageNum).ToArray();
        o.WriteLine("curLevel " + Vars.curLevel + ", scroll y " + Panel.spring.transform.localPosition.y + ", dragBg height " + Panel.dragBg.height);
        StringBuilder row = new StringBuilder();
        for (int i = 0; i < all.Length; i++)
        {
            StageBtn b = all[i];
            string mark = b.stageImg.spriteName == "levelselect_02" ? "[" + b.stageNum + "]"
                : b.GetComponent<BoxCollider>() == null ? "x" : b.stageNum.ToString();
            row.Append(mark.PadLeft(5));
            if (i % 4 == 3 || i == all.Length - 1) { o.WriteLine(row); row.Clear(); }
        }
    }
}
