/*
 * Plays a looping clip whose volume follows how deep the player is inside the Area on the same
 * object.
 */
using UnityEngine;

[AddComponentMenu("Audio/Area/Additive")]
public class AudioAdditive : MonoBehaviour
{
	private PlayerPhysics _player;
	private Area _area;
	private AudioObject _audioObject;
	
	public AudioClip _clip;
	public bool _restartOnEnter;
	public float _fadeDistance = 5.0f;
	public float _volumeModifier = 1.0f;
	public float _pitchModifer = 1.0f;
	
	void Start()
	{
		_player = PlayerPhysics.Get;
		_area = GetComponent<Area>();
		
		// The sound is removed from the manager's list and kept from destroying itself, so only
		// this component controls it; it starts paused and silent.
		try
		{
			_audioObject = AudioManager.Get.PlaySound(_clip, transform.position, false);
			AudioManager.Get.RemoveSound(_audioObject);
			_audioObject._destroyAutomatically = false;
			_audioObject.Source.Pause();
			_audioObject.SetVolume(0);
			_audioObject.Source.pitch = _pitchModifer;
			_audioObject.Source.loop = true;
		}
		catch (System.Exception e)
		{
			Debug.Log(e);
		}
	}
	
	void Update()
	{
		// CHANGE VOLUME
		if (_player != null && _clip != null && _area != null && _audioObject != null)
		{
			// Volume scales with depth over _fadeDistance, so a depth of 2.5 with a fade of 5
			// gives 0.5; the Max avoids division by zero.
			float i = Mathf.Clamp01(_area.GetDepth(_player.transform.position) / Mathf.Max(_fadeDistance, float.Epsilon));
			if (i > 0.0f)
			{
				if (!_audioObject.Source.isPlaying)
				{
					_audioObject.Source.Play();
				}
				_audioObject.SetVolume(_volumeModifier * i);
				if (ShelterGizmos.DisplayGizmos())
				{
				}
			}
			else
			{
				_audioObject.SetVolume(0);
				if (_restartOnEnter)
				{
					// Stopping rewinds the clip, so it plays from the beginning on the next entry.
					_audioObject.Source.Stop();
				}
			}
		}
	}
}
