/*
 * Character movement driven by keyboard and camera. Each Update applies horizontal friction,
 * gravity that halves while Space is held, ground detection by a short sphere cast, a downhill
 * rolling force while LeftShift is held, jumping and camera-relative WASD acceleration, then moves
 * the CharacterController. Grounded state is a timestamp with a 0.15 second grace window. The same
 * frame tilts the graphics to the smoothed ground normal and swings four legs by running and jump
 * phases. A controller hit on a steep surface, or any hit while rolling, cancels velocity toward
 * the obstacle.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
	// Settings
	public bool _debugRender;
	public bool _hideGraphics;
	
	// Objects
	public Transform[] _legs;
	private CharacterController _controller;
	private Transform _graphics;
	
	// Variables
	private Vector3 _direction;
	private Vector3 _velocity;
	private Vector3 _startPosition;
	private Vector3 _startDirection;
	
	// Coyote Timing
	private float _lastGroundedTimestamp;
	
	// Animation
	private Vector3 _groundNormal;
	private bool _isRolling;
	private float _animationRun;
	private float _animationJump;
	
	/// <summary>
	/// Captures the authored facing before resetting the rotation, so heading lives in _direction
	/// and only the graphics child turns.
	/// </summary>
	public void Awake()
	{
		// Align Player AT START
		_direction = transform.forward;
		transform.rotation = Quaternion.identity;
	}
	
	// Use this for initialization
	public void Start()
	{
		// Object Preparation
		_graphics = transform.FindChild("_graphics");
		_controller = GetController();
		_controller.detectCollisions = false;
		_velocity = Vector3.zero;
		_groundNormal = Vector3.up;
		
		// Prepare Animations
		_animationRun = 0f;
		_animationJump = 0f;
		
		// Roll Animation
		_isRolling = false;
		
		// Spawn
		_startPosition = transform.position;
		_startDirection = _direction;
	}
	
	private CharacterController GetController()
	{
		return GetComponent<CharacterController>();
	}
	
	public Vector3 GetDirection()
	{
		return _direction;
	}
	
	public void OnGUI()
	{
		if (!_debugRender) return;
		string str = string.Empty;
		str = str + _velocity.x + "\n" + _velocity.y + "\n" + _velocity.z;
		str = str + "\n\n" + _groundNormal.x + "\n" + _groundNormal.y + "\n" + _groundNormal.z;
		GUI.Label(new Rect(10f, 10f, 500f, 500f), str);
	}
	
	private void OnDrawGizmos()
	{
	}
	
	public float GetRadius()
	{
		return _controller.radius;
	}
	
	public bool OnGround()
	{
		// Grace window: after a grounded frame at 2.00 s, OnGround stays true until just before
		// 2.15 s.
		return Time.time - _lastGroundedTimestamp < 0.15f;
	}
	
	public void SetOnGround(bool b)
	{
		if (b)
		{
			_lastGroundedTimestamp = Time.time;
		}
		else
		{
			// -1 puts the timestamp at least a second in the past, so OnGround reports false at
			// once.
			_lastGroundedTimestamp = -1f;
		}
	}
	
	// Update is called once per frame
	public void Update()
	{
		// Caps the step at about 1/30 s so that a long frame can't cause a large jump in velocity
		// or position.
		float deltaTime = Mathf.Min(Time.smoothDeltaTime, 0.033333335f);
		
		// Reset player
		if (Input.GetKeyDown(KeyCode.F5))
		{
			transform.position = _startPosition;
			_direction = _startDirection;
			_velocity = Vector3.zero;
		}
		
		// Air Friction
		Vector3 velocity = _velocity;
		velocity.y = 0f;
		// Removes up to 25 units/s of horizontal speed per second, and never reverses direction,
		// because the amount is capped by the current speed.
		_velocity -= velocity.normalized * Mathf.Min(velocity.magnitude, deltaTime * 25f);
		
		// Gravity
		float multiply = Input.GetKey(KeyCode.Space) ? 0.5f : 1f;
		// Gravity is 120 units/s², or 60 while Space is held, and fall speed is capped at 120.
		_velocity.y = Mathf.Max(_velocity.y - deltaTime * 120f * multiply, -120f);
		
		// Ground Contact
		RaycastHit rch;
		// The grounded state is only refreshed here; it lapses through the grace window once the
		// cast stops hitting.
		if (Physics.SphereCast(transform.position, GetRadius(), Vector3.down, out rch, 0.1f))
		{
			Vector3 normal = rch.normal;
			_groundNormal = Vector3.Slerp(_groundNormal, normal, deltaTime * 3f);
			SetOnGround(true);
		}
		
		// Rolling Property
		if (OnGround() && _isRolling)
		{
			// Slope to roll downwards
			Vector3 right = Vector3.Cross(Vector3.Cross(_groundNormal, _direction), _groundNormal).normalized;
			
			// Strength - handle downwards edge cases
			float amount = Mathf.Clamp01(1f - Vector3.Dot(_groundNormal, Vector3.up));
			// Flat ground gives 0.25. Tilt raises it, up to the 0.5 cap, which is reached once the
			// normal's y is 0.875 or less; a heading that points uphill gets no force.
			amount = Mathf.Min(0.25f + amount * 2, 0.5f);
			if (right.y > 0f)
			{
				amount = 0f;
			}
			
			// Apply force
			Vector3 add = deltaTime * right * amount * 200f;
			// The cap is the larger of the current speed and 30, so rolling can build speed up to
			// 30 but adds nothing past a higher existing speed.
			float max = Mathf.Max(_velocity.magnitude, 30f);
			_velocity += add;
			if (_velocity.magnitude > max)
			{
				_velocity = _velocity.normalized * max;
			}
		}
		
		// Leg Collapse
		_isRolling = Input.GetKey(KeyCode.LeftShift) && OnGround();
		
		// Jump
		if (Input.GetKeyDown(KeyCode.Space) && OnGround())
		{
			_isRolling = false;
			_velocity.y = 30f;
			SetOnGround(false);
		}
		
		// Handle input
		Vector3 look = transform.position - Camera.mainCamera.transform.position;
		look = Camera.mainCamera.transform.forward;
		look.y = 0f;
		look.Normalize();
		Vector3 right2 = Camera.mainCamera.transform.right;
		right2.y = 0f;
		right2.Normalize();
		
		if (OnGround())
		{
			// On the ground, the camera axes are flattened onto the ground plane so input pushes
			// along slopes.
			look -= Vector3.Project(look, _groundNormal);
			look.Normalize();
			right2 -= Vector3.Project(right2, _groundNormal);
			right2.Normalize();
		}
		
		Vector2 input = Vector2.zero;
		if (Input.GetKey(KeyCode.W))
		{
			input.y += 1f;
		}
		
		if (Input.GetKey(KeyCode.S))
		{
			input.y -= 1f;
		}
		
		if (Input.GetKey(KeyCode.A))
		{
			input.x -= 1f;
		}
		
		if (Input.GetKey(KeyCode.D))
		{
			input.x += 1f;
		}
		
		// Keeps diagonals from being faster: W+D gives (1,1), which becomes about (0.71,0.71).
		if (input.magnitude > 1f)
		{
			input.Normalize();
		}
		
		Vector3 acceleration = Vector3.zero;
		acceleration += look * input.y;
		acceleration += right2 * input.x;
		acceleration *= deltaTime * 35f;
		
		if (acceleration.magnitude > 0f)
		{
			_direction = Vector3.Slerp(_direction, acceleration.normalized, deltaTime * 5f);
		}
		
		// Preserve flat velocity
		Vector3 velocity2 = _velocity;
		velocity2.y = 0f;
		// Input can raise horizontal speed to 8; a higher speed from rolling stays as the cap, so
		// steering can turn it but not increase it.
		float max2 = Mathf.Max(velocity2.magnitude, 8f);
		_velocity += acceleration;
		velocity = _velocity;
		velocity.y = 0f;
		
		if (velocity.magnitude > max2)
		{
			velocity = velocity.normalized * max2;
			_velocity.x = velocity.x;
			_velocity.z = velocity.z;
		}
		_controller.Move(_velocity * deltaTime);
		
		// Graphics
		_graphics.gameObject.SetActiveRecursively(!_hideGraphics);
		
		// Rotate Graphics
		Vector3 forward = _direction;
		Vector3 up = _groundNormal;
		// Raising up.y to at least 0.99 before normalizing keeps the body tilt only slightly off
		// upright.
		up.y = Mathf.Max(up.y, 0.99f);
		up.Normalize();
		Quaternion quaternion = Quaternion.LookRotation(-up, forward);
		_graphics.rotation = quaternion;
		
		// Leg Animations
		float runSpeed = 0.2f;
		if (OnGround())
		{
			runSpeed = 1.2f;
		}
		
		Vector3 velocity3 = _velocity;
		velocity3.y = 0f;
		// Horizontal motion under 0.03 units per frame counts as standing still, so the legs stop
		// swinging.
		if (velocity3.magnitude * deltaTime < 0.03f)
		{
			velocity3 = Vector3.zero;
		}
		
		_animationRun += deltaTime * velocity3.magnitude * runSpeed;
		
		// The jump phase rises at 20 per second in the air and falls at 17 per second on the
		// ground, clamped to 0..0.7.
		_animationJump += deltaTime * ((!OnGround()) ? 20f : -17f);
		_animationJump = Mathf.Clamp(_animationJump, 0f, 0.7f);
		
		for (int i = 0; i < 4; i++)
		{
			// Odd legs lead by a quarter cycle, then all legs blend toward ±60 degrees by the jump
			// phase: legs 0-1 aim at -60, and legs 2-3 aim at +60 because Mathf.Sign(0) is 1.
			// Needs four entries in _legs.
			float legAngle = Mathf.Sin(_animationRun + i % 2 * 3.1415927f * 0.5f) * 50f;
			legAngle += (Mathf.Sign((float)(i - 2)) * 60f - legAngle) * _animationJump;
			_legs[i].localRotation = Quaternion.Euler(Vector3.right * legAngle);
			_legs[i].gameObject.SetActiveRecursively(!_isRolling);
		}
	}
	
	public void OnControllerColliderHit(ControllerColliderHit hit)
	{
		// Check
		float slopeLimitSin = Mathf.Sin(_controller.slopeLimit * 0.017453292f);
		if (_isRolling || hit.normal.y < slopeLimitSin)
		{
			// Push off vector
			Vector3 closestPoint = hit.collider.ClosestPointOnBounds(transform.position);
			// Removes the velocity component along the line from the nearest bounds point, so the
			// body slides instead of pressing in; skipped when that point coincides with the
			// position.
			if ((closestPoint - transform.position).magnitude > 0.001f)
			{
				Vector3 pushNormal = (transform.position - closestPoint).normalized;
				_velocity -= Vector3.Project(_velocity, pushNormal);
			}
		}
	}
}
