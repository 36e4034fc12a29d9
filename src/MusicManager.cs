/*
 * Plays a looping ambient bed plus occasional music tracks, and lowers the ambient volume while
 * music plays. It is a plain class, so its owner must call doUpdate regularly. setState chooses
 * between silence, the first track from a fixed offset, and random tracks separated by random
 * gaps. Both AudioSources are parented under PiperMain.p.game.liveListObject, so that object must
 * exist when the constructor runs.
 */
using UnityEngine;

public enum MusicState
{
    Stopped,
    Playing,
    PlayFirstTrack
}

public class MusicManager
{
    private SoundEffect[] tracks;
    private SoundEffect ambientTrack;
    private AudioSource musicAudioSource;
    private AudioSource ambientAudioSource;

    private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
    /// <summary>
    /// A value of -1 means no gap is scheduled. Any other value is a stopwatch time in milliseconds
    /// after which the next track may start.
    /// </summary>
    private long nextStartTimeMs = -1;

    /// <summary>
    /// This starts as Stopped, the enum's zero value, so calling setState(Stopped) on a fresh
    /// instance returns early.
    /// </summary>
    private MusicState currentState;
    private float volumeAdjustDb = 0.0f;
    
    public MusicManager()
    {
        tracks = new SoundEffect[] { 
            (SoundEffect.load("Music/MyVeryOwnDeadShip", -7)),
            (SoundEffect.load("Music/Factory", -7)),
            (SoundEffect.load("Music/ObservingTheStar", -10)),
            (SoundEffect.load("Music/Searching", -11)),
        };
        ambientTrack = (SoundEffect.load("Music/ambiance", 0));

        ambientAudioSource = new GameObject("AmbientAudioSource").AddComponent<AudioSource>();
        ambientAudioSource.transform.parent = PiperMain.p.game.liveListObject.transform;
        ambientAudioSource.loop = true;
        ambientTrack.play(ambientAudioSource);

        musicAudioSource = new GameObject("MusicAudioSource").AddComponent<AudioSource>();
        musicAudioSource.transform.parent = PiperMain.p.game.liveListObject.transform;

        stopwatch.Start();
    }

    public void doUpdate()
    {
        if(currentState == MusicState.PlayFirstTrack)
        {
            // Once the first track finishes, control passes to random playback.
            if(!musicAudioSource.isPlaying)
            {
                setState(MusicState.Playing);
            }
        }
        if(currentState == MusicState.Playing)
        {
            updatePlayingState();
        }

        // The ambient track is lowered by 10 dB while music plays. The track's own volumeAdjustDb
        // is added in both cases.
        ambientAudioSource.volume = SoundEffect.decibelToLinear((musicAudioSource.isPlaying ? -10 : 0) + ambientTrack.volumeAdjustDb);
    }

    void updatePlayingState()
    {
        if (musicAudioSource.isPlaying) return;

        if(nextStartTimeMs == -1)
        {
            // Random.Range with ints excludes the upper bound, so the gap is 60 to 179 seconds.
            // For example, at 5000 ms elapsed with a draw of 90, the next start is 95000 ms.
            nextStartTimeMs = stopwatch.ElapsedMilliseconds + (long)1000 * UnityEngine.Random.Range(60, 180);
        }

        if (stopwatch.ElapsedMilliseconds > nextStartTimeMs)
        {
            int song = UnityEngine.Random.Range(0, tracks.Length);
            tracks[song].play(musicAudioSource, volumeAdjustDb);
            // This resets the schedule so the silence after this track draws a fresh gap.
            nextStartTimeMs = -1;
        }
    }

    public void setState(MusicState state)
    {
        if (state == currentState) return;
        currentState = state;

        switch(state)
        {
            case MusicState.Stopped:
                musicAudioSource.Stop();
                break;
            case MusicState.PlayFirstTrack:
                musicAudioSource.Stop();
                tracks[0].play(musicAudioSource, volumeAdjustDb);
                // Track 0 starts playing 4.72 seconds in.
                musicAudioSource.time = (float)(4720.0 / 1000);
                break;
            case MusicState.Playing:
                updatePlayingState();
                break;
        }
    }
}
