/*
 * Plays a random clip from a set while avoiding an immediate repeat and overlap. Setup fills a
 * pool with every clip index, and must run first or nothing plays. PlaySound draws an index, holds
 * back the previous pick for one draw, and blocks new plays until the current clip's length has
 * passed.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SoundFamily {

	public AudioClip[] _clips;
	public FamilyType _type;

	[HideInInspector]public AudioObject _lastAudio;
	
	/// <summary>
	/// -1 means nothing has played yet.
	/// </summary>
	[HideInInspector]public int _lastPlayed = -1;
	[HideInInspector]public List<int> _random = new List<int>();
	private float _lastTime = 0.0f;
	
	private float _pitch = 1.0f;
	private float _volume = 1.0f;
	
	public void Setup () {
		Setup(1.0f, 1.0f);
	}
	
	//Setup
	public void Setup (float p, float v) {
		_pitch = p;
		_volume = v;
		for (int i = 0; i < _clips.Length; i++) {
			_random.Add(i);
		}
	}
	
	// Stop Sound
	public void StopSound () {
		if (_lastAudio != null) {
			_lastAudio.Source.Stop();
		}
	}

	// Play a Sound
	public void PlaySound (Vector3 p) {
		if (Time.time < _lastTime) {
			return;
		}
		// With 3 clips the pool starts as {0,1,2}. Drawing 1 leaves {0,2}. Drawing 0 next adds 1
		// back, giving {2,1}. With a single clip, the empty pool gets the last pick back, so that
		// clip repeats.
		int lastplayed = _lastPlayed;
		if (_random.Count == 0) {
			if (lastplayed == -1) {
				return;
			}
			_random.Add(lastplayed);
			lastplayed = -1;
		}
		int next = Random.Range(0, _random.Count);
		_lastPlayed = _random[next];
		_random.RemoveAt(next);
		_lastTime = Time.time + _clips[_lastPlayed].length;

		if (lastplayed != -1) {
			_random.Add(lastplayed);
		}
		// Playback failures are logged, so a bad clip does not break the caller.
		try {
			_lastAudio = AudioManager.Get.PlaySound(_clips[_lastPlayed], p, 5.0f * _volume, 30.0f * _volume, true);
			_lastAudio.Source.pitch = _pitch;
			_lastAudio.SetVolume(_volume);
		} catch (System.Exception e) {
			Debug.Log(e);
		}
	}
	
	
	public enum FamilyType {
		WALKFRONT,
		WALKBACK,
		RUNFRONT,
		RUNBACK,
		SNEAK,
		STOP,
		BASH
	}
}
