/*
 * Models a food item that children pick up, carry and eat over several calls, and large living
 * prey that a group must eat together. Start sets the initial state from FoodType: hanging or
 * buried food not set to start active stays kinematic and inactive until Pickup or DropFromTree,
 * and living types disable the component until something re-enables it. Pickup parents the item to
 * a carrier and records the shrunk scale that Eat then lerps toward zero during the last
 * SCALE_TIME of its countdown. Large prey instead collects children through AddChild, sinks under
 * EatLarge, and shares its amount when the timer runs out.
 */
using UnityEngine;
using System.Collections.Generic;

public class Food : MonoBehaviour {
	private const float EAT_TIME = 3;
	private const float SCALE_TIME = 0.75f;
	private const float SINK = 0.5f;
	
	public FoodType _type;
	public float _startAmount = 1;
	public bool _startActive;
	public AudioClip[] _biteClips;
	
	public AudioClip _collisionSound;
	public AudioClip _releaseSound;
	public AudioClip _eatSound;
	private AudioObject _collideObject;
	
	public Transform _eatParticlePrefab;
	public Transform _finishParticlePrefab;
	public Transform _pullParticlePrefab;
	public Transform _fallPrefab;
	
	
	public Vector3 _offset = new Vector3(-0.2f, 0, 0);
	public Vector3 _rotation = new Vector3(90, 90, 180);
	private ParticleSystem _eatParticles;
	
	private AudioObject _eatObject;
	
	private Vector3 _startPos = Vector3.zero;
	
	private Vector3 _scale;
	/// <summary>
	/// Remaining eating time; starts at EAT_TIME, or 15 for ALIVE_LARGE once Start multiplies it by
	/// 5.
	/// </summary>
	private float _timer = EAT_TIME;
	private bool _active = true;
	private bool _pulled;
	private PlayerChild _currentChild;
	private bool _hasShrunk;
	/// <summary>
	/// Created only for ALIVE_LARGE in Start, so AddChild and EatLarge rely on that type.
	/// </summary>
	private List<PlayerChild> _taggedChildren;
	
	public bool Active {
		get { return _active; }
	}
	
	public bool IsFree {
		get { return _currentChild == null && _active; }
	}
	
	public bool BeingEaten {
		get { return _currentChild != null; }
	}
	
	public bool CanPickup {
		get { return _type != FoodType.ALIVE_LARGE; }
	}
	
	private void Awake() {
		FixRigidbody();
	}
	
	public void FixRigidbody() {
		if (rigidbody) {
			rigidbody.angularDrag = 10;
		}
	}
	
	private void Start () {
		if (_type == FoodType.HANGING && !_startActive) {
			_active = false;
			rigidbody.isKinematic = true;
		}
		else if (_type == FoodType.BURRIED && !_startActive) {
			_active = false;
			rigidbody.isKinematic = true;
		}
		else if (_type == FoodType.ALIVE_LARGE) {
			_taggedChildren = new List<PlayerChild>();
			_timer *= 5;
			
			enabled = false;
		} else if (_type == FoodType.ALIVE) {
			enabled = false;
		}
		
		if (_startActive) {
			_pulled = true;
		}
 	}
	
	public Food SetChild(PlayerChild child) {
		// Large prey tracks its eaters in _taggedChildren instead, so it never reports BeingEaten.
		if (_type != FoodType.ALIVE_LARGE) {
			_currentChild = child;
		}
		
		return this;
	}
	
	public void RemoveChild(PlayerChild child) {
		if (_currentChild == child) {
			_currentChild = null;
		}
		
		if (_taggedChildren != null && _taggedChildren.Contains(child)) {
			_taggedChildren.Remove(child);
			// When the last eater leaves, the sink is undone and the timer rewinds to its full
			// large value of 15, so eating restarts from scratch.
			if (_taggedChildren.Count == 0) { // we're done
				StopParticles();
				if (_startPos != Vector3.zero) {
					transform.position = _startPos;
				}
				_timer = 15;
				_startPos = Vector3.zero;
			}
		}
	}
	
	public void SpawnParticles() {
		SpawnParticles(true);
	}
	
	public void SpawnParticles(bool mouth) {
		if (_finishParticlePrefab != null) {
			Transform t = (Transform)Instantiate(_finishParticlePrefab, mouth ? transform.parent.position : transform.position, Quaternion.identity);
			t.transform.parent = mouth ? transform.parent : transform;
			t.gameObject.AddComponent<ParticleDestroyer>();
		}
	}
	
	public bool Eat(float a, ref float size) {	
		_timer -= a;
		// In the last SCALE_TIME seconds the item shrinks with t = _timer / 0.75, so at _timer
		// 0.375 it is half of _scale; the first such frame, still at full _scale, spawns the
		// finish particles.
		if (_timer <= SCALE_TIME) {
			if (transform.localScale == _scale) {
				SpawnParticles();
			}
			
			Vector3 missingZ = _offset;
			missingZ.z = 0;
			transform.localScale = Vector3.Lerp(Vector3.zero, _scale, _timer / SCALE_TIME);
			transform.localPosition = Vector3.Lerp(missingZ, _offset, _timer / SCALE_TIME);
		}
		if (_timer <= 0) {
			StopParticles();
			size += _startAmount;
			Destroy(gameObject);
			return true;
		}
		return false;
	}
	
	public bool EatLarge(int childCount) {		
		if (_taggedChildren.Count < childCount) return false;
		
		// _startPos stays zero until sinking begins, so this setup runs on the first qualifying
		// call only; it removes physics and the Fox component so the body can be moved directly.
		if (_startPos == Vector3.zero) {
			if (_eatSound) {
				_eatObject = AudioManager.Get.PlaySound(_eatSound, transform.position);
			}
			StartParticles(false);
			_startPos = transform.position;
			if (rigidbody) {
				Destroy(rigidbody);
			}
			if (GetComponent<Fox>()) {
				Destroy(GetComponent<Fox>());
			}
		}
		
		_timer -= Time.deltaTime;
		// t = _timer / EAT_TIME is above 1 for the first 12 of 15 seconds and Lerp clamps it, so
		// the body sinks only over the last 3; at _timer 1.5 it sits 0.25 below start.
		transform.position = Vector3.Lerp(_startPos - Vector3.up * SINK, _startPos, _timer / EAT_TIME);
		
		if (_timer <= 0) {
			Destroy(gameObject);
			DestroyImmediate(collider);
			DestroyImmediate(this);
			// Each tagged child gets an equal share, e.g. 0.5 each for two children and a
			// _startAmount of 1.
			foreach (PlayerChild child in _taggedChildren) {
				child.Feed(_startAmount / _taggedChildren.Count);
				child.RecalculatePath();
			}
			return true;
		}
		return false;
	}
	
	public void AddChild(PlayerChild child) {
		if (!_taggedChildren.Contains(child)) {
			_taggedChildren.Add(child);
		}
	}
	
	public bool IsScaling() {
		return _timer <= SCALE_TIME;
	}
	
	public void Pickup(bool eat, Transform parent) {
		// Food that has started shrinking cannot be taken again.
		if (IsScaling()) return;
		rigidbody.isKinematic = false;
		rigidbody.detectCollisions = false;
		collider.enabled = false;
		rigidbody.useGravity = false;
		rigidbody.isKinematic = true;
		rigidbody.Sleep();
		
		transform.parent = parent;
		transform.localPosition = _offset;
		transform.localEulerAngles = _rotation;
		
		if (!eat) {
			StopParticles();
			_timer = EAT_TIME;
			if (_currentChild) {
				_currentChild.FoodReset();
			}
			_currentChild = null;
		} else {
			StartParticles();
			if (_eatSound) {
				if (_eatObject) {
					_eatObject.audio.Stop();
				}
				_eatObject = AudioManager.Get.PlaySound(_eatSound, transform.position);	
			}
		}
		
		// Pull particles appear once per buried item; Start marks start-active items as already
		// pulled.
		if (_type == FoodType.BURRIED && _pullParticlePrefab && !_pulled) {
			_pulled = true;
			Instantiate(_pullParticlePrefab, transform.position, _pullParticlePrefab.rotation);
		}
		
		_active = false;
		if (_biteClips != null && _biteClips.Length > 0) {
			AudioManager.Get.PlaySound(_biteClips[Random.Range(0, _biteClips.Length)], transform.position);
		}
		
		// Shrink only on the first pickup, then store the result as the baseline that Eat lerps
		// from and compares against.
		if (!_hasShrunk) {
			transform.localScale *= 0.75f;
			_hasShrunk = true;
		}
		
		_scale = transform.localScale;	
	}
	
	private void StopParticles() {
		if (_eatParticles) {
			// Stopping the loop lets existing particles finish before the system is handed to
			// ParticleDestroyer.
			_eatParticles.loop = false;
			_eatParticles.gameObject.AddComponent<ParticleDestroyer>();
		}
	}
	
	private void StartParticles() {
		StartParticles(true);
	}
	
	/// <summary>
	/// With mouth true the particles are placed at the parent's position, so the item must already
	/// be parented.
	/// </summary>
	private void StartParticles(bool mouth) {
		if (_eatParticlePrefab) {
			_eatParticles = ((Transform)Instantiate(_eatParticlePrefab, mouth ? transform.parent.position : transform.position, Quaternion.identity)).particleSystem;
			_eatParticles.transform.parent = mouth ? transform.parent : transform;
		}
	}
	
	public void Drop() {
		StopParticles();
		rigidbody.useGravity = true;
		rigidbody.detectCollisions = true;
		rigidbody.isKinematic = false;
		collider.enabled = true;
		_active = true;
	}
	
	public void DropFromTree() {
		transform.parent = null;
		_active = true;
		rigidbody.isKinematic = false;
		if (_releaseSound != null) {
			AudioManager.Get.PlaySound(_releaseSound, transform.position);
		}
	}
	
	private void OnCollisionEnter(Collision collision) {
		if (_collisionSound != null) {
			// Impacts of magnitude 3 or more play a sound at volume magnitude / 9, e.g. 4.5 gives
			// 0.5 and 9 or more gives full volume; a new sound plays only while _collideObject
			// compares as null.
			if (collision.impactForceSum.magnitude >= 3f && _collideObject == null) {
				_collideObject = AudioManager.Get.PlaySound(_collisionSound, transform.position);
				_collideObject.SetVolume(Mathf.Lerp(0, 1, collision.impactForceSum.magnitude / 9));
				if (_fallPrefab) {
					Instantiate(_fallPrefab, transform.position, Quaternion.identity);
				}
			}
		}
	}
	
	public enum FoodType {
		HANGING,
		BURRIED,
		ALIVE,
		ALIVE_LARGE,
		FOREST_LARGE
	}
}
