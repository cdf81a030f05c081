/*
 * Singleton component that spawns positional one-shot sounds, runs sets of looping music layers,
 * and keeps a global volume that every AudioObject multiplies into its source volume. PlayMusic
 * and StopMusic move the current track set into _oldTracks, and Update fades those out and
 * destroys them. Update also fades each current layer toward 1 or 0 according to its _playing
 * flag. FadeOut lowers the global volume; when no fade is set, the volume climbs back toward 1.
 * UpdateVolumes copies the saved music and sound levels into the static multipliers, which
 * otherwise stay at 1.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class AudioManager : MonoBehaviour
{
    private const bool NO_MUSIC = false;

    public static float MUSIC_VOLUME = 1f, SOUND_VOLUME = 1f;

    public const float STANDARD_MIN_RANGE = 5.0f;
    public const float STANDARD_MAX_RANGE = 30.0f;

    /// <summary>
    /// Set by the first instance to wake; later instances destroy themselves, and Get returns null
    /// until some instance has run Awake.
    /// </summary>
    private static AudioManager _audioManager;
    public static AudioManager Get
    {
        get
        {
            return _audioManager;
        }
    }
 
    /// <summary>
    /// Starts at 0; with no fade set, Update raises it by deltaTime per frame, so it reaches 1
    /// after one second.
    /// </summary>
    private float _globalVolume;
    public static float GlobalVolume
    {
        get 
        {
            return Get._globalVolume;
        }
    }

    public static void UpdateVolumes()
    {
        MUSIC_VOLUME = ShelterPlayerPrefs.Get.GetFloat("musicv", 1f);
        SOUND_VOLUME = ShelterPlayerPrefs.Get.GetFloat("soundv", 1f);
    }
 
    /// <summary>
    /// Holds only sounds played with sound set to true; an AudioObject removes itself from this
    /// list when it self-destructs.
    /// </summary>
    private List<AudioObject> _sounds = new List<AudioObject>();
    /// <summary>
    /// Empty arrays rather than null, so StopMusic and ClearOldMusic can loop over them before any
    /// music has played.
    /// </summary>
    private Track[] _currentTracks = new Track[0];
    private Track[] _oldTracks = new Track[0];

    public bool _playSound = true;
 
    void Awake()
    {
        if (!_playSound)
        {
            AudioListener.volume = 0;
        }

        if (_audioManager == null)
        {
            _audioManager = this;
        }
        else
        {
            // Removes the whole duplicate GameObject at once so only the first manager is kept.
            DestroyImmediate(gameObject);
        }
    }


    public void SetAllPlay(bool play)
    {
        // Music layers are never added to _sounds, so this pauses or resumes one-shot sounds only.
        foreach (AudioObject ao in _sounds)
        {
            if (play) ao.Source.Play();
            else ao.Source.Pause();
        }
    }

    public void RemoveSound(AudioObject ao)
    {
        if (_sounds.Contains(ao)) _sounds.Remove(ao);
    }

    public AudioObject PlaySound(AudioClip clip, Vector3 pos)
    {
        return PlaySound(clip, pos, true);
    }

    public AudioObject PlaySound(AudioClip clip, Vector3 pos, bool destroy)
    {
        return PlaySound(clip, pos, STANDARD_MIN_RANGE, STANDARD_MAX_RANGE, destroy, true);
    }

    public AudioObject PlaySound(AudioClip clip, Vector3 pos, float min, float max)
    {
        return PlaySound(clip, pos, min, max, true, true);
    }

    public AudioObject PlaySound(AudioClip clip, Vector3 pos, float min, float max, bool destroy)
    {
        return PlaySound(clip, pos, min, max, destroy, true);
    }
 
    /// <summary>
    /// The shorter overloads default to a range of 5 to 30, self-destruction on, and tracking on.
    /// Linear rolloff gives full volume within min and silence at max. SetVolume runs after Play so
    /// the category and global multipliers are applied.
    /// </summary>
    public AudioObject PlaySound(AudioClip clip, Vector3 pos, float min, float max, bool destroy, bool sound)
    {
        GameObject go = new GameObject();
        AudioObject obj = go.AddComponent<AudioObject>();
        obj.SetSource(go.AddComponent<AudioSource>());

        // With sound false the object is not tracked, so SetAllPlay leaves it alone.
        if (sound) _sounds.Add(obj);
        obj._destroyAutomatically = destroy;
        go.transform.position = pos;
        go.name = "Audio";

        obj.Source.clip = clip;
        obj.Source.minDistance = min;
        obj.Source.maxDistance = max;
        obj.Source.rolloffMode = AudioRolloffMode.Linear;
        obj.Source.Play();
        obj.SetVolume(1f);
        return obj;
    }
 
    /// <summary>
    /// Any earlier old set stops at once, and the set that was playing fades out by each track's
    /// _fadeOut.
    /// </summary>
    public void StopMusic()
    {
        ClearOldMusic();
        _oldTracks = _currentTracks;
        _currentTracks = new Track[0];
    }

    /// <summary>
    /// The array must hold at least one track because index 0 is switched on; other layers stay
    /// silent until SetMusicLayerActive. The given Track objects are stored and changed in place.
    /// </summary>
    public void PlayMusic(Track[] tracks)
    {
        ClearOldMusic();
        _oldTracks = _currentTracks;
        _currentTracks = tracks;
        _currentTracks[0]._playing = true;
 
        for (int i = 0; i < _currentTracks.Length; i++)
        {
            GameObject go = new GameObject();
            go.name = "Music";
            _currentTracks[i]._ao = go.AddComponent<AudioObject>();
            _currentTracks[i]._ao._destroyAutomatically = false;
            _currentTracks[i]._ao.SetMusic();
            _currentTracks[i]._ao.SetSource(go.AddComponent<AudioSource>());
            _currentTracks[i]._ao.Source.clip = _currentTracks[i]._clip;
            _currentTracks[i]._ao.Source.loop = true;
            _currentTracks[i]._ao.Source.Play();
            // A layer with a fade-in starts silent and Update raises it; without one it starts at
            // full level.
            _currentTracks[i]._ao.SetVolume(_currentTracks[i]._fadeIn == 0 ? 1 : 0);
        }
    }

    public void SetMusicLayerActive(int i, bool a)
    {
        _currentTracks[i]._playing = a;
    }

    private float _fadeOutGlobal = -1;

    /// <summary>
    /// f is the time in seconds for the global volume to go from 1 to 0. A value of 0 mutes at
    /// once, and a negative value lets the volume recover.
    /// </summary>
    public void FadeOut(float f)
    {
        _fadeOutGlobal = f;
    }

    void Update()
    {
        if (_fadeOutGlobal > 0)
        {
            // For example, with f set to 2 the volume drops by 0.5 each second.
            _globalVolume = Mathf.Max(_globalVolume - Time.deltaTime / _fadeOutGlobal, 0);
        }
        else
        {
            if (_fadeOutGlobal == 0)
            {
                _globalVolume = 0;
            }
            else
            {
                _globalVolume = Mathf.MoveTowards(_globalVolume, 1, Time.deltaTime);
            }
        }
 
        if (_oldTracks != null && _oldTracks.Length > 0)
        {
            for (int i = 0; i < _oldTracks.Length; i++)
            {
                if (_oldTracks[i]._ao.Source == null) continue;
                if (_oldTracks[i]._fadeOut > 0)
                {
                    // The volume falls by 1/_fadeOut per second; with _fadeOut 2 a full track
                    // takes two seconds and is destroyed once it reaches 0.
                    _oldTracks[i]._ao.SetVolume(Mathf.MoveTowards(_oldTracks[i]._ao.Volume, 0, Time.deltaTime / _oldTracks[i]._fadeOut));
 
                    if (_oldTracks[i]._ao.Volume == 0)
                    {
                        Destroy(_oldTracks[i]._ao.gameObject);
                    }
                }
                else
                {
                    // Tracks without a fade-out are destroyed on the first frame after they are
                    // retired.
                    Destroy(_oldTracks[i]._ao.gameObject);
                }
            }
        }
 
        if (_currentTracks != null && _currentTracks.Length > 0)
        {
            for (int i = 0; i < _currentTracks.Length; i++)
            {
                if (_currentTracks[i]._fadeIn > 0)
                {
                    // For example, with _fadeIn 4 a layer takes four seconds to go from 0 to 1,
                    // and the same time to drop back once it is switched off.
                    _currentTracks[i]._ao.SetVolume(Mathf.MoveTowards(_currentTracks[i]._ao.Volume, _currentTracks[i]._playing ? 1 : 0, Time.deltaTime / _currentTracks[i]._fadeIn));
                }
                else
                {
                    _currentTracks[i]._ao.SetVolume(_currentTracks[i]._playing ? 1 : 0);
                }
            }
        }
    }

    /// <summary>
    /// Stops each old layer and hands its removal to AudioObject.Update, which destroys an object
    /// once its source is no longer playing.
    /// </summary>
    void ClearOldMusic()
    {
        for (int i = 0; i < _oldTracks.Length; i++)
        {
            if (_oldTracks[i]._ao == null) continue;
            _oldTracks[i]._ao.Source.Stop();
            _oldTracks[i]._ao._destroyAutomatically = true;
        }
    }
}
