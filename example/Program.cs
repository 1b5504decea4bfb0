// Starts the game at a scene and reads commands from standard input, one a line (see README.md).
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        PlayerPrefs.FilePath = Environment.GetEnvironmentVariable("GAME_PREFS") ?? "player.prefs";
        string seed = Environment.GetEnvironmentVariable("GAME_SEED");
        if (seed != null) UnityEngine.Random.InitState(int.Parse(seed));
        Host.Start(args.Length > 0 ? args[0] : "Title");
        Host.Steps(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Host.Execute(line, Console.Out)) break;
        }
    }
}
