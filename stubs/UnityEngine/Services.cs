// Stand-in for the Unity engine's services (UnityEngine, UnityEngine.SceneManagement): time, input,
// screen, application, scene loading, saved preferences, resources and the log, written for this
// port. The host sets what a device would report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Escape, Space, Alpha0, Alpha1, Alpha2, A, UpArrow, DownArrow, RightArrow, LeftArrow }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static readonly List<Touch> touches = new List<Touch>();

        /// <summary>The host presses a key: down on the next frame, released the frame after.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }

        internal static void BeginFrame()
        {
            up.Clear();
            up.UnionWith(down);
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static int touchCount { get { return touches.Count; } }

        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public static class Screen
    {
        /// <summary>
        /// A settable field that starts at 720 by 1280 until the host changes it, whereas Unity's
        /// Screen.width and height are read-only and report the real window.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Only records the URL for the host; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }

        public static void Quit() { EngineHost.QuitRequested = true; }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
    }

    /// <summary>Saved settings; kept in FilePath when the host sets one, else in memory.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static string filePath;

        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                values.Clear();
                if (value == null || !File.Exists(value)) return;
                foreach (string line in File.ReadAllLines(value))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
        }

        static void Write()
        {
            if (filePath != null) File.WriteAllLines(filePath, values.Select(kv => kv.Key + "=" + kv.Value));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out string v) && int.TryParse(v, out int n) ? n : defaultValue;
        }

        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

        /// <summary>
        /// Every set rewrites the whole file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            values[key] = value;
            Write();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Write();
        }

        public static void Save() { Write(); }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/&lt;path&gt;.txt from beside the build; null when missing.</summary>
        public static Object Load(string path, Type type)
        {
            // The type argument is ignored and only a .txt file is read, as a TextAsset, while
            // Unity loads any asset of the asked type.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
        }

        public static Object Load(string path) { return Load(path, typeof(TextAsset)); }
    }

    public static class Debug
    {
        static void Print(string kind, object message)
        {
            if (!EngineHost.Quiet) Console.WriteLine(kind + message);
        }

        public static void Log(object message) { Print("[log] ", message); }

        public static void LogWarning(object message) { Print("[warning] ", message); }

        public static void LogError(object message)
        {
            EngineHost.Errors.Add(message?.ToString());
            Print("[error] ", message);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineHost.RequestScene(sceneName); }

        public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestScene(EngineHost.SceneNames[sceneBuildIndex]); }
    }
}
