using UnityEngine;

/// <summary>
/// Settings and progress shared by every scene. snd, bgm and hand are saved by the title screen
/// and the game scenes; loadVars reads them back once per process.
/// </summary>
public static class Vars
{
    /// <summary>
    /// Width scale of the UI against a 5:3 portrait screen; 0 until the first scene works it out.
    /// </summary>
    public static float screenWid = 0;
    /// <summary>
    /// Set when the screen is narrower than the 0.91 scale and backgrounds are stretched instead.
    /// </summary>
    public static bool resize = false;

    public static SoundSource soundSource;

    /// <summary>
    /// Mute flags: 0 means on, 1 means off.
    /// </summary>
    public static int snd = 0;
    public static int bgm = 0;
    /// <summary>
    /// Pad side: 0 puts the pad on the left, 1 on the right.
    /// </summary>
    public static int hand = 0;

    public static int level = 0;
    public static int levelCount = 0;
    /// <summary>
    /// Games started since the last interstitial.
    /// </summary>
    public static int playTime = 0;

    public static int selectLevel = 0;
    /// <summary>
    /// Highest stage cleared; stage curLevel+1 is the one to play next.
    /// </summary>
    public static int curLevel = 0;
    public static int maxStage = 40;

    /// <summary>
    /// Opens every stage on the select screen.
    /// </summary>
    public static bool isTest = false;

    /// <summary>
    /// Suffix of the localized sprites, e.g. "clear_en".
    /// </summary>
    public static string countryCode = "en";

    public static bool isCrash = false;

    public static void loadVars()
    {
        snd = PlayerPrefs.GetInt("snd");
        bgm = PlayerPrefs.GetInt("bgm");
        hand = PlayerPrefs.GetInt("hand");
        curLevel = PlayerPrefs.GetInt("curLevel");
        level = PlayerPrefs.GetInt("level");
        levelCount = PlayerPrefs.GetInt("levelCount");
        playTime = PlayerPrefs.GetInt("playTime");
    }

    /// <summary>
    /// Records stage n as cleared. Replaying an earlier stage keeps the highest one.
    /// </summary>
    public static void saveLevel(int n)
    {
        if (n > curLevel)
        {
            curLevel = n;
            PlayerPrefs.SetInt("curLevel", curLevel);
        }
    }
}
