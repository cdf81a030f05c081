/*
 * Wraps one AudioSource and keeps an unscaled volume. Each frame it writes the source volume as
 * that value times the music or sound multiplier and AudioManager.GlobalVolume, so settings
 * changes and global fades take effect on live sounds. It can also fade itself out, follow a
 * parent transform, and destroy itself when playback ends.
 */
using UnityEngine;
 
public class AudioObject : MonoBehaviour
{
    private AudioSource _source;
 
    private Transform _parent;
    private bool _music;
    public bool _destroyAutomatically = true;

    /// <summary>
    /// The caller's level before scaling; the AudioSource holds the scaled result.
    /// </summary>
    private float _volume = 1;
    public float Volume { get { return _volume; } }

    private float _fadeOutTime = -1;

    public AudioSource Source { get { return _source; } }
 
    public void SetMusic()
    {
        _music = true;
    }
 
    public void SetSource(AudioSource aSource)
    {
        _source = aSource;
        // The source's current volume becomes the starting unscaled level.
        _volume = _source.volume;
    }
 
    void Start()
    {
        if (_source == null)
            _source = audio;
    }
 
    public void SetParent(Transform t)
    {
        _parent = t;
    }

    public void SetVolume(float v)
    {
        _volume = v;

        // For example, v 0.5 with SOUND_VOLUME 0.8 and a global volume of 1 gives a source volume
        // of 0.4.
        _source.volume = v * (_music ? AudioManager.MUSIC_VOLUME : AudioManager.SOUND_VOLUME) * AudioManager.GlobalVolume;
    }

    /// <summary>
    /// f is the time in seconds from 1 to 0, and 0 silences at once; the initial -1 means no fade.
    /// </summary>
    public void FadeOut(float f)
    {
        _fadeOutTime = f;
    }

    void Update()
    {
        if (_fadeOutTime >= 0 && !MenuBase.Paused)
        {
            if (_fadeOutTime > 0)
            {
                SetVolume(Mathf.MoveTowards(_volume, 0, Time.deltaTime / _fadeOutTime));
            }
            else
            {
                SetVolume(0);
            }

            if (_volume == 0)
            {
                // Stopping at silence lets the destroy check below remove a self-destroying
                // object.
                _source.Stop();
            }
        }

        // Nothing is destroyed while the menu is paused, even though the source is not playing
        // then.
        if (_destroyAutomatically && !_source.isPlaying && !MenuBase.Paused)
        {
            Destroy(gameObject);

            if (!_music) AudioManager.Get.RemoveSound(this);
        }
        else
        {
            // Reapplied every frame so changes to the volume multipliers reach sounds already
            // playing.
            SetVolume(_volume);
        }
    }
 
    void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so the position follows where the parent ended
        // up this frame.
        if (!_parent)
        {
            return;
        }
        transform.position = _parent.position;
    }
}
