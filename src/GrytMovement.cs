/*
 * Provides base animal locomotion on a rigidbody that has no gravity and frozen rotation, created
 * in Start. Callers pass a desired force to Movement each step. It adds acceleration or drag, its
 * own gravity, a burning boost and pushes to the velocity, caps it by a movement-type limit, and
 * then writes the rigidbody velocity. After that it sphere-casts down to snap to the ground and
 * update the ground normal. Being grounded is a timestamp with a short grace period, and a falling
 * timer softens transitions. Update tilts the graphics child to the ground normal and facing
 * direction. Layer masks are static and built once.
 */
using UnityEngine;

public class GrytMovement : MonoBehaviour {

	//Movement constants
	public const float MAX_VELOCITY = 2.8f;
	/// <summary>
	/// The sprint limit is also used while burning, scaled by the sprint and movement modifiers.
	/// </summary>
	public const float MAX_VELOCITY_SPRINT = 7.5f;
	public const float MAX_VELOCITY_SNEAK = 1.0f;
	public const float ACCELERATION = 50.0f;
	/// <summary>
	/// Scales acceleration in the air, and is also added as extra cast distance in CheckGround.
	/// </summary>
	public const float ACCELERATION_AIR_MOD = 0.2f;
	public const float DRAG = 40.0f;
	/// <summary>
	/// Gives the rate per second at which the velocity cap moves toward the current limit.
	/// </summary>
	public const float VELOCITY_SHIFT_CHANGE = 250.0f;
	public const float TURN_SPEED_RUN = 5.0f;
	public const float TURN_SPEED_WALK = 2.5f;
	public const float TURN_SPEED_SNEAK = 1.00f;
	/// <summary>
	/// Sets how long after the last grounded stamp OnGround still returns true.
	/// </summary>
	public const float AIR_MOVEMENT_LIMITATION = 0.3f;
	/// <summary>
	/// Sets the threshold on a contact normal's |x| + |z| used to push back from steep surfaces in
	/// OnCollisionStay.
	/// </summary>
	public const float TALL_GRASS_MOD = 0.75f;
	
	//Raycast
	public static int RAY_MASKS;
	/// <summary>
	/// These masks are shared by all instances and built in the first Awake. A value of zero means
	/// not yet built.
	/// </summary>
	public static int RAY_FOR_SAFETY;
	public static int RAY_FOR_HIDING;
	private const float FALLING_DELAY = 0.15f;
	/// <summary>
	/// This holds a layer index, not a bit mask like the others.
	/// </summary>
	public static int SLOW_MASK;
	public static int FOOD_MASKS;
	
	//Look variability
	private const float MIN_LOOK_DELAY = 1.0f;
	private const float MAX_LOOK_DELAY = 12.0f;

	//Movement type affects animation speed and movement
	private MovementType _moveType = MovementType.WALKING;
	public enum MovementType {
		WALKING,
		SPRINTING,
		SNEAKING
	}
	
	//Sound family
	public SoundFamily[] _soundFamilies;
	
	//Transform for foot effects
	public Transform[] _feetTransforms;
	
	//Pitch
	public float _pitch = 1.0f;
	
	//Volume
	public float _volume = 1.0f;

	//Rigidbody reference, created in Start
	internal Rigidbody _rigidbody;
	internal SphereCollider _collider;
	
	//Graphics group make it possible to control the visible part of the animal seperate from physics and control calculations
	internal Transform _graphics;
	
	//Timestamp for last time animal was on ground
	private float _lastGroundedTimestamp = 0;
	
	//Prevents animation skipping when transitioning to/from ground
	private float _fallingTimer;

	//Footstep effect
	internal bool _footstepsActive = true;
	/// <summary>
	/// Set when the ground cast hits a Terrain-layer collider. It is null if that terrain has no
	/// GroundTheme, and then no foot effects are spawned.
	/// </summary>
	private GroundTheme _activeTheme;
	
	//Array containing the names of all look animations. 
	internal readonly string[] LOOK_ANIMATIONS = new string[] {"look_r_01", "look_r_02", "look_r_03", "look_r_04",
												"look_l_01", "look_l_02", "look_l_03", "look_l_04",
												"look_up_01", "look_up_02"};

	//Varibles for looking around
	internal float _randomLookTimer;
	
	//Ground normal
	internal Vector3 _groundNormal;

	//Max velocity
	private float _maxVelocity = MAX_VELOCITY;
	
	//Rotation directions
	internal float _turnSpeed = TURN_SPEED_WALK;

	//Direction
	private Vector3 _rollingDirection;
	private Vector3 _direction;

	//Velocity
	internal Vector3 _velocity;

	//Gravity
	internal Vector3 _gravity;

	//Push
	internal Vector3 _push;

	//Burning
	internal float _burningTimer = 0.0f;
	private Vector3 _burnDir;

	//Turn to point in speed direction, used on bump, throws, etc
	private bool _turnToDirection = true;
	
	//Multiplier for sprintspeed
	private float _sprintMod = 1.0f;
	/// <summary>
	/// Multiplies every velocity limit.
	/// </summary>
	internal float _movementMod = 1.0f;

	// Get radius of animal
	internal virtual float GetRadius () {
		// Callers read this only after Start, because the collider is cached there.
		return _collider.radius;
	}
	
	// Set multiplier for sprintspeed
	internal virtual void SetSprintMod (float f) {
		_sprintMod = f;
	}

	// Return Vector3 for animal direction
	public Vector3 GetDirection() {
		return _direction;
	}
	public Vector3 Velocity
	{
		get {
			return _velocity;
		}
	}
	public MovementType CurrentType {
		get {
			return _moveType;
		}
	}
	public bool IsSneaking () {
		return _moveType == MovementType.SNEAKING;
	}
	
	public bool IsSprinting () {
		return _moveType == MovementType.SPRINTING;
	}
	
	/// <summary>
	/// A timestamp of -1 always makes this false, since Time.time + 1 is at least 1, which is above
	/// 0.3.
	/// </summary>
	public bool OnGround () {
		return Time.time - _lastGroundedTimestamp < AIR_MOVEMENT_LIMITATION;
	}

	public bool IsFalling () {
		return _fallingTimer > 0.0f;	
	}
	
	/// <summary>
	/// The falling timer eases between 0 and 0.15. After SetInAir, grounded steps of 0.05 s take 3
	/// steps to reach 0. Until then IsFalling stays true, so gravity keeps building and the ground
	/// snap is skipped.
	/// </summary>
	public void SetOnGround (bool b, float dt) {
		if (b) {
			_lastGroundedTimestamp = Time.time;
			_fallingTimer = Mathf.Max(_fallingTimer - dt, 0.0f);
		}
		else {
			_lastGroundedTimestamp = -1.0f;
			_fallingTimer = Mathf.Min(_fallingTimer + dt, FALLING_DELAY);
		}
	}

	public void SetInAir () {
		_lastGroundedTimestamp = -1.0f;
		_fallingTimer = FALLING_DELAY;	
	}
	
	/// <summary>
	/// Burning forces the sprint limit. For example, sprint 7.5 × 1 × 0.75 gives 5.625.
	/// </summary>
	private float GetCurrentLock () {
		if (_moveType == MovementType.SPRINTING || _burningTimer > 0.0f) {
			return MAX_VELOCITY_SPRINT * _sprintMod * _movementMod;
		}
		else if (_moveType == MovementType.SNEAKING) {
			return MAX_VELOCITY_SNEAK * _movementMod;
		}
		else
		return MAX_VELOCITY * _movementMod;
	}
	
	public void SetMovementMod (float m) {
		_movementMod = m;
	}
	
	public void SetMovementType (MovementType type) {
		_moveType = type;
	}
	
	public virtual void Awake () {
		// Each mask starts from all layers with the listed layers cleared, so ground casts pass
		// through foliage and hide zones.
		if (RAY_MASKS == 0) {
			RAY_MASKS = ~(1 << LayerMask.NameToLayer ("Ignore Raycast"));
			RAY_MASKS = RAY_MASKS & ~(1 << LayerMask.NameToLayer ("Foliage"));
			RAY_MASKS = RAY_MASKS & ~(1 << LayerMask.NameToLayer ("Safe"));
			RAY_MASKS = RAY_MASKS & ~(1 << LayerMask.NameToLayer ("Hide"));
			RAY_MASKS = RAY_MASKS & ~(1 << LayerMask.NameToLayer ("HideSlow"));
		}
		
		if (RAY_FOR_SAFETY == 0) {
			RAY_FOR_SAFETY = 1 << LayerMask.NameToLayer ("Safe");
		}
		
		if (RAY_FOR_HIDING == 0) {
			RAY_FOR_HIDING = 1 << LayerMask.NameToLayer ("Hide");
			RAY_FOR_HIDING |= 1 << LayerMask.NameToLayer ("HideSlow");
		}
		
		if (SLOW_MASK == 0) {
			SLOW_MASK = LayerMask.NameToLayer ("HideSlow");
		}
		
		
		//No food-no-collide mask layer
		if (FOOD_MASKS == 0) {
			FOOD_MASKS = 1 << LayerMask.NameToLayer ("Ignore Raycast");
			// NoPlayerCollision
			FOOD_MASKS |= 1 << LayerMask.NameToLayer ("NoPlayerCollision");
		}
		
		// Setup direction vector
		_direction = transform.forward;
		// The root rotation is reset so only the graphics child turns, while the facing is kept in
		// _direction.
		transform.rotation = Quaternion.identity;
		
		// Cache graphics object
		_graphics = transform.FindChild("_graphics");
	}
	
	
	public virtual void Start () {
		// Setup rigidbody
		_rigidbody = gameObject.AddComponent<Rigidbody>();
		// Gravity is off because Movement adds its own gravity. Rotation is frozen so physics
		// cannot tip the body.
		_rigidbody.drag = 0.0f;
		_rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
		_rigidbody.useConeFriction = true;
		_rigidbody.useGravity = false;
		_rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
		
		// Cache sphere collider
		_collider = GetComponent<SphereCollider>();

		// Calculate terrain normal
		RayToGround();
		
		// RayToGround runs after the collider is cached, because GetRadius reads it.
		foreach (SoundFamily s in _soundFamilies) {
			s.Setup(_pitch, _volume);
		}
	}
	
	// Ray To Ground
	public void RayToGround () {
		// Casts from 2 units above down to 10 below and places the centre one scaled radius above
		// the hit.
		RaycastHit hit;
		
		// Move animal to ground
		if (Physics.Linecast(transform.position + Vector3.up * 2.0f, transform.position + Vector3.down * 10.0f, out hit, RAY_MASKS)) {
			_groundNormal = hit.normal;
			transform.position = hit.point + Vector3.up * GetRadius() * transform.lossyScale.x;
			
			SetOnGround(true, 0);
		}
	}
	
	public virtual void Update () {
		if (MenuBase.Paused) {
			return;
		}
		
		// Turn animal towards ground normal
		Vector3 fwd = _direction;
		// The clamp on y limits the tilt. A normal of (1,0,0) becomes (1,0.99,0), which normalized
		// is about 45°.
		Vector3 normal = _groundNormal;
		normal.y = Mathf.Max(normal.y, 0.99f);
		normal.Normalize();
		
		// The graphics child's z axis points into the ground and its y axis along the facing
		// direction.
		Quaternion rot = Quaternion.LookRotation(-normal, fwd);
		
		_graphics.rotation = rot;
		
	}
	
	/// <summary>
	/// Subclasses can extend the ground-cast length.
	/// </summary>
	internal virtual float RayMod () {
		return 1.0f;
	}
	
	internal virtual float GravMod () {
		return 1.0f;
	}
	
	/// <summary>
	/// Sets the fraction of the radius used as the sphere-cast radius. The rest of the radius is
	/// added to the cast distance.
	/// </summary>
	internal virtual float RadiusAmount () {
		return 0.5f;
	}
	
	// Turn animal towards direction
	internal void TurnTowards (Vector3 dir) {
		// Slerps by Time.deltaTime × turn speed each call, so a larger dt turns further.
		_direction = Vector3.Slerp(_direction, dir, Time.deltaTime * _turnSpeed);
	}

	internal void TurnTowards (Vector3 dir, float s) {
		_direction = Vector3.Slerp(_direction, dir, Time.deltaTime * _turnSpeed * s);	
	}
	
	internal void SetDirection (Vector3 dir) {
		_direction = dir;
	}
	
	// Check for ground
	private void CheckGround(float dt) {
		RaycastHit hit;
		Vector3 n = Vector3.up;
		// With r = 0.5, a RadiusAmount of 0.5 and a RayMod of 1, the cast radius is 0.25 and the
		// distance is 0.2 + 0.25 + 1 = 1.45.
		if (Physics.SphereCast(transform.position, GetRadius()*RadiusAmount(), Vector3.down, out hit, ACCELERATION_AIR_MOD + GetRadius() * (1.0f - RadiusAmount()) + RayMod(), RAY_MASKS)) {
			n = hit.normal;
			if (IsFalling() == false) {
				if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Terrain")) {
					_activeTheme = hit.collider.GetComponent<GroundTheme>();
				}
				
				// The body is pulled down onto the surface only when not falling, so landings are
				// not yanked down.
				transform.position += Vector3.down * (hit.distance-(GetRadius()*RadiusAmount()));
			}
			SetOnGround(true, dt);
		}
		
		// The normal eases toward the hit normal, or toward up when nothing is hit. A miss never
		// calls SetOnGround(false), so OnGround simply expires after 0.3 s.
		_groundNormal = Vector3.Slerp(_groundNormal, n, dt * 3.0f);
	}

	// Applying force
	public void Push (Vector3 force) {
		// Pushes add up and decay by 15 units per second in Movement.
		_push += force;
	}

	// Burning
	public virtual void SetBurning (Vector3 dir, bool burn) {
		// Each call restarts a 0.5 s boost along dir.
		_burningTimer = 0.5f;
		_burnDir = dir;
	}



	// Movement function
	public void Movement (Vector3 force, float dt) {
				
		// Kinematic bodies are skipped entirely.
		if (_rigidbody.isKinematic) {
			return;
		}
		
		// Apply movement
		force = force * dt * ACCELERATION * (OnGround () ? 1.0f : ACCELERATION_AIR_MOD);
		// Without input or push on the ground, speed drops by up to 40·dt, and the Min stops it
		// from reversing. With dt = 0.02 that is 0.8 per step.
		if (force == Vector3.zero && OnGround() && _push.magnitude == 0.0f) {
			force = -_velocity.normalized * Mathf.Min(dt * DRAG, _velocity.magnitude);
		}
		
		// Apply gravity
		if (OnGround() == false || IsFalling()) {
			// Gravity builds up separately, at three times the physics gravity, so the velocity
			// cap never limits it.
			_gravity += Physics.gravity * 3.0f * dt;
		}
		else {
			_gravity = Vector3.zero;
		}
		
		_velocity = _velocity + force;
		if (_burningTimer > 0.0f) {
			_velocity = _velocity + _burnDir * ACCELERATION;
			_burningTimer = Mathf.Max(_burningTimer - dt, 0.0f);
		}
				
		// The cap moves toward the current limit by at most 250·dt per step, which is 5 at dt =
		// 0.02.
		_maxVelocity = Mathf.Clamp(GetCurrentLock(), _maxVelocity - (dt * VELOCITY_SHIFT_CHANGE), GetCurrentLock() + (dt * VELOCITY_SHIFT_CHANGE));
		// Limit velocity
		if (_velocity.magnitude > _maxVelocity) {
			_velocity = _velocity.normalized * _maxVelocity;
		}
		
		// If falling, don't turn
		if (_turnToDirection == false) {
			_turnToDirection = _fallingTimer == 0.0f;
		}
		
		_push = Vector3.MoveTowards(_push, Vector3.zero, Time.deltaTime * 15.0f);
		// The rigidbody gets the sum of the capped velocity, gravity and push.
		_rigidbody.velocity = _velocity + _gravity + _push;

		// Runs after the velocity is set, so grounding affects the next step's gravity and air
		// control.
		CheckGround(dt);

		// Turn towards movement direction
		if (_rigidbody.velocity.magnitude > (0.25f) && _turnToDirection) {
			// Turning only happens above 0.25 units/s, so jitter near rest does not spin the
			// animal.
			_direction = Vector3.Slerp(_direction, _rigidbody.velocity.normalized, dt * _turnSpeed);
		}

	}
	
	void OnCollisionStay (Collision c) {
		bool hasFruit = c.collider.GetComponent<TreeHangingFruit>() != null;
		if (hasFruit == false && c.contacts.Length > 0 && c.collider.tag != "Player" && c.collider.tag != "Animal") {
			// Only steep contacts push back. A normal of (0.8,0.6,0) gives 0.8, which is at least
			// 0.75. A normal of (0.3,0.95,0) gives 0.3 and is ignored.
			if (Mathf.Abs(c.contacts[0].normal.x) + Mathf.Abs(c.contacts[0].normal.z) >= TALL_GRASS_MOD) {
				_velocity = _velocity + (Vector3.Project(c.relativeVelocity, c.contacts[0].normal) * 1.0f);
			}
		}
	}

	internal void RandomizeLookDelay (float b) {
		// For example, b = 2 gives a delay between 3 and 14 s.
		_randomLookTimer = Random.Range(MIN_LOOK_DELAY + b, MAX_LOOK_DELAY + b);
	}

	internal virtual void PlayRandomLook () {
		
	}
	
	//Called by animation method
	public void PlayFootEffect (int foot) {
		// Animation events can pass any index, so out-of-range feet are ignored.
		if (!_activeTheme || !_footstepsActive || _feetTransforms.Length <= foot) {
			return;
		}
		if (OnGround()) {
			Instantiate(_activeTheme._effectPrefab, _feetTransforms[foot].position, Quaternion.identity);
		}
	}
	
	
	
	public virtual void PickUpCurrentFood () {
		
	}

	public virtual void BashTree () {
		
	}

	/// <summary>
	/// Only the first family of the given type plays.
	/// </summary>
	public void PlaySound (SoundFamily.FamilyType type) {
		foreach (SoundFamily s in _soundFamilies) {
			if (s._type == type) {
				s.PlaySound(transform.position);
				return;
			}
		}
	}
	
	public void StopSound (SoundFamily.FamilyType type) {
		foreach (SoundFamily s in _soundFamilies) {
			if (s._type == type) {
				s.StopSound();
				return;
			}
		}
	}
}
