using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A set of clips drawn at random, never the same clip twice in a row, played at a transform and
/// following it. Serializable so the clips can be set in the inspector.
/// </summary>
[System.Serializable]
public class SoundContainer
{
	#region PUBLIC_FIELDS
	public AudioClip[] _clips;
	#endregion

	#region PRIVATE_FIELDS
	private AudioObject _audio;
	private int _lastPlayed = -1;
	private bool _looping;
	private bool _playing;
	#endregion

	public void Setup()
	{
		// Empty inspector slots are left out of the draw.
		List<AudioClip> clips = new List<AudioClip>();
		if (_clips != null)
		{
			foreach (AudioClip c in _clips)
			{
				if (c != null) clips.Add(c);
			}
		}
		_clips = clips.ToArray();
		_lastPlayed = -1;
	}

	/// <summary>
	/// A looping sound plays until StopSound; also applied to the sound already playing.
	/// </summary>
	public void SetLooping(bool l)
	{
		_looping = l;
		if (_audio != null) _audio.Source.loop = l;
	}

	/// <summary>
	/// While true, Update plays the clips one after another; false lets the current clip end.
	/// </summary>
	public void SetPlaying(bool p)
	{
		_playing = p;
	}

	private bool IsPlaying()
	{
		// A finished sound destroys itself, and a destroyed AudioObject compares equal to null.
		return _audio != null && _audio.Source.isPlaying;
	}

	/// <summary>
	/// Refused while the last clip still plays, since some sounds (DARKNESS_TIMER, TALL_GRASS) are
	/// asked for every frame.
	/// </summary>
	public void PlaySound(Transform t)
	{
		if (IsPlaying() || _clips == null || _clips.Length == 0 || AudioManager.Get == null) return;

		int next = 0;
		if (_clips.Length > 1)
		{
			// Draws among the clips other than the last one played, then skips over its index.
			next = Random.Range(0, _lastPlayed < 0 ? _clips.Length : _clips.Length - 1);
			if (_lastPlayed >= 0 && next >= _lastPlayed) next++;
		}
		_lastPlayed = next;

		_audio = AudioManager.Get.PlaySound(_clips[next], t.position);
		_audio.Source.loop = _looping;
		_audio.SetParent(t);
	}

	public void StopSound()
	{
		if (_audio != null) _audio.Source.Stop();
	}

	/// <summary>
	/// Fades the playing sound to silence over t seconds; it stops once silent.
	/// </summary>
	public void FadeOut(float t)
	{
		if (_audio != null) _audio.FadeOut(t);
	}

	/// <summary>
	/// Ends a fade and brings the playing sound back to full volume.
	/// </summary>
	public void StopFadeOut()
	{
		if (_audio == null) return;
		// A negative fade time is AudioObject's "no fade".
		_audio.FadeOut(-1f);
		_audio.SetVolume(1f);
	}

	public void Update(float dt, Transform t)
	{
		// PlaySound refuses while a clip plays, so the next clip starts once the last one ends.
		if (_playing) PlaySound(t);
	}
}
