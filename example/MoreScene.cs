// The More scene (build index 0): MoreManager with a button for each of the 21 other apps, each with
// its scale, its "hot" badge and its "installed" mark, plus the close (next) and more buttons.
using System.IO;
using System.Linq;
using UnityEngine;

public static class MoreScene
{
    public static MoreManager Manager;

    public static void Build()
    {
        GameObject root = Kit.UiRoot();
        GameObject go = Kit.Obj("MoreManager", root);
        MoreManager m = go.AddComponent<MoreManager>();
        m.bg = Kit.Sprite("bg", root, "more_bg").gameObject;
        m.gamePanel = Kit.Obj("gamePanel", root);
        m.btnPanel = Kit.Obj("btnPanel", root);
        m.closeBtn = Kit.Button("closeBtn", m.btnPanel, go, "next");
        Kit.Button("moreBtn", m.btnPanel, go, "more", 0, -560);
        m.imgs = new UISprite[21];
        m.getimgs = new UISprite[21];
        for (int i = 0; i < m.imgs.Length; i++)
        {
            GameObject img = Kit.Button("app_" + (i + 1), m.gamePanel, go, "btnClick", -220 + i % 3 * 220, 480 - i / 3 * 150);
            img.AddComponent<UIButtonScale>();
            Kit.Sprite("hot", img, "hot", 60, 60);
            m.imgs[i] = img.GetComponent<UISprite>();
            m.getimgs[i] = Kit.Sprite("get", img, "get", 0, -50);
        }
        Manager = m;
    }

    public static void Show(TextWriter o)
    {
        o.WriteLine("apps: " + string.Join(", ", Manager.imgs.Select((s, i) => s.name + " " + s.spriteName
            + (Manager.getimgs[i].enabled ? " (installed)" : ""))));
    }
}
