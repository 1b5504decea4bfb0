// Small builders the scene classes share: objects, widgets, buttons and prefabs, with blank art.
using System.IO;
using System.Linq;
using UnityEngine;

public static class Kit
{
    public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    public static UISprite Sprite(string name, GameObject parent, string spriteName = "", float x = 0, float y = 0)
    {
        UISprite s = Obj(name, parent, x, y).AddComponent<UISprite>();
        s.spriteName = spriteName;
        return s;
    }

    public static UILabel Label(string name, GameObject parent, string text = "", float x = 0, float y = 0)
    {
        UILabel l = Obj(name, parent, x, y).AddComponent<UILabel>();
        l.text = text;
        return l;
    }

    /// <summary>A button as NGUI has it: a sprite, a collider and a message to its target.</summary>
    public static GameObject Button(string name, GameObject parent, GameObject target, string function, float x = 0, float y = 0)
    {
        GameObject go = Sprite(name, parent, name, x, y).gameObject;
        go.AddComponent<BoxCollider>();
        UIButtonMessage message = go.AddComponent<UIButtonMessage>();
        message.target = target;
        message.functionName = function;
        return go;
    }

    /// <summary>A prefab: kept under the scene's inactive holder, so it neither runs nor is found.</summary>
    public static GameObject Prefab(string name)
    {
        return Obj(name, EngineHost.PrefabHolder);
    }

    public static GameObject UiRoot()
    {
        GameObject root = Obj("UI Root");
        root.AddComponent<UIRoot>();
        return root;
    }

    /// <summary>Names the panels that are on screen (active, within the 720x1280 view).</summary>
    public static void Panels(TextWriter o, params GameObject[] panels)
    {
        o.WriteLine("on screen: " + string.Join(", ", panels.Where(OnScreen).Select(p => p.name)));
    }

    public static bool OnScreen(GameObject go)
    {
        Vector3 p = go.transform.position;
        return go.activeInHierarchy && p.x > -800 && p.x < 800 && p.y > -900 && p.y < 900;
    }

    /// <summary>Every enabled label with text under the object.</summary>
    public static void Labels(TextWriter o, GameObject under)
    {
        var labels = under.GetComponentsInChildren<UILabel>().Where(l => l.enabled && !string.IsNullOrEmpty(l.text));
        o.WriteLine("labels: " + string.Join(", ", labels.Select(l => l.name + "=" + l.text.Replace("\n", " "))));
    }
}
