/*
 * Moves a frog along a looping list of path positions, hopping on two-segment Bezier arcs with
 * random waits between hops. When the player enters a detection sphere ahead of the frog, an exit
 * is chosen and a nav path to it is built. From then on the frog hops faster, with short waits,
 * along that path, and it is destroyed once it reaches the exit. Each landing computes the next
 * jump at once, so the wait only times the takeoff. During a wait, Update plays a jump wind-up and
 * sometimes puffs the cheeks. Kill turns the frog into a physics Food object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Frog : MonoBehaviour {

	private const float MIN_WAIT = 2.5f;
	private const float MAX_WAIT = 6.5f;
	private const float MIN_SCARED_WAIT = 0.35f;
	private const float MAX_SCARED_WAIT = 0.65f;
	private const float CHEEK_TIME = 0.15f;
	/// <summary>
	/// Gives a 1-in-100 chance per waiting frame, because the integer Random.Range excludes its
	/// upper bound.
	/// </summary>
	private const int CHEEK_ODDS = 100;
	/// <summary>
	/// Gives the fraction of the jump clip that is played as wind-up before the frog leaves the
	/// ground.
	/// </summary>
	private const float TAKEOFF = 0.2352941176470588f;
	private const float LANDING = 0.2647058823529412f;
	private const float MOVEMENT = 0.5f;
	
	public bool _active = true;
	
	public AnimalPath _path;
	
	public float _playerDistance = 20.0f;
	public float _playerSneakDistance = 10.0f;
	public float _viewOffset = 0.25f;
	public float _viewOffsetSneak = 0.25f;
	
	public Transform[] _exitPoints;
	/// <summary>
	/// This stays null until the player is spotted. Once it is set, the frog is fleeing: hops are
	/// faster and waits shorter, landings follow the nav path, and player checks stop.
	/// </summary>
	Transform _exit;
	
	public AudioClip _jumpClip;
	public AudioClip _landClip;
	public AudioClip _killClip;
	public AudioClip _escapeClip;
	public AudioClip[] _cheekClips;
	
	public Transform[] _cheeks;
	
	bool _animatingCheeks = false;
	float _cheekTimer = 0.0f;
	
	Transform _graphics;
	Transform _playerCollision;
	
	int _currentNode = 0;
	List<NavNode> _currentPath;

	float _waitTimer = 0.0f;
	bool _jumping = false;
	bool _dead = false;

	QuadraticBezierCurve _currentJumpCurve;
	float _currentJumpPos = 0.0f;
	Vector3 _jumpDir;

	/// <summary>
	/// Also reports true while the remaining wait is at or below TAKEOFF, which is just before the
	/// hop starts.
	/// </summary>
	public bool Jumping {
		get {
			return _jumping || _waitTimer <= TAKEOFF;
		}
	}

	/// <summary>
	/// _path._positions must not be empty. _exit is still null here, so the first jump follows the
	/// loop path.
	/// </summary>
	public void Start() {
		SetCheekSize(0.0f);
		_graphics = transform.Find("_graphics");
		_playerCollision = _graphics.Find ("_playerCollision");
		
		_graphics.animation["idle"].wrapMode = WrapMode.Loop;
		_graphics.animation["jump"].wrapMode = WrapMode.Loop;
		_graphics.animation["jump"].speed = 0.0f;
		
		transform.position = _path._positions[_currentNode];
		_jumpDir = transform.forward;
		
		_waitTimer = Random.Range(MIN_WAIT, MAX_WAIT);
		
		CalculateJump();
	}
	
	/// <summary>
	/// Picks the exit whose direction from the frog makes the smallest angle, in degrees, with the
	/// direction away from the player. For example, with the away direction pointing north, an exit
	/// at 45° wins over one at 90°. At least one exit point is needed, because _exit is
	/// dereferenced afterwards.
	/// </summary>
	void GetPath(Vector3 p) {
		// Find closest exit point that the player isn't between
		Vector3 playerDir = (transform.position - p).normalized;
		float closestAngle = Mathf.Infinity;
		foreach (Transform point in _exitPoints) {
			float dot = Vector3.Angle(playerDir, (point.position - transform.position).normalized);
			if (dot < closestAngle) {
				_exit = point;
				closestAngle = dot;
			}
		}

		// The path runs from the frog's position to the nav node nearest the chosen exit.
		_currentPath = NavManager.Get.GetNextPath(transform.position, NavManager.Get.GetClosestNode(_exit.position, false));
	}
	
	void CheckForPlayer() {
		PlayerPhysics player = PlayerPhysics.Get;
		// A hiding player is never detected. A sneaking player is tested against the smaller,
		// separate radius and offset.
		if (!player.Hiding && CheckPlayer(player.transform.position, player.IsSneaking() ? _playerSneakDistance : _playerDistance, player.IsSneaking() ? _viewOffsetSneak : _viewOffset)) {
			// Setting the wait to zero starts the hop on the next waiting frame. That hop still
			// uses the curve computed at the last landing, so the flight toward the exit begins
			// one hop later.
			_waitTimer = 0;
			GetPath(player.transform.position);
		}
	}
	/// <summary>
	/// Shifts the collision transform forward by radius × offset, measures the player's distance in
	/// its local space, and then restores it. With radius 20 and offset 0.25, the sphere's centre
	/// sits 5 units ahead. Distances are measured in local units, so the transform's scale affects
	/// them.
	/// </summary>
	bool CheckPlayer(Vector3 p, float radius, float offset) {
		Vector3 tempPos = _playerCollision.localPosition;
		_playerCollision.position += _playerCollision.forward * radius * offset;
		Vector3 dir = _playerCollision.InverseTransformPoint(p);
		float dist = dir.magnitude;
		// Restores the shifted position so the collision transform is left unchanged, since it is
		// also used by OnDrawGizmos.
		_playerCollision.localPosition = tempPos;
		return dist <= radius;
	}
	
	Vector3 GetExitLanding(float d, Vector3 p) {
		// Check whether we're closer to the exit
		float pToExit = Vector3.Distance(p, _currentPath[_currentPath.Count-1].transform.position);
		// When the frog is within one hop of the last path node, it lands exactly on that node.
		// CalculateJump relies on this exact position for its equality checks.
		if (pToExit <= d) {
			return _currentPath[_currentPath.Count-1].transform.position;
		}

		// Find line between frog and destination
		// Move intended destination along line
		// Find intended destination on terrain
		Vector3 destination = NavManager.GetPointOnPath(_currentPath, transform.position, _currentPath[_currentPath.Count-1].transform.position);
		p += Vector3.Normalize(destination - p) * d;
		
		int layerMask = 1 << LayerMask.NameToLayer ("Terrain");
		RaycastHit hitRay;
		// Snaps the landing to terrain with a 2-unit vertical linecast. If nothing is hit, the
		// unsnapped point is kept.
		if (Physics.Linecast(p + Vector3.up, p - Vector3.up, out hitRay, layerMask)) {
			p = hitRay.point;
		}
		return p;
	}
	
	/// <summary>
	/// Walks the looping path recursively. If the hop is longer than the distance left to the
	/// current node, the hop moves to that node, the rest is carried over and the node index wraps.
	/// For example, d = 6 with a node 4 away gives p = node and d = 2 toward the next node.
	/// </summary>
	Vector3 GetLanding(float d, Vector3 p) {
		float pToEnd = Vector3.Distance(p, _path._positions[_currentNode]);
		if (d > pToEnd) {
			p = _path._positions[_currentNode];
			d = d - pToEnd;
			_currentNode = (_currentNode + 1) % _path._positions.Length;
			return GetLanding(d, p);
		}

		p += Vector3.Normalize(_path._positions[_currentNode] - p) * d;
		
		int layerMask = 1 << LayerMask.NameToLayer ("Terrain");
		RaycastHit hitRay;
		if (Physics.Linecast(p + Vector3.up, p - Vector3.up, out hitRay, layerMask)) {
			p = hitRay.point;
		}
		return p;
	}
	
	void CalculateJump() {
		// The random height also serves as the horizontal hop distance. It ranges from 5 to 6 when
		// fleeing and from 5 to 7 otherwise.
		float height = Random.Range(_exit ? 5.0f : 5.0f, _exit ? 6.0f : 7.0f);
		Vector3 landingTarget = _exit ? GetExitLanding(height, transform.position) : GetLanding(height, transform.position);
		
		// Adjust landing location if needed
		if (_exit) {
			// Vector3 equality here only works because landings return exact node or exit
			// positions. From the last nav node the frog hops to the exit itself, and on the exit
			// it escapes.
			if (transform.position == _currentPath[_currentPath.Count-1].transform.position) {
				landingTarget = _exit.position;
			} else if (transform.position == _exit.position) {
				ReachedExit();
				return;
			}
		}

		// The three raised control points sit at one quarter, one half and three quarters of the
		// way. They are lifted by height × 0.35, so a height of 6 gives 2.1. The two quadratic
		// segments share c.
		Vector3 b = Vector3.Lerp(transform.position, landingTarget, 0.25f) + (Vector3.up * height * MIN_SCARED_WAIT);
		Vector3 c = Vector3.Lerp(transform.position, landingTarget, 0.5f) + (Vector3.up * height * MIN_SCARED_WAIT);
		Vector3 d = Vector3.Lerp(transform.position, landingTarget, 0.75f) + (Vector3.up * height * MIN_SCARED_WAIT);
		
		_currentJumpCurve = new QuadraticBezierCurve();
		_currentJumpCurve.AddSegment(transform.position, b, c);
		_currentJumpCurve.AddSegment(c, d, landingTarget);
		_currentJumpPos = 0.0f;
		
		// The start is flattened to the landing height, so the facing direction stays horizontal.
		Vector3 p = transform.position;
		p.y = landingTarget.y;
		_jumpDir = Vector3.Normalize(landingTarget - p);
	}
	
	/// <summary>
	/// Setting _dead makes Update return at once, so the frog stops moving while held.
	/// </summary>
	public void Grab() {
		_dead = true;
	}
	
	public void Kill() {
		AudioManager.Get.PlaySound(_killClip, transform.position, 7.5f, 45);
		_graphics.animation.Stop();
		_graphics.animation["jump"].normalizedTime = 0.0f;
		
		collider.isTrigger = false;
		
		// Destroy only removes this component, and only at the end of the frame, so the lines
		// below still run. The object needs a Food component.
		Destroy(this);
		gameObject.tag = "Food";
		gameObject.AddComponent<Rigidbody>();
		Food f = GetComponent<Food>();
		f.enabled = true;
		f.FixRigidbody();
	}
	
	//Reached the exit, delete
	void ReachedExit () {
		AudioManager.Get.PlaySound(_escapeClip, transform.position, 7.5f, 45);
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Applies a uniform scale, where 0 hides the cheeks and 1 is full size.
	/// </summary>
	void SetCheekSize (float f) {
		foreach (Transform cheek in _cheeks) {
			cheek.localScale = Vector3.one * f;
		}
	}
	
	public void Update() {
		if (_dead || !_active || MenuBase.Paused) {
			return;
		}
		
		transform.forward = Vector3.Slerp(transform.forward, _jumpDir, Time.deltaTime * 3.5f);
		
		if (_jumping) {
			// Dividing by the curve length keeps the world speed constant: 9.8 units/s when
			// fleeing and 7.2 otherwise. A 7.2-unit arc therefore takes 1 s. The clamp makes
			// progress reach exactly 1, which triggers landing.
			_currentJumpPos = Mathf.Clamp01(_currentJumpPos + (Time.deltaTime * (_exit ? 9.8f : 7.2f) / _currentJumpCurve.GetLength()));
			_graphics.animation.CrossFade("jump");
			// During flight the jump clip is scrubbed from TAKEOFF to TAKEOFF + 0.5 of its
			// normalized length.
			_graphics.animation["jump"].normalizedTime = TAKEOFF + _currentJumpPos * 0.5f;
			Vector3 p, f;
			_currentJumpCurve.Evaluate(_currentJumpPos, out p, out f);
			transform.position = p;
			if (_currentJumpPos == 1.0f) {
				_jumping = false;
				AudioManager.Get.PlaySound(_landClip, transform.position);
				// The wait is set, and the next jump is computed on landing, so the curve is ready
				// before the wait runs out.
				_waitTimer = Random.Range(_exit ? MIN_SCARED_WAIT : MIN_WAIT, _exit ? MAX_SCARED_WAIT : MAX_WAIT);
				CalculateJump();
			}
		}
		else {
			_waitTimer -= Time.deltaTime;
			
			if (_animatingCheeks) {
				_cheekTimer += Time.deltaTime;
				// The cheeks grow from 0 to 1 over CHEEK_TIME and shrink back over the next
				// CHEEK_TIME. At 0.225 s the size is 1 − 0.075/0.15 = 0.5.
				if (_cheekTimer <= CHEEK_TIME) {
					SetCheekSize(_cheekTimer/CHEEK_TIME);
				}
				else if (_cheekTimer >= (CHEEK_TIME*2.0f)) {
					SetCheekSize(0.0f);
					_animatingCheeks = false;
					_cheekTimer = 0.0f;
				}
				else {
					SetCheekSize(1.0f - (_cheekTimer-CHEEK_TIME)/CHEEK_TIME);
				}
			}
			else if (_waitTimer >= CHEEK_TIME*2.0f && Random.Range(0, CHEEK_ODDS) == 0) {
				// A puff is only started while at least 0.3 s of wait remain.
				_animatingCheeks = true;
				AudioManager.Get.PlaySound(_cheekClips[Random.Range(0, _cheekClips.Length)], transform.position, 10, 75);
			}
			
			// Aligns the wind-up so the clip reaches TAKEOFF of its length just as the wait hits
			// zero. For a 1.7 s clip the window is 0.4 s, and a wait of 0.1 gives a time of 0.3.
			if (_waitTimer <= TAKEOFF * _graphics.animation["jump"].length) {
				_graphics.animation.CrossFade("jump");
				_graphics.animation["jump"].time = TAKEOFF * _graphics.animation["jump"].length - _waitTimer;
			}
			else if (_graphics.animation.IsPlaying ("jump")) {
				// After landing, the clip plays on in real time. The time is clamped to the clip
				// length so the normalizedTime == 1 test can fire and switch to idle.
				_graphics.animation["jump"].time = Mathf.Clamp(_graphics.animation["jump"].time + Time.deltaTime, 0.0f, _graphics.animation["jump"].length);
				if (_graphics.animation["jump"].normalizedTime == 1) {
					_graphics.animation.CrossFade("idle");
				}
			}
			
			// Starts the hop along the curve that was computed at the last landing.
			if (_waitTimer <= 0.0f) {
				_jumping = true;
				AudioManager.Get.PlaySound(_jumpClip, transform.position);
			}
		}
		
		// The player is only looked for while not fleeing and while a player exists.
		if (!_exit && PlayerPhysics.Get) {
			CheckForPlayer();
		}
	}
	
	/// <summary>
	/// Runs in play mode only, because _playerCollision is looked up in Start. Both spheres are
	/// drawn with the offsets that CheckPlayer uses.
	/// </summary>
	void OnDrawGizmos () {
		
		if (!Application.isPlaying) {
			return;
		}
		
		Matrix4x4 m = Matrix4x4.TRS(_playerCollision.position + _playerCollision.forward * _playerDistance * _viewOffset, _playerCollision.rotation, _playerCollision.lossyScale);
		
		Gizmos.matrix = m;
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(Vector3.zero, _playerDistance);
		
		m = Matrix4x4.TRS(_playerCollision.position + _playerCollision.forward * _playerSneakDistance * _viewOffsetSneak, _playerCollision.rotation, _playerCollision.lossyScale);

		Gizmos.matrix = m;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(Vector3.zero, _playerSneakDistance);
	}
	
}
