// Stand-in for NGUI (the Unity UI kit the game's scenes are built with): widgets, sprites, labels,
// textures, the UI root, the scroll spring, button helpers and NGUITools, written for this port.
// There is no atlas, font or renderer here: widgets keep their state for the host to read.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    Color mColor = Color.white;
    int mWidth = 100;
    int mHeight = 100;

    public Color color { get { return mColor; } set { mColor = value; } }

    public float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int width { get { return mWidth; } set { mWidth = value; } }

    public int height { get { return mHeight; } set { mHeight = value; } }

    /// <summary>
    /// With no atlas to size from, the widget keeps its width and height; it only moves onto
    /// whole pixels, as NGUI does.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Round(p.x), Round(p.y), Round(p.z));
    }

    static float Round(float f) { return (float)System.Math.Round(f, System.MidpointRounding.AwayFromZero); }
}

public class UISprite : UIWidget
{
    string mSpriteName;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

/// <summary>
/// A label that resizes to its text: each character is half the font size wide and each line
/// one font size high.
/// </summary>
public class UILabel : UIWidget
{
    public int fontSize = 30;
    string mText = "";

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            string[] lines = mText.Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = System.Math.Max(longest, line.TrimEnd('\r').Length);
            width = longest * fontSize / 2;
            height = lines.Length * fontSize;
        }
    }
}

public class UITexture : UIWidget
{
    Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UIRoot : MonoBehaviour
{
    public int maximumHeight = 1536;
    public int minimumHeight = 320;
}

/// <summary>
/// Springs its object's local position toward target while enabled, then switches itself off.
/// </summary>
public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 8f;

    void Update()
    {
        if (!enabled) return;
        Vector3 current = transform.localPosition;
        float step = 1f - (float)System.Math.Exp(-strength * Time.deltaTime);
        current = current + (target - current) * step;
        if ((target - current).magnitude < 0.5f)
        {
            current = target;
            enabled = false;
        }
        transform.localPosition = current;
    }
}

public static class NGUITools
{
    /// <summary>A copy of the prefab under the parent, at the parent's origin and unit scale.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go == null) return null;
        Transform t = go.transform;
        if (parent != null) t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        return go;
    }

    /// <summary>An int from min to max, both included.</summary>
    public static int RandomRange(int min, int max)
    {
        if (min == max) return min;
        return UnityEngine.Random.Range(min, max + 1);
    }
}

/// <summary>Passes a click on as a message to the target (or its own object) while enabled.</summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName)) return;
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>
/// NGUI's press-and-hover scaling of a button. Nothing is drawn here; the game only switches it
/// off on buttons that no longer respond.
/// </summary>
public class UIButtonScale : MonoBehaviour
{
}
