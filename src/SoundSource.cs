/*
 * Holds the game's audio clips and hands them out by name. Awake publishes this component to
 * Vars.soundSource and keeps it across scene loads, so callers can reach it without holding a
 * reference.
 */
using UnityEngine;

public class SoundSource : MonoBehaviour
{
    public AudioClip snd_bgm;
    public AudioClip snd_bgm_arcade;
    public AudioClip snd_btn;
    public AudioClip snd_rot;
    public AudioClip snd_move;
    public AudioClip snd_park;
    public AudioClip snd_break;
    public AudioClip snd_gameover;
    public AudioClip snd_levelup;
    public AudioClip snd_battleWin;
    public AudioClip snd_effect;
    public AudioClip snd_effect_boom;
    public AudioClip snd_continue;
    public AudioClip snd_clear;
    public AudioClip snd_levelclear;

    void Awake()
    {
        Vars.soundSource = GetComponent<SoundSource>();
        DontDestroyOnLoad(gameObject);
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public AudioClip getSnd(string name)
    {
        // Unknown or null names fall back to the button clip. Every check runs, but the names are
        // distinct, so at most one of them matches.
        AudioClip snd = snd_btn;
        if (name == "snd_bgm") snd = snd_bgm;
        if (name == "snd_bgm_arcade") snd = snd_bgm_arcade;
        if (name == "snd_btn") snd = snd_btn;
        if (name == "snd_rot") snd = snd_rot;
        if (name == "snd_move") snd = snd_move;
        if (name == "snd_park") snd = snd_park;
        if (name == "snd_break") snd = snd_break;
        if (name == "snd_gameover") snd = snd_gameover;
        if (name == "snd_battleWin") snd = snd_battleWin;
        if (name == "snd_levelup") snd = snd_levelup;
        if (name == "snd_effect") snd = snd_effect;
        if (name == "snd_effect_boom") snd = snd_effect_boom;
        if (name == "snd_continue") snd = snd_continue;
        if (name == "snd_clear") snd = snd_clear;
        if (name == "snd_levelclear") snd = snd_levelclear;
        return snd;
    }
}
