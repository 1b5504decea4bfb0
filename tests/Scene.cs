// Test helpers: each test builds a scene through the example host, as the program itself does.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    /// <summary>Loads the scene with cleared saved settings and records, then runs its first frame.</summary>
    public static void Load(string name)
    {
        EngineHost.Quiet = true;
        PlayerPrefs.DeleteAll();
        EngineHost.Errors.Clear();
        Host.Start(name);
        Host.Steps(1);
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
