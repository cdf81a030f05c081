/*
 * Plays its clip as a looping positional sound and parents the sound object here so the sound
 * follows this transform.
 */
using UnityEngine;

public class PlayLoopingSound : MonoBehaviour {

	public AudioClip _clip;
	public float _minDistance = 5f;
	public float _maxDistance = 30f;

	void Start () {

		AudioObject ao = AudioManager.Get.PlaySound(_clip, transform.position, _minDistance, _maxDistance);
		ao.audio.loop = true;
		ao.SetParent(transform);
	}
}
