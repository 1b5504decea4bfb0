// Test helpers: each test builds a scene through the example host, as the program itself does.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    static bool booted;

    /// <summary>
    /// Loads the scene with cleared saved settings and records and a seeded Random, so pieces repeat
    /// from run to run, then runs its first frame. The first
    /// load of a run opens the Title first, as the game itself starts there.
    /// </summary>
    public static void Load(string name, int seed = 1)
    {
        EngineHost.Quiet = true;
        PlayerPrefs.DeleteAll();
        if (!booted)
        {
            booted = true;
            Host.Start("Title");
            Host.Steps(1);
        }
        EngineHost.Errors.Clear();
        Random.InitState(seed);
        Host.Start(name);
        Host.Steps(1);
    }

    public static void SignIn(GooglePlayerTemplate player)
    {
        SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Disconnect();
        GooglePlayConnection.LocalPlayer = player;
        SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
    }

    public static string Do(params string[] commands)
    {
        StringWriter o = new StringWriter();
        foreach (string c in commands) Host.Execute(c, o);
        return o.ToString();
    }

    public static T Find<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }
}
