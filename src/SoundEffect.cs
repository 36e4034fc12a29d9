using UnityEngine;

/// <summary>
/// An audio clip with its own loudness correction in decibels, played through an AudioSource.
/// </summary>
public class SoundEffect
{
    public AudioClip clip;
    public float volumeAdjustDb;

    public static SoundEffect load(string path, float volumeAdjustDb)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        SUtil.ReleaseAssert(clip != null, "missing sound " + path);
        return new SoundEffect { clip = clip, volumeAdjustDb = volumeAdjustDb };
    }

    public void play(AudioSource source, float extraVolumeDb = 0)
    {
        source.clip = clip;
        source.volume = decibelToLinear(volumeAdjustDb + extraVolumeDb);
        source.Play();
    }

    public static float decibelToLinear(float db)
    {
        return Mathf.Pow(10, db / 20);
    }
}
