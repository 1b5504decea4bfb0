// The example host: it does Unity's part for the game. It builds each scene's objects in code
// (one class "<Scene>Scene" a scene, found by name), runs frames of 1/60 s and takes typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Stands in for the engine's scene loading and input loop for the game's code. Start registers the
/// scene list and the Build callback once, gives a lasting SoundSource named blank clips, then
/// loads a scene. Loading calls Build, which finds the class named after the scene plus Scene by
/// reflection and runs its static Build. Execute splits a typed line into words, offers it first to
/// the current scene's static Command, then handles the common commands, advancing the engine in
/// whole 1/60 s frames. Show prints the scene's own state and what each log has gained since the
/// previous show, tracked in the shown table.
/// </summary>
public static class Host
{
    public const float Frame = 1f / 60f;
    static bool started;
    static readonly Dictionary<string, int> shown = new Dictionary<string, int>();

    /// <summary>Scene names by build index: MoreManager.next loads 1, the Title.</summary>
    static readonly string[] buildOrder = { "More", "Title", "StageSelect", "Level2", "Arcade2", "Multi", "Main2", "Inventory" };

    /// <summary>Starts the engine once (the lasting SoundSource, the scene list), then loads the scene.</summary>
    public static void Start(string scene)
    {
        // The started flag keeps a later Start, e.g. for another scene, from adding the scene
        // names twice or making a second SoundSource.
        if (!started)
        {
            started = true;
            EngineHost.SceneNames.AddRange(buildOrder);
            EngineHost.SceneBuilder = Build;
            GameObject sound = new GameObject("SoundSource");
            SoundSource source = sound.AddComponent<SoundSource>();
            // Each public AudioClip field of SoundSource gets a new blank clip named after the
            // field.
            foreach (FieldInfo f in typeof(SoundSource).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
                f.SetValue(source, new AudioClip { name = f.Name });
        }
        EngineHost.LoadSceneNow(scene);
    }

    static Type SceneType(string scene)
    {
        // Searches only this assembly by full type name, so a scene class inside a namespace is
        // not found; null means the scene has no builder.
        return typeof(Host).Assembly.GetType(scene + "Scene");
    }

    static void Build(string scene)
    {
        Type type = SceneType(scene);
        // A scene without a builder class still loads empty, with only a note printed; a builder
        // class has to have a public static parameterless Build.
        if (type == null) Console.WriteLine("(scene " + scene + " has no objects in this port)");
        else type.GetMethod("Build").Invoke(null, null);
    }

    /// <summary>Splits a command line into words; double quotes keep spaces.</summary>
    public static List<string> Words(string line)
    {
        List<string> words = new List<string>();
        string current = null;
        bool quoted = false;
        foreach (char ch in line)
        {
            // A quote toggles quoting and starts a word even if nothing follows, so "" yields an
            // empty word; the quote marks themselves are dropped, e.g. say "hi there" gives say
            // and hi there.
            if (ch == '"') { quoted = !quoted; current = current ?? ""; }
            else if (ch == ' ' && !quoted) { if (current != null) words.Add(current); current = null; }
            else current += ch;
        }
        // An unclosed quote simply runs to the end of the line as one word.
        if (current != null) words.Add(current);
        return words;
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        List<string> w = Words(line.Trim());
        if (w.Count == 0) return true;
        Type sceneType = SceneType(EngineHost.CurrentScene ?? "");
        MethodInfo sceneCommand = sceneType?.GetMethod("Command");
        // The scene's Command gets the words, the raw line and the output; returning true means it
        // took the line, so a scene can claim any command word before the switch sees it.
        if (sceneCommand != null && (bool)sceneCommand.Invoke(null, new object[] { w, line, output })) return true;
        switch (w[0])
        {
            case "key":
                // An unknown key name makes Enum.Parse throw; after the press two frames run.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]));
                Steps(2);
                break;
            case "click":
                // A click that reaches nothing is reported, and one frame runs either way.
                if (!EngineHost.Click(GameObject.Find(w[1]))) output.WriteLine("no click reaches " + w[1]);
                Steps(1);
                break;
            case "send":
                GameObject target = GameObject.Find(w[1]);
                if (target == null) output.WriteLine("no object " + w[1]);
                else if (w.Count > 3) target.SendMessage(w[2], Argument(w[3]));
                else target.SendMessage(w[2]);
                Steps(1);
                break;
            case "mouse":
                // Only the stored mouse position changes; no frame runs.
                Input.mousePosition = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), 0);
                break;
            case "wait":
                // Runs the engine for the given number of seconds, e.g. wait 0.5.
                EngineHost.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                break;
            case "pause":
                EngineHost.ApplicationPause(true);
                Steps(1);
                break;
            case "show":
                Show(output);
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("unknown command: " + line);
                break;
        }
        // Even after a handled command, the loop ends if the game asked to quit during the frames
        // it ran.
        return !EngineHost.QuitRequested;
    }

    public static void Steps(int frames)
    {
        // Each step is a fixed 1/60 s, so Steps(60) advances one second of game time.
        for (int i = 0; i < frames; i++) EngineHost.Step(Frame);
    }

    /// <summary>An argument names an object, else it is a number, else a string.</summary>
    static object Argument(string word)
    {
        // Object names win over numbers: if an object is named 3, the word 3 passes that object. A
        // word such as 1.5 is not an int and stays a string.
        GameObject go = GameObject.Find(word);
        if (go != null) return go;
        if (int.TryParse(word, out int n)) return n;
        return word;
    }

    public static void Show(TextWriter o)
    {
        o.WriteLine("== scene " + EngineHost.CurrentScene + " at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
        // A scene's Show is optional; without one only the header and the logs print.
        SceneType(EngineHost.CurrentScene ?? "")?.GetMethod("Show")?.Invoke(null, new object[] { o });
        ShowNew(o, "sounds", AudioSource.Log);
        ShowNew(o, "scene loads", EngineHost.SceneLoads);
        ShowNew(o, "urls", EngineHost.OpenedUrls);
        ShowNew(o, "java calls", AndroidJavaClass.Calls);
        ShowNew(o, "ads", Ads.AdService.Log);
        ShowNew(o, "analytics", AndroidGoogleAnalytics.Log);
        ShowNew(o, "play games", GooglePlayManager.Screens);
        ShowNew(o, "achievements", GooglePlayManager.UnlockedAchievements);
        ShowNew(o, "purchases", Billing.Store.Purchases);
        ShowNew(o, "sent", GooglePlayRTM.Sent);
        ShowNew(o, "errors", EngineHost.Errors);
        if (EngineHost.QuitRequested) o.WriteLine("quit requested");
    }

    /// <summary>Prints what a record gained since the last show.</summary>
    public static void ShowNew(TextWriter o, string title, IList<string> record)
    {
        // A title not seen before starts at 0, so its whole record prints the first time. The
        // stored count is updated on every call, e.g. a record of 5 last shown at 3 prints its
        // last 2 entries.
        shown.TryGetValue(title, out int from);
        if (record.Count > from) o.WriteLine(title + ": " + string.Join(" | ", record.Skip(from)));
        shown[title] = record.Count;
    }

    public static string Pos(GameObject go)
    {
        Vector3 p = go.transform.localPosition;
        // The invariant culture keeps a point as the decimal mark, e.g. 1.5,-2,0.
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", p.x, p.y, p.z);
    }
}
