using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Walks a fixed node path, pauses with an optional wait behaviour at nodes, and flees along the
/// nav graph to the exit facing away from the player once scared.
/// </summary>
public class Animal : GrytMovement
{
	public enum WaitBehaviour
	{
		NONE = 0,
		RIGHT_CIRCLE = 1,
		LEFT_CIRCLE = 2,
		LOOK_RIGHT = 3,
		LOOK_LEFT = 4,
		LOOK_BACK_RIGHT = 5,
		LOOK_BACK_LEFT = 6
	}

	
	private const float MIN_WAIT = 4.0f; // the mimimum time this animal waits for
	
	private const float MAX_WAIT = 12.0f; // the maximum time this animal waits for
	
	private const int WAIT_ODDS = 4; // the odds of this animal waiting at a node
	
	private const float RUN_LIMIT = 4.5f; // the speed this animal counts as running
	
	private const float SNEAK_LIMIT = 1.25f; // the speed this animal counts as sneaking
	
	private const float IDLE_LIMIT = 0.25f; // the speed this animal counts as being idle
	
	public AnimalPath _path; // the path this animal follows
	
	public Transform[] _exitPoints; // the endpoints for this animal to scare off

	private Transform _exit; // the exit this animal chose to flee to

	public AudioClip[] _fleeClips; // random clips played when scaring the animal
	
	public AudioClip _caughtSound; // the sound played when this animal gets caught
	
	public AudioClip _scaredSound; // the sound played while this animal is scared
	
	public AudioClip _loopSound; // a loop played while this animal is active
	
	public Transform _playerCollision; // the shared player collision to base detection checks off 
	
	public Animal _warnAnimal; // another animal scared off with this animal
	
	private List<NavNode> _currentPath; // the current path this animal is following if its scared
	
	private WaitBehaviour _currentWait; // the wait behaviour for this animal, used when pausing at a node
	
	private Vector3 _waitDirection; // the direction this animal uses for its wait behaviour
	
	private float _waitTimer; // the timer used to wait at a node
	
	private float _lastWaitTimer; // the last timer used to wait at a node
	
	private float _speedMod; // extra modifier to speed for this node

	public float _playerDistance = 25.0f; // the distance at which this animal can something sees the player
	
	public float _playerSneakDistance = 15.0f; // the distance at which this animal can something sees the player if it's sneaking
	
	public float _viewOffset = 0.25f; // the offset of this animals eyes (as a percentile of PLAYER_DISTANCE)
	
	public float _viewOffsetSneak = 0.25f; // the offset of this animals eyes for the sneak distance (as a percentile of PLAYER_SNEAK_DISTANCE)
	
	public float _moveSpeed = 1.0f; // the speed this animal moves at its normal state
	
	public float _scaredMoveSpeed = 1.0f; // the speed this animal moves at when running away
	
	public bool _active = true; // whether the animal is active
	
	public float _radiusMod = 0.7f; // the free space this animal requires for movement
	
	float _scaredTimer; // the timer for this animal being seen by the player
	
	bool _dead; // whether this thing is dead or not
	
	int _currentNode = 1; // the node this thing is heading for
	
	int _returnNode = -1; // the node that this animal starts heading home to
	
	// Features
	bool _canEscape = true; // if this thing can reach its exit point yet
	
	// Animation stuff
	private string _currentAnimation = string.Empty; // the current animation played 

	internal float _currentMagnitude; // the current speed of this thing while its animating
	
	internal Animation _animation; // the animation component on this gameobject

	// Audio
	AudioObject _scaredAudio; // the sound played while this thing is scared
	
	AudioObject _loopAudio; // the sound played looping as this animal wanders around
	
	// Use this for initialization
	public override void Start()
	{
		// Placed on the first path node before base.Start so the base setup sees the spawn
		// position.
		transform.position = _path._positions[0];
		base.Start();

		RaycastHit hit;
		// Each exit is snapped onto the ground below it and lifted by this animal's own height
		// above ground, so exits sit at the same clearance as the spawn.
		if (Physics.Linecast(transform.position, transform.position - Vector3.up * 4.0f, out hit))
		{
			foreach (Transform e in _exitPoints)
			{
				RaycastHit hit2;
				if (Physics.Linecast(e.position, e.position - Vector3.up * 4.0f, out hit2))
				{
					e.position = hit2.point + Vector3.up * hit.distance;
				}
			}
		}
		
		if (_loopSound)
		{
			_loopAudio = AudioManager.Get.PlaySound(_loopSound, transform.position);
			_loopAudio.Source.loop = true;
			_loopAudio.SetParent(transform);
		}

		AnimationSetup();
	}

	internal virtual float ScaredLimit()
	{
		return 0;
	}

	/// <summary>
	/// True while fleeing to an exit, or while heading back along the path before passing the
	/// return node; the default return node of -1 keeps this false until a scare or warning sets
	/// it.
	/// </summary>
	bool Scared
	{
		get
		{
			return _exit != null || !(_returnNode < _currentNode);
		}
	}

	internal override float RadiusAmount()
	{
		return _radiusMod;
	}

	/// <summary>
	/// Probes from 1.5 above to 3 below the target and snaps the goal onto the ground it hits; with
	/// no hit the raw point is kept.
	/// </summary>
	Vector3 GetGoal()
	{	
		Vector3 goal = _exit == null ? _path._positions[_currentNode] : _exit.position;
		RaycastHit hit;
		if (Physics.Linecast(goal + Vector3.up * 1.5f, goal - Vector3.up * 3.0f, out hit))
		{
			goal = hit.point;
		}
		return goal;
	}

	/// <summary>
	/// Picks the exit whose direction from the animal is closest in angle to the direction away
	/// from p; a single exit is taken without any angle test.
	/// </summary>
	void GetPath(Vector3 p)
	{
		// Index 0 is read when there are not two or more exits, so at least one exit must be
		// assigned.
		if (_exitPoints.Length > 1)
		{
			Vector3 toP = (transform.position - p).normalized;

			float f = float.PositiveInfinity;
			foreach (Transform e in _exitPoints)
			{
				float angle = Vector3.Angle(toP, (e.position - transform.position).normalized);
				
				if (angle < f)
				{
					_exit = e;
					f = angle;
				}
			}
		}
		else
		{
			_exit = _exitPoints[0];
		}
		_currentPath = NavManager.Get.GetNextPath(transform.position, NavManager.Get.GetClosestNode(_exit.position, false));
	}

	void OnDrawGizmos()
	{
		if (!Application.isPlaying)
		{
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

	/// <summary>
	/// Finds the first node at or after the current one flagged as a return node; if none is found
	/// the old value stays, which may send the animal to an exit.
	/// </summary>
	void CheckReturnNode()
	{
		for (int i = _currentNode; i < _path._values.Length; i++)
		{
			if (_path._values[i]._returnNode)
			{
				_returnNode = i;
				return;
			}
		}
	}

	/// <summary>
	/// Sets the return node to the last node, so the animal runs the rest of its path without
	/// waiting instead of fleeing to an exit.
	/// </summary>
	public void Warned()
	{
		_returnNode = _path._values.Length - 1;
		_waitTimer = 0;
		_currentAnimation = string.Empty;
	}

	void Scare(Vector3 p)
	{
		Scare (p, false);
	}
	
	void Scare(Vector3 p, bool warning)
	{
		// The warning flag stops the partner from passing the scare back, which would recurse
		// between two animals that warn each other.
		if (_warnAnimal && !warning)
		{
			_warnAnimal.Scare(p, true);
		}
		
		_scaredTimer = 0;
		_waitTimer = 0;
		
		_currentAnimation = string.Empty;
		
		CheckReturnNode();
		
		if (_fleeClips != null && _fleeClips.Length > 0)
		{
			AudioObject ao = AudioManager.Get.PlaySound(_fleeClips[UnityEngine.Random.Range(0, _fleeClips.Length)], transform.position, 12.5f, 75.0f);
			ao.SetParent(transform);
		}
		
		// Only when no return node lies ahead does the scare become an escape to an exit.
		if (_returnNode < _currentNode)
		{
			GetPath(p);
		}
	}

	void CheckForPlayer()
	{
		// IF THE PLAYER IS WITHIN THIS RADIUS, START SCARING
		PlayerPhysics p = PlayerPhysics.Get;
		if (p == null)
		{
			return;
		}

		bool close = CheckPlayer (p.transform.position, _playerDistance, _viewOffset);
		bool tooClose = CheckPlayer (p.transform.position, _playerSneakDistance, _viewOffsetSneak);
		
		// Inside the sneak radius the player is seen even while sneaking; inside the wider radius
		// only when not sneaking. Hiding or blocked line of sight always prevents detection.
		if ((!p.Hiding && !Physics.Linecast(transform.position, p.transform.position, RAY_MASKS) && tooClose) || (!p.Hiding && !Physics.Linecast(transform.position, p.transform.position, RAY_MASKS) && !p.IsSneaking() && close))
		{
			// IF WE CLOSE THE GAP FROM BEING TOO CLOSE TO BEING JUST ON THE EDGE, PUT THIS FRIGHTENED ANIMAL OVER THE THRESHOLD
			if (tooClose)
			{
				// Jumps straight past the limit so the scare fires on this frame.
				_scaredTimer = ScaredLimit() + 1.0f;
			}
			else
			{
				_scaredTimer += Time.deltaTime;
			}
			
			if (!_scaredAudio && _scaredSound)
			{
				_scaredAudio = AudioManager.Get.PlaySound(_scaredSound, transform.position);
			}
			if (_scaredTimer > ScaredLimit())
			{
				Scare(p.transform.position);
			}
		}
		else
		{
			_scaredTimer = 0.0f;
		}
	}

	/// <summary>
	/// Moves the shared player collision forward by radius times offset to centre the view sphere,
	/// measures the player in its local space, then restores it. Example: radius 25 and offset 0.25
	/// centre the sphere 6.25 units ahead.
	/// </summary>
	bool CheckPlayer(Vector3 p, float radius, float offset)
	{
		Vector3 local = _playerCollision.localPosition;
		_playerCollision.position += _playerCollision.forward * radius * offset;

		Vector3 r = _playerCollision.InverseTransformPoint(p);
		float m = r.magnitude;
		
		_playerCollision.localPosition = local;

		// The distance is in the collision's local units, so its scale changes the effective
		// radius.
		return m <= radius;
	}

	public virtual void Kill()
	{
		_dead = true;
		
		if (_caughtSound != null)
		{
			AudioManager.Get.PlaySound(_caughtSound, transform.position, MAX_VELOCITY_SPRINT, 45.0f);
		}
		if (_loopAudio)
		{
			_loopAudio.Source.Stop();
		}
		
		if (_warnAnimal)
		{
			_warnAnimal.Warned();
		}
	}

	public void SetCantEscape()
	{
		_canEscape = false;
	}

	void ReachedExit()
	{
		Destroy(gameObject);
	}

	void SetWait(float t, WaitBehaviour wb)
	{
		// Both timers are set so the circle wait can tell how far through the pause it is.
		_waitTimer = _lastWaitTimer = t;
		_currentWait = wb;
		
		if (_currentWait == WaitBehaviour.LOOK_LEFT || _currentWait == WaitBehaviour.LOOK_RIGHT)
		{
			_currentAnimation = _currentWait == WaitBehaviour.LOOK_LEFT ? "turn90_left" : "turn90_right";
			
			// IF NO TIME PASSED, START ON THIS ANIMATION
			if (_waitTimer == 0)
			{
				_animation.CrossFade(_currentAnimation);
			}
		}
		else if (_currentWait == WaitBehaviour.LOOK_BACK_LEFT || _currentWait == WaitBehaviour.LOOK_BACK_RIGHT)
		{
			_currentAnimation = _currentWait == WaitBehaviour.LOOK_BACK_LEFT ? "turn180_left" : "turn180_right";
			
			// IF NO TIME PASSED, START ON THIS ANIMATION
			if (_waitTimer == 0)
			{
				_animation.CrossFade(_currentAnimation);
			}
		}
	}

	// Update is called once per frame
	public override void Update()
	{
		if (MenuBase.Paused)
		{
			return;
		}
		base.Update();

		_turnSpeed = IsSprinting() ? 5.0f : TURN_SPEED_WALK;
		
		// When unable to escape, the scared speed is cut to IDLE_LIMIT times normal, so the animal
		// creeps. The speed mod adds a fraction of the base speed: 0.5 gives 1.5 times.
		_movementMod = Scared ? _scaredMoveSpeed * (!_canEscape ? IDLE_LIMIT : 1.0f) : _moveSpeed + (_speedMod * _moveSpeed);

		if (!Scared && _active)
		{
			CheckForPlayer();
		}

		// IF THE SCARED TIMER IS 0, SLOWLY FADE THE SCARED SOUND OUT
		if (_scaredTimer == 0)
		{
			if (_scaredAudio)
			{
				_scaredAudio.SetVolume(_scaredAudio.Volume - Time.deltaTime * 4.0f);
				if (_scaredAudio.Volume <= 0.0f)
				{
					_scaredAudio.Source.Stop();
				}
			}
		}
	}
	
	// Physics update
	void FixedUpdate()
	{
		if (!_active || MenuBase.Paused)
		{
			return;
		}
		
		// Base our next waypoint on being on a path or not
		Vector3 goal = GetGoal();
		
		Vector3 positionMovement = Vector3.zero;
		if (!_dead)
		{
			if (_exit == null)
			{
				if (_currentNode > _returnNode)
				{
					SetMovementType(MovementType.WALKING);
				}
				else
				{
					SetMovementType(MovementType.SPRINTING);
				}
			}
			else
			{
				// MOVE ALONG THE PATH
				if (_currentPath.Count > 0)
				{
					goal =  NavManager.GetPointOnPath(_currentPath, transform.position, goal, 10.0f);
				}
				// IF THERE AREN'T ANY NODES LEFT IN THE NEXT PATH, MOVE IN THE STRAIGHT LINE 
				else if (_exit == null)
				{
					goal = transform.position;
				}
				
				SetMovementType(MovementType.SPRINTING);
			}
				
			Vector3 direction = Vector3.Normalize(goal - transform.position);
			if (OnGround())
			{
				direction -= Vector3.Project(direction, _groundNormal);
				direction.Normalize();
			}
			
			// In the case were we're not in the middle of a wait animation
			if (_waitTimer <= 0 && _currentAnimation == string.Empty)
			{
				// Speed ramps with distance to the goal and falls to zero within half a unit after
				// the grass modifier is applied.
				positionMovement += direction * Mathf.Clamp01(Vector3.Distance(transform.position, goal) * TALL_GRASS_MOD - 0.5f);
				
				// Fix any lag here
				positionMovement *= Time.deltaTime * 50.0f;
			}
			else
			{
				if (_waitTimer > 0.0f)
				{
					_waitTimer = Mathf.Max(_waitTimer - Time.deltaTime, 0.0f);
					if (_waitTimer == 0.0f && _currentAnimation != string.Empty)
					{
						_animation.CrossFade(_currentAnimation);
					}
				}
				else if (_currentAnimation != string.Empty && _animation[_currentAnimation].normalizedTime >= 0.99f)
				{
					// IF WE'RE PLAYING A 'TURN' ANIMATION, SET THE CURRENT ANIMATION TO NOTHING
					_currentAnimation = string.Empty;
				}

				if (_currentWait == WaitBehaviour.LEFT_CIRCLE || _currentWait == WaitBehaviour.RIGHT_CIRCLE)
				{
					// IF ON THE TRAVEL TO THE WAIT POINT OR ON THE RETURN
					if (_waitTimer < _lastWaitTimer - 1.5f)
					{
						if (_waitTimer > _lastWaitTimer / 2.0f || _waitTimer < _lastWaitTimer / 2.0f - 1.5f)
						{
							// A full turn is spread over the wait less 3 seconds of pauses, so
							// waits of 3 seconds or less divide by zero or a negative.
							float delay = _lastWaitTimer - 3.0f;
							
							if (_currentWait == WaitBehaviour.LEFT_CIRCLE)
							{
								Quaternion rotate = Quaternion.AngleAxis((Time.deltaTime / delay) * - 360.0f * UnityEngine.Random.Range(0.95f, 1.05f), Vector3.up);
								_waitDirection = rotate * _waitDirection;
								positionMovement += _waitDirection * 3.0f / (delay) * UnityEngine.Random.Range(0.95f, 1.05f);
							}
							else if (_currentWait == WaitBehaviour.RIGHT_CIRCLE)
							{
								Quaternion rotate = Quaternion.AngleAxis((Time.deltaTime / delay) * 360.0f * UnityEngine.Random.Range(0.95f, 1.05f), Vector3.up);				
								_waitDirection = rotate * _waitDirection;
								positionMovement += _waitDirection * 3.0f / (delay) * UnityEngine.Random.Range(0.95f, 1.05f);
							}
						}
					}
				}
			}

			Movement(positionMovement, Time.fixedDeltaTime);

			// Rotating the velocity by 90 degrees gives the sideways axis used to check whether
			// the node has been passed along the direction of travel.
			Vector3 destinationNormal = _velocity.normalized;
			Quaternion rotationNinety = Quaternion.AngleAxis(90.0f, Vector3.up);
			destinationNormal = rotationNinety * destinationNormal;
			
			Vector3 positionMinusPath = transform.position - (_exit != null ? _exit.position : _path._positions[_currentNode]);
			float dotPositionMinusPath = Vector3.Dot(positionMinusPath, destinationNormal);
			
			Vector3 projectedPoint = (_exit != null ? _exit.position : _path._positions[_currentNode]) + destinationNormal * dotPositionMinusPath;
			
			// FIND OUT IF WE NEED TO HEAD TOWARDS THE NEXT PATH
			bool closeToNode = Vector3.Distance(transform.position, projectedPoint) <= (_exit != null ? .5f : 1f);
			
			if (_exit == null && closeToNode)
			{
				if (_currentNode == _path._positions.Length - 1 && !_path._loop)
				{
					// On a non-looping path the last node sends the animal to an exit, taking the
					// exit on the side the player faces.
					GetPath(transform.position - _playerCollision.forward);
				}
				else
				{
					// IF GOING REGULAR WAY
					if (_currentNode >= _returnNode)
					{
						SetWait(_path._values[_currentNode]._delay, _path._values[_currentNode]._behaviour);
						_speedMod = _path._values[_currentNode]._speedMod;
						_waitDirection = positionMovement.normalized;
					}
					
					// Wraps to node 0 so looping paths repeat.
					_currentNode = (_currentNode + 1) % _path._positions.Length;
				}
			}
			else if (_canEscape && _exit != null && closeToNode)
			{
				// IF WE'RE HEADING TO AN ESCAPE POINT AND WE'VE REACHED IT THEN DESTROY US
				ReachedExit();
			}
			
			_currentMagnitude = _velocity.magnitude;
			
			if ((_waitTimer != 0 || _currentAnimation == string.Empty) || (_currentWait == WaitBehaviour.LEFT_CIRCLE || _currentWait == WaitBehaviour.RIGHT_CIRCLE || _currentWait == WaitBehaviour.NONE))
			{
				UpdateAnimation();
			}
		}
		else
		{
			Movement(positionMovement, Time.fixedDeltaTime);
		}
	}

	/// <summary>
	/// Exactly one of the four speed bands holds at any time, chosen by the current speed.
	/// </summary>
	internal bool WALKANIMATION 
	{	
		get {			
			return !RUNANIMATION && !SNEAKANIMATION && !IDLEANIMATION;
		}
	}
	
	internal bool RUNANIMATION 
	{
		get {			
			return _currentMagnitude >= RUN_LIMIT;
		}
	}
	
	internal bool SNEAKANIMATION
	{	
		get {			
			return _currentMagnitude < SNEAK_LIMIT && !IDLEANIMATION;
		}
	}
	
	internal bool IDLEANIMATION
	{	
		get {			
			return _currentMagnitude < IDLE_LIMIT;
		}
	}
	
	// Update the animation
	internal virtual void UpdateAnimation()
	{
	}

	// Setup any memory of a animation this animal has
	internal virtual void AnimationSetup()
	{
	}
}
