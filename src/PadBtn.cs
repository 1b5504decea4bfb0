using UnityEngine;

/// <summary>
/// Look of one direction button of the on-screen pad (l_btn, r_btn, d_btn). The game managers
/// send "ON" when the pad is pushed that way and "OFF" to every button when it is released.
/// </summary>
public class PadBtn : MonoBehaviour
{
    public bool isOn = false;

    static readonly Color pressedColor = new Color(0.6f, 0.6f, 0.6f, 1f);

    void ON()
    {
        isOn = true;
        setLook();
    }

    void OFF()
    {
        isOn = false;
        setLook();
    }

    void setLook()
    {
        UISprite img = GetComponent<UISprite>();
        if (img == null) return;
        img.color = isOn ? pressedColor : Color.white;
    }
}
