/*
 * Handles a scene-exit trigger volume: it fades to the level named in _loadLevel once the player
 * arrives, in one of two ways. In the normal mode, the OnTriggerEnter and OnTriggerExit handlers
 * keep _children listing the PlayerChild colliders inside the volume. OnTriggerStay loads only
 * when every child of the player is either starving or in that list. In the log-crash mode, the
 * first player contact starts a scripted sequence in LogCrash instead. That sequence stages the
 * children and camera, plays the held animation, particles and sound, and loads when it ends.
 * _triggered ensures the level load is started once.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LevelTrigger : MonoBehaviour
{
	public enum Type
	{
		NORMAL,
		LOG_CRASH
	}

	public string _loadLevel;
	public LevelTrigger.Type _type;

	public Transform _logCamPos;
	public Transform[] _logKidsPos;
	public Animation _animation;
	public AudioClip _animationSound;
	public ParticleSystem[] _particles;

	private List<PlayerChild> _children = new List<PlayerChild>();

	private bool _triggered = false;

	private void Awake()
	{
		// Speed 0 holds the animation on its first frame until LogCrash sets the speed to 1.
		if(_animation)
		{
			_animation[_animation.clip.name].speed = 0.0f;
		}
	}

	private void TriggerLoad()
	{
		// The fade is started before this object is destroyed; _triggered blocks any repeat while
		// the object still exists.
		SaveManager.Get.FadeToLevel(_loadLevel);
		Destroy(gameObject);
	}

	private void OnTriggerStay(Collider c)
	{
		// Only the player body with PlayerPhysics can fire the trigger; child colliders are
		// counted separately in OnTriggerEnter.
		if(_triggered ||  c.tag != "Player" || !c.GetComponent<PlayerPhysics>())
			return;

		if(_type == Type.LOG_CRASH)
		{
			_triggered = true;
			StartCoroutine(LogCrash());
			return;
		}

		PlayerPhysics pp = c.GetComponent<PlayerPhysics>();

		// Any child that is neither starving nor inside the volume keeps the trigger waiting; it
		// is checked again on the next stay event.
		foreach(PlayerChild pc in pp.Children)
		{
			if(!pc.IsStarving() && !_children.Contains(pc))
			{
				return;
			}
		}

		_triggered = true;

		if(_type == Type.NORMAL)
		{
			TriggerLoad();
		}
	}

	private void OnTriggerEnter(Collider c)
	{
		if(c.tag != "Player" || !c.GetComponent<PlayerChild>())
			return;
		_children.Add(c.GetComponent<PlayerChild>());
	}

	private void OnTriggerExit(Collider c)
	{
		if(c.tag != "Player" || !c.GetComponent<PlayerChild>())
			return;
		_children.Remove(c.GetComponent<PlayerChild>());
	}

	private IEnumerator LogCrash()
	{
		PlayerPhysics pp = PlayerPhysics.Get;

		pp.SetState(PlayerPhysics.PlayerState.FREEZE);
		
		// Children are matched to _logKidsPos by their index in pp.Children, so _logKidsPos needs
		// at least as many entries as there are children, even though starving ones are skipped.
		for(int i = 0; i < pp.Children.Count; i++)
		{
			if(pp.Children[i].IsStarving())
				continue;
			pp.Children[i].transform.position = _logKidsPos[i].position;
			pp.Children[i].RayToGround();
			pp.Children[i].SetDirection(_logKidsPos[i].forward);
			pp.Children[i].SetDesaturate(false);
		}

		pp.Cam.transform.position = _logCamPos.position;
		pp.Cam.transform.rotation = _logCamPos.rotation;
		pp.Cam.LockCamera();

		AudioManager.Get.PlaySound(_animationSound, _animation.transform.position, 10.0f, 60.0f);

		// The 3.5 s wait is scaled game time.
		yield return new WaitForSeconds(3.5f);

		pp.Cam.AddShake(Shake.ShakeType.LOG_FALL);

		for(int i = 0; i < pp.Children.Count; i++)
		{
			if(pp.Children[i].IsStarving())
				continue;
			// The same starving children are skipped as in the staging loop, so only the staged
			// ones are hidden.
			pp.Children[i].gameObject.SetActiveRecursively(false);
		}

		pp.gameObject.SetActiveRecursively(false);

		_animation[_animation.clip.name].speed = 1.0f;

		foreach(ParticleSystem ps in _particles)
		{
			ps.Play();
		}

		yield return new WaitForSeconds(3.0f);

		TriggerLoad();
	}
}
