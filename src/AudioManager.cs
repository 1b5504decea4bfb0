using UnityEngine;

/// <summary>
/// Plays the sound effects and the background music, on two AudioSources of its own object.
/// Reached as Singleton&lt;AudioManager&gt;.Instance, which creates it on a persistent object when
/// none is placed. Vars.snd and Vars.bgm are mute flags: 0 means on.
/// </summary>
public class AudioManager : MonoBehaviour
{
    AudioSource effectSource;
    AudioSource musicSource;
    bool musicPaused = false;

    void Awake()
    {
        makeSources();
    }

    void makeSources()
    {
        if (effectSource == null) effectSource = gameObject.AddComponent<AudioSource>();
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
        }
    }

    /// <summary>
    /// Plays clip once over whatever else is playing, unless sound effects are off.
    /// </summary>
    public void Play(AudioClip clip, float volume)
    {
        if (Vars.snd != 0 || clip == null) return;
        makeSources();
        effectSource.PlayOneShot(clip, volume);
    }

    /// <summary>
    /// Loops clip as the music, replacing any music playing. With music off nothing plays.
    /// </summary>
    public void PlayMusic(AudioClip clip, float volume)
    {
        makeSources();
        if (Vars.bgm != 0 || clip == null)
        {
            StopMusic();
            return;
        }
        if (musicSource.isPlaying) musicSource.Stop();
        musicPaused = false;
        musicSource.clip = clip;
        musicSource.volume = volume;
        musicSource.loop = true;
        musicSource.Play();
    }

    public void StopMusic()
    {
        makeSources();
        musicPaused = false;
        if (musicSource.isPlaying) musicSource.Stop();
    }

    /// <summary>
    /// Pauses the music where it is; UnpauseMusic resumes it from there.
    /// </summary>
    public void PauseMusic()
    {
        makeSources();
        if (!musicSource.isPlaying) return;
        musicSource.Pause();
        musicPaused = true;
    }

    /// <summary>
    /// Resumes paused music. Music that was stopped or never started stays silent.
    /// </summary>
    public void UnpauseMusic()
    {
        makeSources();
        if (!musicPaused) return;
        musicPaused = false;
        musicSource.UnPause();
    }
}
