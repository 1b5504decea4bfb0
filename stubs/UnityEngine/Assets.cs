// Stand-in for the Unity engine's assets and media components (UnityEngine): clips and audio
// sources (what plays is recorded), animations, colliders, textures, text assets, WWW and the
// Android Java bridge (calls recorded), written for this port.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public class Material : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class AudioSource : Behaviour
    {
        /// <summary>What every source played, paused or stopped, in order.</summary>
        public static readonly List<string> Log = new List<string>();

        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Log.Add((loop ? "music " : "play ") + clip?.name + " " + volume);
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            Log.Add("play " + oneShot?.name + " " + volumeScale);
        }

        public void Stop()
        {
            isPlaying = false;
            Log.Add("stop " + clip?.name);
        }

        public void Pause()
        {
            isPlaying = false;
            Log.Add("pause " + clip?.name);
        }

        public void UnPause()
        {
            isPlaying = true;
            Log.Add("unpause " + clip?.name);
        }
    }

    public class Animation : Behaviour
    {
        public string lastPlayed;

        public bool Play(string animationName)
        {
            lastPlayed = animationName;
            return true;
        }
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider { }

    /// <summary>Fetches its URL at once; with no network its error is set.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public WWW(string url)
        {
            this.url = url;
            try
            {
                bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
                text = System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string url { get; }
        public string text { get; } = "";
        public byte[] bytes { get; } = new byte[0];
        public string error { get; }
        public bool isDone { get { return true; } }
        public Texture2D texture { get { return error == null ? new Texture2D { name = url } : null; } }
    }

    public class AndroidJavaClass
    {
        /// <summary>Every static call made through the bridge, as "class.method".</summary>
        public static readonly List<string> Calls = new List<string>();
        readonly string className;

        public AndroidJavaClass(string className) { this.className = className; }

        public void CallStatic(string methodName, params object[] args) { Calls.Add(className + "." + methodName); }
    }
}
