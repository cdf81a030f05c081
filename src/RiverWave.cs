/*
 * Moves a wave along a Catmull-Rom spline built from the children of _splineHolder and tests the
 * player and its children against a box around _hitBox. Update advances _progress in proportion to
 * the spline length and _movementSpeed, waits _resetTime at the end, then restarts and clears its
 * hit records. SetActive fades the wave in or out over ACTIVATION_TIME by sinking it and lowering
 * its looping sound. Each child is hit at most once per pass. When fewer children are inside than
 * were hit, KillSmallest kills the smallest one that isn't Safe.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RiverWave : MonoBehaviour {

	const float TURN_SPEED = 2.5f;
	const float WIDTH = 30f;
	const float HEIGHT = 5.5f;
	const float DEPTH = 24f;
	const float INACTIVE_OFFSET = 25f;
	const float ACTIVATION_TIME = 10f;
	public bool _doesCollide = true;
	public Transform _splineHolder;
	public Transform[] _waves;
	public Transform _hitBox;

	public float _movementSpeed = 30;
	public float _resetTime = 5;

	/// <summary>
	/// Children already hit in this pass, so HitByWave fires once for each.
	/// </summary>
	List<PlayerChild> _hitChildren = new List<PlayerChild>();

	bool _active = true;
	/// <summary>
	/// Fade factor from 0 (sunk and silent) to 1 (fully raised).
	/// </summary>
	float _activeTimer = 1;
	/// <summary>
	/// Set once KillSmallest runs; it stops collision checks until the next reset.
	/// </summary>
	bool _childHit = false;

	CatmullRomSpline _spline;
	
	public float _progress = 0;
	float _resetTimer = 0;

	bool _playerHit = false;

	public AudioClip _sound;
	AudioObject _ao;
	public AudioClip _kill;

	void Start() {
		_spline = new CatmullRomSpline();

		// Ordering by name makes the spline follow the children's names, not their hierarchy
		// order.
		foreach (Transform t in _splineHolder.Cast<Transform>().OrderBy(t => t.name)) {
			_spline.Add(t.position);
		}

		_spline.Build(false);

		SetPosition();

		if (_doesCollide) {
			_ao = AudioManager.Get.PlaySound(_sound, transform.position, 15, 100);
			_ao.SetParent(transform);
			_ao.audio.loop = true;
		}
	}

	public void SetActive(bool a) {
		_active = a;
	}

	void Update () {

		if (MenuBase.Paused) return;

		// Moves by 1/ACTIVATION_TIME per second, so a full fade takes 10 seconds.
		_activeTimer = Mathf.MoveTowards(_activeTimer, _active ? 1 : 0, Time.deltaTime / ACTIVATION_TIME);
		if (_ao != null && _progress < 1f) {
			_ao.SetVolume(_activeTimer);
		}

		// An inactive wave that has fully faded stops here, which freezes its progress and
		// position.
		if (!_active && _activeTimer == 0) {
			return;
		}

		// Advances by 0.0001*length*_movementSpeed per second; for example, a length of 500 at
		// speed 30 gives 1.5 per second.
		_progress = Mathf.Clamp01(_progress + Time.deltaTime * _spline.GetLength()*0.0001f*_movementSpeed);

		// At the end, the sound fades linearly to silence over _resetTime before the pass
		// restarts.
		if (_progress == 1) {
			_resetTimer += Time.deltaTime;
			if (_ao != null) {
				_ao.SetVolume(1 - _resetTimer/_resetTime);
			}
		}
		if (_resetTimer >= _resetTime) {
			if (_ao != null) {
				_ao.SetVolume(1);
			}
			_progress = _resetTimer = 0;
			
			_childHit = false;
			_playerHit = false;
			_hitChildren.Clear();
		}

		SetPosition();

		if (_childHit || !_doesCollide) return;

		int numHit = 0;

		if (!_playerHit) {
			// The player is hit when it enters the box; after that, _playerHit skips further
			// checks until the reset.
			bool collide = CheckPosition(PlayerPhysics.Get.transform.position);
			if (collide && !_playerHit) {
				PlayerPhysics.Get.HitByWave(transform.forward);
			}
			_playerHit = collide;
		}

		foreach (PlayerChild c in PlayerPhysics.Get.Children) {
			bool collide = CheckPosition(c.transform.position);

			if (!_hitChildren.Contains(c) && collide) {
				_hitChildren.Add(c);
				c.HitByWave(transform.forward);
			}

			if (collide) {
				numHit++;
			}
		}

		// A previously hit child is no longer inside the box, which triggers a kill.
		if (numHit < _hitChildren.Count) {
			KillSmallest();
		}

	}

	void SetPosition() {
		// Capped at 0.99, so the wave holds that pose while the reset timer runs.
		float p = Mathf.Clamp(_progress, 0f, 0.99f);
		Vector3 pos, dir;
		_spline.Evaluate(p, out pos, out dir);

		// Sinks by up to INACTIVE_OFFSET units as _activeTimer drops toward 0.
		pos -= Vector3.up * (1f-_activeTimer) * INACTIVE_OFFSET;

		transform.position = pos;
		transform.LookAt(transform.position + dir, Vector3.up);

		_waves[0].position = pos - Vector3.up * 6f;
		Quaternion lastRot = _waves[0].rotation;
		_waves[0].LookAt(_waves[0].position + dir, Vector3.up);
		// A slerp by deltaTime*TURN_SPEED eases the turn toward the spline direction instead of
		// snapping.
		_waves[0].rotation = Quaternion.Slerp(lastRot, _waves[0].rotation, Time.deltaTime * TURN_SPEED);

		for (int i = 1; i < _waves.Length; ++i) {
			// Each trailing wave samples 7.5*i length units further back along the spline, clamped
			// at its start.
			float offset = Mathf.Clamp01(p - (7.5f*i) / _spline.GetLength());
			Vector3 offsetPos, offsetDir;
			_spline.Evaluate(offset, out offsetPos, out offsetDir);

			offsetPos -= Vector3.up * (1f-_activeTimer) * INACTIVE_OFFSET;

			lastRot =_waves[i].rotation;
			_waves[i].LookAt(_waves[i].position + offsetDir, Vector3.up);
			_waves[i].rotation = Quaternion.Slerp(lastRot, _waves[i].rotation, Time.deltaTime * TURN_SPEED);
			_waves[i].position = offsetPos + _waves[i].forward * 7.5f * (float)0.25f - Vector3.up * 6f;
		}
	}

	void KillSmallest() {
		float minSize = Mathf.Infinity;
		PlayerChild minChild = null;

		foreach (PlayerChild pc in _hitChildren) {
			// Safe children are skipped, and on ties the first one found is kept.
			if (pc.Size < minSize && !pc.Safe) {
				minSize = pc.Size;
				minChild = pc;
			}
		}

		bool killed = false;
		if (minChild != null) {
			killed = true;
			AudioManager.Get.PlaySound(_kill, minChild.transform.position, 5f, WIDTH);
			minChild.Kill();
		}

		_hitChildren.Clear();
		_childHit = true;

		if (!killed) return;

		// Only an actual kill disables every RiverWave under this wave's parent, this one
		// included.
		RiverWave[] rws = transform.parent.GetComponentsInChildren<RiverWave>();

		foreach (var rw in rws) {
			rw.SetActive(false);
		}
	}

	bool CheckPosition(Vector3 pos) {
		// The test runs in _hitBox local space, so the WIDTH x HEIGHT x DEPTH box follows its
		// position, rotation and scale.
		Vector3 localPos = _hitBox.InverseTransformPoint(pos);
		Vector3 newPos2 = _hitBox.TransformPoint(localPos);
		
		bool shouldCollide = (Mathf.Abs(localPos.x) <= WIDTH*0.5f && 
			                  Mathf.Abs(localPos.y) <= HEIGHT*0.5f && 
		                      Mathf.Abs(localPos.z) <= DEPTH*0.5f);
		
		Debug.DrawLine(newPos2, newPos2 + Vector3.up*5f, shouldCollide ? Color.red : Color.magenta);
		
		return shouldCollide;
	}

	void OnDrawGizmos() {
		if (!_doesCollide || _hitBox == null) return;

		Gizmos.color = Color.blue;
		Gizmos.matrix = Matrix4x4.TRS(_hitBox.position, transform.rotation, new Vector3(WIDTH, HEIGHT, DEPTH));
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
	}
}
