/*
 * Drives one cub that follows a player-controlled mother. Each Update handles sounds, hunger,
 * darkness and fear, then advances a food state machine (NORMAL, FOOD, BITING, EATING, with
 * STARVING, HIT, PINNED and FREEZE as side states). Each FixedUpdate picks a goal through GetGoal,
 * follows a NavManager path when one exists, applies a movement force and blends the walk, run and
 * sneak animations from the resulting speed. The PlayerPhysics in _player is the shared hub: the
 * cub registers with it, reads its position, food and sneaking state, and reports starvation,
 * death and deregistration back to it. Size grows through feeding and drives scale, hunger time,
 * fear time and speed, and a path longer than MAX_NODE_COUNT or a long stall teleports the cub
 * beside the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerChild : GrytMovement
{
	#region FIELDS
	private const float END_SIZE = 1f;
	/// <summary>
	/// Hunger limit in seconds is Lerp(HUNGER_TIME_MIN, HUNGER_TIME_MAX, GetSizeMod), so a cub at
	/// size 0 starves after 900 s and one at MAX_SIZE after 1800 s.
	/// </summary>
	private const float HUNGER_TIME_MAX = 1800;
	private const float HUNGER_TIME_MIN = 900;
	/// <summary>
	/// Scare returns Lerp(MAX_SCARE_TIME, MIN_SCARE_TIME, GetSizeMod), so smaller cubs stay scared
	/// longer: 11 s at size 0 and 7 s at size 40.
	/// </summary>
	private const float MIN_SCARE_TIME = 7;
	private const float MAX_SCARE_TIME = 11;
	/// <summary>
	/// Seconds spent out of light, while not hiding and not immune, before CheckDarkness kills the
	/// cub.
	/// </summary>
	private const float DARKNESS_DEATH = 10f;
	private const float ACCELERATION_GRAZING_MOD = 0.3f;
	private const float MAX_SIZE = 40f;
	private const int IDLE_NUMBER = 8;
	private const float BARK_DELAY = 1f;
	private const float RANDOM_BARK_OFFSET = 0.25f;
	/// <summary>
	/// Once the player's LevelDeaths reaches this count, ImmuneDarkness is true, so the cub is no
	/// longer scared and darkness no longer kills it.
	/// </summary>
	private const int DARKNESS_IMMUNITY = 2;
	/// <summary>
	/// RecalculatePath teleports the cub when a path has more nodes than this, unless it is running
	/// to a _runTo target.
	/// </summary>
	private const int MAX_NODE_COUNT = 8;
	private const float MIN_GRAZE_TIME = 10f;
	private const float MAX_GRAZE_TIME = 25f;
	private const float MIN_TURN_DELAY = 5f;
	private const float MAX_TURN_DELAY = 25f;
	/// <summary>
	/// Starting value of _teleportFade. GetAlphaColor uses 1 - fade/2 for alpha, and the fade drops
	/// by 1 per second, so the cub is invisible right after teleporting and opaque 2 s later.
	/// </summary>
	private const float FADE_TELEPORT = 2f;
	private const float FADE_IN_TIME = 0.3f;
	private const float FADE_OUT_TIME = 1.5f;
	private const float TELEPORT_TIME = 10f;
	private const float GRAZING_DELAY = 1f;
	private const float DISTANCE_MOD = 0.5f;
	private const float MIN_DIST = 0.75f;
	private const float MIN_ROT = 1f;
	private const float MAX_ROT = 0.8f;
	/// <summary>
	/// Speed thresholds on _currentMagnitude for the animation properties: below 0.25 is idle,
	/// below 1.25 is sneak, 3 or more is run, and anything else is walk.
	/// </summary>
	private const float RUN_LIMIT = 3f;
	private const float SNEAK_LIMIT = 1.25f;
	private const float IDLE_LIMIT = 0.25f;
	#endregion

	#region PUBLIC_FIELDS
	public ChildSoundContainer[] _childSounds;
	public PlayerPhysics _player;
	#endregion

	#region PRIVATE_FIELDS
	private ChildState _currentState;
	/// <summary>
	/// Horizontal offset from the player's position that the cub aims for in NORMAL state. The
	/// grazing code in Update rotates it around the player.
	/// </summary>
	private Vector3 _anchorPosition;
	private Vector3 _startScale;
	private bool _canRun = true;
	private float _grazeDirection = 1;
	private string _currentIdle = "idle_01";
	public float _sizeMod;
	private int _childNumber;
	private float _size;
	private float _idleTimer;
	private IdleState _idleState;
	private bool _searchesForFood = true;
	private bool _canIdle = true;
	private bool _canBoost = true;
	private bool _hiding;
	private bool _safe;
	/// <summary>
	/// Seconds of fear left. IsScared is true while this is above zero.
	/// </summary>
	private float _scaredTimer;
	private float _darknessTimer;
	private float _teleportTimer;
	private float _teleportFade;
	private bool _inLight = true;
	/// <summary>
	/// Alpha factor from 0 to 1. It rises to 1 in FADE_IN_TIME while lit and falls to 0 over
	/// FADE_OUT_TIME in darkness.
	/// </summary>
	private float _lightnessTimer = 1f;
	private NavNode _scaredNode;

	private Food _currentFood;
	/// <summary>
	/// Nearby free food, found afresh on every GetGoal call, which clears it first. _currentFood,
	/// by contrast, is the food the cub has committed to.
	/// </summary>
	private Food _closeFood;
	private Transform _mouth;
	public Transform _waveEffect;
	public Transform _fireEffect;
	private Animation _animation;
	private AnimationGroup _walkGroup;
	private AnimationGroup _runGroup;
	private AnimationGroup _sneakGroup;
	private Material _childMaterial;
	private float _animationOffset;
	private float _currentMagnitude;
	public float _startHunger;
	public bool _limitFoodHack;
	public Color _wetColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	private float _timeSinceFed;
	private bool _doesDesaturate = true;
	private float _currentDesaturation;
	private float _barkDelay;
	private float _hungerMod = 1f;
	#endregion

	#region PROPERTIES
	public bool FarFromMother { get { return _farFromMother; } }
	public float Size { get { return _size; } }
	public float GetSizeMod { get { return _size / MAX_SIZE; } }
	public float TimeSinceFed { get { return _timeSinceFed; } }
	public ChildState CurrentState { get { return _currentState; } }
	public bool Hiding { get {return _hiding;} }
	public bool Safe { get { return _safe; } }
	public bool InLight { get { return _inLight; } }
	public bool CanIdle { get { return _canIdle; } set { _canIdle = value; } }
	public bool CanBoost { get { return _canBoost; } set { _canBoost = value; } }
	public Food CurrentFood { get { return _currentFood; } }
	public Vector3 AnchorPosition
	{
		get
		{
			Vector3 a = _anchorPosition;
			// While grazing, the anchor is pushed outward by childNumber * 0.5 + 0.75. For
			// example, child 2 aims 1.75 units further out along its anchor direction.
			if(IsGrazing()) a += a.normalized * ((float)_childNumber * DISTANCE_MOD + MIN_DIST);
			return a;
		}
		set { _anchorPosition = value; }
	}
	
	private float GetAnchorRotationSpeed()
	{
		// Example: at GetSizeMod 0.5 and child 2, Lerp(1, 0.8, 0.5) - 2/4 * 0.5 = 0.9 - 0.25 =
		// 0.65.
		return Mathf.Lerp(MIN_ROT, MAX_ROT, GetSizeMod) - (float)_childNumber/4f * DISTANCE_MOD;
	}

	internal override float GetRadius()
	{
		return _collider.radius * transform.lossyScale.x;
	}
	#endregion

	private List<NavNode> _currentPath;
	private NavNode _currentNode;
	private bool _farFromMother;
	private Transform _runTo;

	public bool IsGrazing()
	{
		// Grazing only counts once CheckGrazing has held its conditions for GRAZING_DELAY (1 s) in
		// a row.
		return _grazingTimer >= GRAZING_DELAY && _idleState == IdleState.GRAZING;
	}

	public bool IsIdling()
	{
		return IsGrazing() || IDLEANIMATION;
	}

	public bool IsScared()
	{
		// While the cub is in darkness and not hiding, Update keeps _scaredTimer at float.Epsilon
		// or above, so fear lasts until light, hiding or immunity ends it.
		return _scaredTimer > 0 && !ImmuneDarkness();
	}

	public bool ImmuneDarkness()
	{
		return _player.LevelDeaths >= DARKNESS_IMMUNITY;
	}

	private float _grazingTimer;
	private void CheckGrazing()
	{ 
		// Any state other than NORMAL, or a sneaking player, resets the grazing timer so grazing
		// has to build up again from zero.
		if(_currentState != ChildState.NORMAL || _player.IsSneaking())
		{
			_grazingTimer = 0;
			return;
		}
		// GetGoal also recomputes _closeFood as a side effect. The timer grows only while the
		// player moves slower than 0.5 and the cub is within 4 units of its goal.
		if(!IsScared() && _player.Velocity.magnitude < DISTANCE_MOD && Vector3.Distance(transform.position, GetGoal()) < 4) _grazingTimer += Time.deltaTime;
		else _grazingTimer = 0;
	}

	public bool IsStarving()
	{
		if(_currentState == ChildState.STARVING) return true;
		// Example: at size 20, GetSizeMod is 0.5, so the limit is 1350 s. The ratio is clamped, so
		// it equals 1 only once _timeSinceFed reaches the limit.
		float lerp = Mathf.Clamp01(_timeSinceFed / Mathf.Lerp(HUNGER_TIME_MIN, HUNGER_TIME_MAX, GetSizeMod));
		return lerp == 1f;
	}

	private void CheckDarkness()
	{
		// Light or immunity fades alpha back in and clears the darkness count. Darkness counts up
		// and fades the cub out over 1.5 s.
		if(_inLight || ImmuneDarkness())
		{
			_lightnessTimer = Mathf.MoveTowards(_lightnessTimer, 1f, Time.deltaTime/FADE_IN_TIME);
			_darknessTimer = 0;
		}
		else
		{
			_darknessTimer += Time.deltaTime;
			_lightnessTimer = Mathf.MoveTowards(_lightnessTimer, 0f, Time.deltaTime/FADE_OUT_TIME);
			// Kill destroys the gameObject, but the sound and CalmDown calls still run within the
			// same frame.
			if(_darknessTimer >= DARKNESS_DEATH && !Hiding)
			{
				Kill();
				PlayChildSound(ChildSoundContainer.ChildSoundType.DEATH_BY_NIGHT);
				_player.CalmDown();
			}
		}
	}

	public void DeregisterChild()
	{
		_player.DeregisterChild(this);
		Destroy(gameObject);
	}

	public void Kill()
	{
		_player.KillChild(this);
		Destroy(gameObject);
	}

	private Food CloseFood(out Vector3 p)
	{
		// When the cub is already committed to _currentFood, it does not look for nearby food, and
		// p is zero.
		if(_currentFood != null) { p = Vector3.zero; return null; }
		Collider[] foods = Physics.OverlapSphere(transform.position, 20f, FOOD_MASKS);
		Food closestFood = null;
		float closeFoodDist = float.PositiveInfinity;
		foreach(Collider c in foods)
		{
			if(c.tag != "Food") continue;
			Food food = c.GetComponent<Food>();
			float dist = Vector3.Distance(transform.position, food.transform.position);
			// FOREST_LARGE food counts anywhere within the 20-unit sphere. Other food must be
			// closer than 12, not already BeingEaten, and NavManager.RayPositions between cub and
			// food must return false.
			bool allowedToConsume = food._type == Food.FoodType.FOREST_LARGE || dist < 12;
			if(!food.BeingEaten && dist < closeFoodDist && allowedToConsume && !NavManager.RayPositions(transform.position, c.transform.position))
			{
				closestFood = food;
				closeFoodDist = dist;
			} 
		}
		if(closestFood != null)
		{
			// The nearest candidate is kept only if it lies within 25 units of the player
			// (FOREST_LARGE) or 18 units (any other type).
			float maxDist = closestFood._type == Food.FoodType.FOREST_LARGE ? 25 : 18;
			if(Vector3.Distance(closestFood.transform.position, _player.transform.position) <= maxDist)
			{
				// The goal sits 1.5 units past the food along the anchor direction. It is then
				// snapped onto Terrain with a downward linecast 10 units long for FOREST_LARGE and
				// 1 unit otherwise.
				p = closestFood.transform.position + _anchorPosition.normalized * FADE_OUT_TIME;
				float scale = closestFood._type == Food.FoodType.FOREST_LARGE ? 10 : 1;
				int layerMask = 1 << LayerMask.NameToLayer("Terrain");
				RaycastHit hit;
				if(Physics.Linecast(p+Vector3.up, p-Vector3.up*scale, out hit, layerMask)) p = hit.point;
				return closestFood;
			}    
		}
		p = Vector3.zero;
		return null;
	}

	private void CheckForFood()
	{ 
		// Food not held in the mouth that has drifted more than 30 units from the player is
		// dropped as a target, and the path is rebuilt toward the next target.
		bool wrongFood = _currentFood != null && _currentFood.transform.parent != _mouth && Vector3.Distance(_currentFood.transform.position, _player.transform.position) > 30;
		// No new search happens while the cub is starving, biting or eating. With _limitFoodHack
		// set, it also holds on to any committed food other than ALIVE_LARGE.
		if(wrongFood || (_limitFoodHack && _currentState != ChildState.STARVING && _currentFood != null && _currentFood._type != Food.FoodType.ALIVE_LARGE) || (_currentState == ChildState.STARVING || _currentState == ChildState.BITING || _currentState == ChildState.EATING))
		{
			if(wrongFood)
			{
				SetState(ChildState.NORMAL);
				_currentFood.RemoveChild(this);
				_currentFood = null;
				RecalculatePath();
			}
			return;
		}
		// First pass: around the player, only ALIVE_LARGE food is taken as a new target, choosing
		// the one nearest the player. The current food makes the method return at once, with no
		// change.
		Collider[] foodColliders = Physics.OverlapSphere(_player.transform.position, 30f, FOOD_MASKS);
		float closestFoodDistance = float.PositiveInfinity;
		Food foundFood = null;
		foreach(Collider c in foodColliders)
		{
			float dist = Vector3.Distance(c.transform.position, _player.transform.position);
			if(c.tag != "Food" || dist > 30) continue;
			Food food = c.GetComponent<Food>();
			if(_currentFood == food || (!_currentFood && food._type == Food.FoodType.ALIVE_LARGE))
			{
				if(_currentFood == food) return;
				else if(dist > closestFoodDistance) continue;
				foundFood = food;
				closestFoodDistance = dist;
			}
		} 
		if(foundFood != null)
		{
			_currentFood = foundFood.SetChild(this);
			SetState(ChildState.FOOD);
			RecalculatePath();
			return;
		}
		// With _limitFoodHack set and the cub not starving, no free food is searched for.
		if(_limitFoodHack && _currentState != ChildState.STARVING) return;
		// Second pass: within 20 units of the cub, the first collider in result order wins. It
		// must be ALIVE_LARGE, or free food the player allows, and must be no more than 30 from
		// the player, with NavManager.RayPositions returning false.
		foodColliders = Physics.OverlapSphere(transform.position, 20f, FOOD_MASKS);
		foreach(Collider c in foodColliders)
		{
			if(c.tag != "Food" || Vector3.Distance(c.transform.position, _player.transform.position) > 30 || NavManager.RayPositions(transform.position, c.transform.position)) continue;
			Food food = c.GetComponent<Food>();
			if(_currentFood == food || (!_currentFood && (food._type == Food.FoodType.ALIVE_LARGE || (food.IsFree && _player.AllowFood(this, food)))))
			{
				if(_currentFood == food) return;
				_currentFood = food.SetChild(this);
				SetState(ChildState.FOOD);
				RecalculatePath();
				return;
			}
		}
		// Neither pass found the current food again, so the cub releases it and returns to NORMAL.
		if(_currentFood != null)
		{
			SetState(ChildState.NORMAL);
			_currentFood.RemoveChild(this);
			_currentFood = null;
		}
	}

	public void FoodReset()
	{
		_animation.Stop("pick_up_apple");
		// Picking up stopped, so the cub drops to STARVING if hunger is full, otherwise back to
		// NORMAL.
		if(IsStarving()) SetState(ChildState.STARVING);
		else SetState(ChildState.NORMAL);
	}

	public void SetState(ChildState state)
	{
		_currentState = state;
		// Every state except STARVING restores rotation-only freezing and takes the cub off the
		// player's starving list. Only STARVING freezes the cub completely.
		if(_currentState != ChildState.STARVING) 
		{
			_rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
			_player.RemoveFromStarving(this);
		}
		if(_currentState == ChildState.PINNED)
		{
			// Pinning hands the cub over: it leaves the player's list, physics and collider stop,
			// and the ground normal is reset to up.
			_player.DeregisterChild(this);
			_rigidbody.detectCollisions = false;
			_rigidbody.isKinematic = true;
			collider.enabled = false;
			_animation.CrossFade("birdy_nam_nam");
			_groundNormal = Vector3.up;
		}
		else if(_currentState == ChildState.HIT)
		{
			_animation.CrossFade("water_shake", 0.15f);
		}
		else if(_currentState == ChildState.STARVING)
		{
			_rigidbody.constraints = RigidbodyConstraints.FreezeAll;
			_player.AddToStarving(this);
			// Random.Range(1,4) with ints gives 1 to 3, matching the sleep_01 to sleep_03 clips
			// set to loop in AnimationSetup.
			_animation.CrossFade("sleep_0"+Random.Range(1,4), 0.5f);
		}
		else if(_currentState == ChildState.FREEZE)
		{
			_animation.Play(_currentIdle);
		}
	}

	public void SetCanRun(bool r)
	{
		_canRun = r;
	}

	public void HitByWave(Vector3 v)
	{
		// A wave effect is attached in every case. Out of cover the cub enters HIT and gets a push
		// of v * 15. In cover it gets a v * 10 push and a head shake unless sneaking, and when
		// sneaking only the shake and sound.
		Transform effect = (Transform)Instantiate(_waveEffect, transform.position, Quaternion.identity);
		effect.parent = transform;
		effect.forward = GetDirection();
		if(!_safe)
		{
			SetState(ChildState.HIT);
			Push(v*15f);
		}
		else if(!IsSneaking())
		{
			Push(v*10f);
			_animation.Play("water_shake_head");
			PlayChildSound(ChildSoundContainer.ChildSoundType.SHAKE);
		}
		else
		{
			_animation.Play("water_shake_head");
			PlayChildSound(ChildSoundContainer.ChildSoundType.SHAKE);
		}
	}

	public void SetRunTo(Transform rt)
	{
		_runTo = rt;
		RecalculatePath();
	}

	public void ClearRunTo()
	{
		_runTo = null;
	}
	
	public void Bark()
	{
		if(IsTurning()) return;
		// Barks are ignored during a 180-degree turn. Otherwise the bark plays after 0.75 to 1.25
		// s, counted down in Update only in NORMAL state.
		_barkDelay = BARK_DELAY + Random.Range(-RANDOM_BARK_OFFSET, RANDOM_BARK_OFFSET);
	}

	public void SearhForFood(bool a)
	{
		_searchesForFood = a;
	}

	public void SetInLight(bool l)
	{
		_inLight = l;
		// Footsteps follow the light. Entering light clears the darkness count and the hiding
		// flag.
		_footstepsActive = _inLight;
		if(_inLight)
		{
			_darknessTimer = 0;
			_hiding = false;
		}
	}

	public void SetInvincible(bool i)
	{
		_hiding = i;
	}

	public void SetDesaturate(bool d)
	{
		_doesDesaturate = d;
	}

	public void SetHungerMod(float m)
	{
		_hungerMod = m;
	}

	private Vector3 GetGoal()
	{
		_closeFood = null;
		// Goal priority: the _runTo target, then the scared node (or its current spot) when scared
		// or in a locked state, then a slot around ALIVE_LARGE food, then nearby food, then the
		// regular anchor spot, and finally the current food.
		if(_runTo) return _runTo.position;
		if((IsScared() && !Hiding) || _currentState == ChildState.PINNED || _currentState == ChildState.HIT || _currentState == ChildState.STARVING || _currentState == ChildState.FREEZE) 
		{
			return (_scaredNode)? _scaredNode.transform.position + AnchorPosition : transform.position;
		}
		Vector3 pos = transform.position;
		if(!IsScared() && _currentFood && _currentFood._type == Food.FoodType.ALIVE_LARGE)
		{
			// Cubs spread evenly around large prey. With 4 cubs, child 1 stands at 1/4 * 360 = 90
			// degrees, 0.5 units from the food. A lone cub uses 0.5, which is 180 degrees.
			float mod = _player.Children.Count > 1 ? (float)_childNumber/_player.Children.Count : (float)DISTANCE_MOD;
			Quaternion look = Quaternion.AngleAxis(mod*360f, Vector3.up);
			pos = Vector3.forward*DISTANCE_MOD;
			pos = look*pos;
			pos += _currentFood.transform.position;
			RaycastHit hit;
			if(Physics.Linecast(pos+Vector3.up, pos-Vector3.up, out hit, RAY_MASKS)) pos = hit.point;
			return pos;
		}
		if(!IsScared() && !_player.IsSneaking() && !_player.IsSprinting() && _searchesForFood && !_limitFoodHack) _closeFood = CloseFood(out pos);
		// Nearby food only becomes the goal while the player carries no food.
		if(_closeFood && !_player.HasFood) return pos;
		if(_currentState == ChildState.NORMAL) return GetRegularPosition();
		// Reached in non-NORMAL states such as FOOD, BITING or EATING, where _currentFood is
		// expected to be set.
		return _currentFood.transform.position;
	}
	#region HELPERS
		
	private Vector3 GetRegularPosition() { return GetRegularPosition(false); }

	private Vector3 GetRegularPosition(bool ignoreSearch)
	{
		// Searching means the player has no food (or _limitFoodHack is set) and the cub is more
		// than 10 units away. The cub then heads for the player position itself instead of its
		// anchor spot.
		bool searching = (!_player.HasFood || _limitFoodHack) && Vector3.Distance(transform.position, _player.transform.position) > 10;
		if(ignoreSearch) searching = false;
		Vector3 npos = searching? _player.GetPlayerPosition() : _player.GetPlayerPosition() + AnchorPosition;
		RaycastHit hit;
		if((searching == false && !_limitFoodHack && Physics.Linecast(_player.GetPlayerPosition(), npos, out hit, RAY_MASKS)) || ((searching == true || _limitFoodHack) && Physics.Linecast(_player.GetPlayerPositionAbsolute(), npos, out hit, RAY_MASKS)))
		{
			// When the line to the goal is blocked, the goal is pulled in to 0.75 short of the hit
			// along the anchor direction. For example, a hit at 3 units puts the goal 2.25 units
			// from the player.
			return (searching == false && !_limitFoodHack)? _player.GetPlayerPosition() + Mathf.Clamp(hit.distance-MIN_DIST, 0f, float.PositiveInfinity)*AnchorPosition.normalized : _player.GetPlayerPositionAbsolute() + Mathf.Clamp(hit.distance-MIN_DIST, 0f, float.PositiveInfinity)*AnchorPosition.normalized;
		}
		return npos;
	}

	private Vector3 GetGroundPos(Vector3 p)
	{
		int layerMask = 1 << LayerMask.NameToLayer("Terrain");
		RaycastHit hit;
		if(Physics.Linecast(p+Vector3.up*1f, p-Vector3.up*3f, out hit, layerMask)) p = hit.point;
		// The height is replaced with the cub's own, so the direction built from this point is
		// horizontal.
		p.y = transform.position.y;
		return p;
	}

	public int GetChildNumber()
	{
		return _childNumber;
	}

	public void SetChildNumber(int n)
	{
		_childNumber = n;
		Renderer r = _graphics.Find("_animation/badger_Root/badger").renderer;
		// Writing to .material right after setting sharedMaterial gives this renderer its own
		// material instance. The colour and _Lerp changes in Update then touch only this cub.
		r.sharedMaterial = _player._childMaterials[n];
		_childMaterial = r.material;
	}
	public override void Start () 
	{
		base.Start();
		_player.RegisterChild(this);
		_mouth = transform.Find("_graphics/_animation/badger_Root/badger_Hips/badger_Spine/badger_Spine1/badger_Spine2/badger_Neck/badger_Head/badger_Jaw/_mouth");
		// Each cub's animation speed is offset by ±10 to 30 percent, with a random sign, so
		// siblings do not move in step.
		_animationOffset = Random.Range(0.1f, 0.3f) * (Random.Range(0f, 1) < 0.5f? -1 : 1);
		AnimationSetup();
		_startScale = transform.localScale;
		// The initial anchor is the horizontal offset between player and cub at spawn.
		_anchorPosition = _player.transform.position - transform.position;
		_anchorPosition.y = 0;
		SetSpeedMod();
		_size += _sizeMod * MAX_SIZE;
		UpdateSize();
		// _startHunger is a fraction of the size-based hunger limit. For example, 0.5 at size 0
		// starts the cub 450 s into hunger.
		_timeSinceFed = _startHunger * Mathf.Lerp(HUNGER_TIME_MIN, HUNGER_TIME_MAX, GetSizeMod);
		foreach(ChildSoundContainer soundContainer in _childSounds) soundContainer.Setup();
	}

	/// <summary>
	/// A far cub that can boost gets sprint mod 1. Otherwise it scales from 0.5 at size 0 to 1 at
	/// MAX_SIZE.
	/// </summary>
	private void SetSpeedMod() { SetSprintMod(_farFromMother && _canBoost ? 1f : 0.5f + GetSizeMod*DISTANCE_MOD); }
	/// <summary>
	/// Example: lossyScale.x 0.6 gives (1 - 0.6) * 0.5 = 0.2. Scale 1 or more gives 0.
	/// </summary>
	internal override float RayMod() { return Mathf.Clamp01(1f - transform.lossyScale.x) * 0.5f; }
	internal override float RadiusAmount() { return 0.5f; }

	private bool CanTurn() 
	{ 
		return _idleState == IdleState.STANDING_STILL && _canIdle && _currentIdle != "kid_jump" && !IsSneaking(); 
	}

	private bool IsTurning()
	{
		return _animation.IsPlaying("turn180_left") || _animation.IsPlaying("turn180_right");
	}

	private void StartIdling()
	{
		if(_player.IsSneaking())
		{ 
			_idleState = IdleState.STANDING_STILL;
			_currentIdle = "sneak_idle";
			return;
		}
		if(_currentState == ChildState.EATING && !_currentFood.CanPickup) return;
		if((!_player.HasFood && !_closeFood) || _limitFoodHack)
		{
			// When allowed to idle, a cub has a 35 percent chance to graze. Random.Range(1,
			// IDLE_NUMBER+1) picks idle_01 to idle_08.
			if(_canIdle) _idleState = Random.Range(0, 1f) <= 0.35f ? IdleState.GRAZING : IdleState.STANDING_STILL;
			else _idleState = IdleState.STANDING_STILL;
			_currentIdle = "idle_0"+Random.Range(1, IDLE_NUMBER+1);
			if(_idleState == IdleState.GRAZING) _grazeDirection = Random.Range(0,1f) >= 0.5f ? 1 : -1;
		}
		else 
		{
			_idleState = IdleState.STANDING_STILL;
			_currentIdle = "kid_jump";
		}
		// Standing cubs that can turn wait 5 to 25 s before a 180-degree turn. Grazing cubs graze
		// for 10 to 25 s before choosing a new idle.
		if(CanTurn()) _idleTimer = Random.Range(MIN_TURN_DELAY, MAX_TURN_DELAY);
		else if(_idleState == IdleState.GRAZING) _idleTimer = Random.Range(MIN_GRAZE_TIME, MAX_GRAZE_TIME);
	}

	private void StartTurn()
	{
		_idleState = IdleState.TURNING;
		_animation.CrossFade(Random.Range(0, 1f) > 0.5f ? "turn180_left" : "turn180_right");
		PlayChildSound(ChildSoundContainer.ChildSoundType.TURN);
	}

	private void UpdateSounds(float dt)
	{
		foreach(ChildSoundContainer soundContainer in _childSounds) soundContainer.Update(dt, _mouth);
	}

	public void SetSoundsActive(ChildSoundContainer.ChildSoundType type, bool a)
	{
		foreach(ChildSoundContainer soundContainer in _childSounds) if(soundContainer._type == type) soundContainer.SetPlaying(a);
	}

	public void PlayChildSound(ChildSoundContainer.ChildSoundType type)
	{
		foreach(ChildSoundContainer soundContainer in _childSounds) if(soundContainer._type == type) soundContainer.PlaySound(_mouth);
	}
	public void BeginPickup()
	{
		_animation.CrossFade("pick_up_apple");
		SetState(ChildState.BITING);
	}

	public override void PickUpCurrentFood()
	{
		if(_currentFood == null) return;
		_currentFood.Pickup(true, _mouth);
	}

	private void DropFood()
	{
		// Only food actually parented to the mouth is dropped.
		if(_currentFood == null || _currentFood.transform.parent != _mouth) return;
		_currentFood.transform.parent = null;
		_currentFood.Drop();
		_currentFood.RemoveChild(this);
		_currentFood = null;
		_animation.Stop("apple_picked");
		if(_currentState == ChildState.BITING || _currentState == ChildState.EATING)
		{
			SetState(ChildState.NORMAL);
		}
	}

	public override void SetBurning(Vector3 dir, bool burn)
	{
		base.SetBurning(dir, burn);
		if(burn)
		{
			PlayChildSound(ChildSoundContainer.ChildSoundType.BURN);
			Transform effect = (Transform)Instantiate(_fireEffect, transform.position, Quaternion.identity);
			effect.parent = transform;
			effect.localEulerAngles = new Vector3(270, 90, 0);
		}
		// Food burning in the mouth loses its Food tag before it is dropped, so the tag checks in
		// the food searches skip it.
		if(_currentFood != null && _currentFood.transform.parent == _mouth) _currentFood.gameObject.tag = "Untagged";
		DropFood();
	}

	public void Feed(float a)
	{
		// Feeding caps size at MAX_SIZE, resets hunger and clears the food target. It does not
		// call UpdateSize.
		_size = Mathf.Min(_size + a, MAX_SIZE);
		_currentFood = null;
		_timeSinceFed = 0;
		SetState(ChildState.NORMAL);
	}

	private void UpdateSize()
	{
		transform.localScale = Vector3.Lerp(_startScale, Vector3.one * END_SIZE, GetSizeMod);
	}

	internal override void PlayRandomLook()
	{
		string s = LOOK_ANIMATIONS[Random.Range(0, LOOK_ANIMATIONS.Length)];
		if(s == "look_up_01" || s == "look_up_02") PlayChildSound(ChildSoundContainer.ChildSoundType.LOOK_UP);
		else PlayChildSound(ChildSoundContainer.ChildSoundType.SNIFF);
		_animation.CrossFade(s);
		// The next random look is scheduled from the length of the clip just started.
		RandomizeLookDelay(_animation[s].length);
	}

	private void ResetIdle()
	{
		_currentIdle = "idle_01";
	}

	public bool CheckDroppedFood(Food f)
	{
		// A dropped food item within 1 unit of the mouth is claimed at once and picking up begins.
		if(Vector3.Distance(_mouth.position, f.transform.position) <= 1f)
		{
			_currentFood = f;
			_currentFood.SetChild(this);
			BeginPickup();
			return true;
		}
		return false;
	}
	#endregion
	
	public override void Update () 
	{
		// While paused, the cub's whole update, including the base one, is skipped.
		if(MenuBase.Paused) return;
		base.Update();
		float dt = Time.deltaTime;
		if(_player != null && _player.enabled)
		{
			SetSoundsActive(ChildSoundContainer.ChildSoundType.HAPPY_YELPING, _player.HasFood && !_limitFoodHack);
			SetSoundsActive(ChildSoundContainer.ChildSoundType.FOOD_YELPING, _currentFood != null || _closeFood != null);
			SetSoundsActive(ChildSoundContainer.ChildSoundType.DISTANCE_WHIMPER, !_inLight || _farFromMother);
			SetSoundsActive(ChildSoundContainer.ChildSoundType.FOOD_WHIMPER, _currentState == ChildState.STARVING);
		}
		else 
		{
			SetSoundsActive(ChildSoundContainer.ChildSoundType.HAPPY_YELPING, false);
			SetSoundsActive(ChildSoundContainer.ChildSoundType.FOOD_YELPING, false);
			SetSoundsActive(ChildSoundContainer.ChildSoundType.DISTANCE_WHIMPER, false);
			SetSoundsActive(ChildSoundContainer.ChildSoundType.FOOD_WHIMPER, false);
		}
		// The player's darkness timer sound is stopped and replayed on every frame the cub stays
		// in the dark.
		if(!_inLight && !ImmuneDarkness()) 
		{
			_player.StopFadeOutPlayerSound(PlayerSoundContainer.PlayerSoundType.DARKNESS_TIMER);
			_player.PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.DARKNESS_TIMER);
		}
		UpdateSounds(dt);
		CheckGrazing();
		CheckDarkness();
		SetSpeedMod();
		bool wasScared = IsScared();
		// Fear drains twice as fast in light. In darkness without hiding, the floor is
		// float.Epsilon rather than 0, so the cub stays scared.
		_scaredTimer = Mathf.Max(_scaredTimer-dt * ((_inLight)? 2f : 1f), _inLight || Hiding ? 0f : float.Epsilon);
		_teleportFade = Mathf.MoveTowards(_teleportFade, 0f, Time.deltaTime);
		// The frame fear ends, the movement mod, scared node and path are reset.
		if(!IsScared() && wasScared) ResetScared();

		if(IsGrazing() && !_closeFood)
		{
			// The anchor orbits the player at 35 degrees per second times the rotation speed, in
			// the chosen graze direction.
			Quaternion grazingRotation = Quaternion.AngleAxis(dt * 35f * GetAnchorRotationSpeed() * _grazeDirection, Vector3.up);
			_anchorPosition = grazingRotation * _anchorPosition;
		}
		
		CheckForFood();
		if(_currentState == ChildState.EATING)
		{
			bool f = false;
			// Food that can be picked up is eaten through Eat, which grows _size by ref. Other
			// food is shared through EatLarge with the count of non-starving children.
			if(_currentFood.CanPickup)
			{
				f = _currentFood.Eat(Time.deltaTime, ref _size);
				_size = Mathf.Min(_size, MAX_SIZE);
				_animation.CrossFade("eat_apple");
			}
			else 
			{
				TurnTowards(Vector3.Normalize(_currentFood.transform.position - transform.position));
				f = _currentFood.EatLarge(_player.Children.Count - _player.StarvingChildren.Count);
				_animation.CrossFade("eat_fox");
			}
			if(f)
			{
				_timeSinceFed = 0f;
				SetState(ChildState.NORMAL);
				_player.PlayFedSound();
			}
			UpdateSize();
		}
		else if(_currentState == ChildState.FOOD)
		{
			// In FOOD state, the cub reaches its target when the mouth is within 1 unit of
			// ALIVE_LARGE food or 0.75 units of any other food.
			if(Vector3.Distance(_mouth.position, _currentFood.transform.position) <= (_currentFood._type == Food.FoodType.ALIVE_LARGE ? 1f : _currentState == ChildState.STARVING ? 2f : 0.75f))
			{
				if(_currentFood._type != Food.FoodType.ALIVE_LARGE)
				{
					BeginPickup();
				}
				else
				{
					_currentFood.AddChild(this);
					SetState(ChildState.EATING);
				}
			}
			if(IsIdling() && _currentFood._type == Food.FoodType.ALIVE_LARGE) TurnTowards(Vector3.Normalize(_currentFood.transform.position - transform.position));
		}
		else if(_currentState == ChildState.BITING)
		{
			if(_currentFood && _currentFood.Active && _currentFood.transform.parent != _mouth)
			{
				// Loose food is drawn toward the mouth offset, scaled by mouth size, while keeping
				// its own height.
				Vector3 pos = _mouth.position + _currentFood._offset*_mouth.lossyScale.x;
				pos.y = _currentFood.transform.position.y;
				_currentFood.transform.position = Vector3.Lerp(_currentFood.transform.position, pos, Time.deltaTime*TURN_SPEED_WALK);
			}
			Vector3 fpos = transform.InverseTransformPoint(_currentFood.transform.position);
			fpos.y = 0;
			TurnTowards(fpos.normalized, 4f);
			// pick_up_apple is ClampForever, so normalizedTime reaches and holds about 1 at the
			// end, which moves the cub to EATING.
			if(_animation["pick_up_apple"].normalizedTime >= 0.99f) SetState(ChildState.EATING);
		}
		else if(_currentState == ChildState.NORMAL)
		{
			// The random look countdown pauses while sprinting or turning.
			if(!IsSprinting() && !IsTurning()) _randomLookTimer -= Time.deltaTime; 
			if(_randomLookTimer <= 0) PlayRandomLook();
			if(_barkDelay > 0)
			{
				_barkDelay -= Time.deltaTime;
				if(_barkDelay <= 0) 
				{
					_animation.CrossFade("bark");
					PlayChildSound(_farFromMother ? ChildSoundContainer.ChildSoundType.YELP : ChildSoundContainer.ChildSoundType.BARK);
				}
			}
			if(IsIdling())
			{
				if(!IsTurning() && CanTurn())
				{
					_idleTimer -= dt;
					if(_idleTimer <= 0) StartTurn();
				}
				else if(_idleState == IdleState.TURNING && !IsTurning()) StartIdling();
				else if(_idleState == IdleState.GRAZING)
				{
					_idleTimer -= dt;
					if(_idleTimer <= 0) StartIdling();
				}
			}
		}
		else if(_currentState == ChildState.HIT && !_animation.IsPlaying("water_shake")) SetState(ChildState.NORMAL);

		UpdateDesaturation(dt);
		// During either shake animation, the tint moves from _wetColor to white as the clip plays.
		if(_animation.IsPlaying("water_shake")) _childMaterial.color = Color.Lerp(GetAlphaColor(_wetColor), GetAlphaColor(Color.white), _animation["water_shake"].normalizedTime);
		else if(_animation.IsPlaying("water_shake_head")) _childMaterial.color = Color.Lerp(GetAlphaColor(_wetColor), GetAlphaColor(Color.white), _animation["water_shake_head"].normalizedTime);
		else _childMaterial.color = GetAlphaColor(Color.white);
	}

	private Color GetAlphaColor(Color c)
	{
		// Alpha is the smaller of the teleport fade-in and the darkness fade. For example, 1 s
		// after a teleport in full light the alpha is 0.5.
		float teleport = 1f - _teleportFade/FADE_TELEPORT;
		float light = _lightnessTimer;
		c.a = Mathf.Min(teleport, light);
		return c;
	}

	private void UpdateDesaturation(float dt)
	{
		if(_doesDesaturate) _timeSinceFed += dt * _hungerMod;
		float lerp = Mathf.Clamp01(_timeSinceFed / Mathf.Lerp(HUNGER_TIME_MIN, HUNGER_TIME_MAX, GetSizeMod));
		// Desaturation jumps up to the hunger ratio at once but falls by at most 0.5 per second.
		// After feeding from full hunger, it takes 2 s to clear.
		_currentDesaturation = Mathf.Clamp(lerp, _currentDesaturation - dt/2f, lerp);
		_childMaterial.SetFloat("_Lerp", _currentDesaturation);
		// Full hunger starves the cub unless it is already starving, biting, eating or hiding.
		if(_currentState != ChildState.STARVING && _currentState != ChildState.BITING && _currentState != ChildState.EATING && lerp == 1 && _hiding == false) SetState(ChildState.STARVING);
		if(_limitFoodHack && _player.TurnOffFoodHack()) _limitFoodHack = false;
	}

	private float GetGravityMod()
	{
		// Example: lossyScale.x 0.6 gives 0.4 * 0.25 = 0.1.
		return Mathf.Clamp01(1f - transform.lossyScale.x) * 0.25f;
	}

	private float GetAnimationSpeed(float baseSpeed)
	{
		// Example: base 1 with offset -0.2 gives 0.8.
		return baseSpeed + baseSpeed * _animationOffset;
	}
	public void RecalculatePath()
	{
		// Starving cubs do not move, so they have no path.
		if(_currentState == ChildState.STARVING) 
		{
			_currentPath = null;
			return;
		}
		// Path target priority: the node nearest _runTo, then the scared node, then the node
		// nearest the committed food, then the node nearest close food, then the player's current
		// node.
		_currentPath = NavManager.Get.GetNextPath(transform.position, _runTo != null ? NavManager.Get.GetClosestNode(_runTo.position) : IsScared() ? _scaredNode : _currentFood ? NavManager.Get.GetClosestNode(_currentFood.transform.position) : _closeFood ? NavManager.Get.GetClosestNode(_closeFood.transform.position) : _player.CurrentNode);
		if(_currentPath != null && _currentPath.Count > MAX_NODE_COUNT && _runTo == null) Teleport();
	}

	public void ResetScared()
	{
		// Clears fear and sends the cub back along a path to its usual target.
		_movementMod = 1f;
		_scaredTimer = 0;
		_scaredNode = null;
		RecalculatePath();
	}

	public void Scare(NavNode node)
	{
		DropFood();
		// Scared cubs move with a movement mod of 1.5, using the same value as FADE_OUT_TIME. The
		// cub drops any food it holds first.
		_movementMod = FADE_OUT_TIME;
		_scaredTimer = Mathf.Lerp(MAX_SCARE_TIME, MIN_SCARE_TIME, GetSizeMod);
		_scaredNode = node;
		RecalculatePath();
		_player.PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.CUBS_SCARED);
	}

	public void Calm()
	{
		_hiding = true;
		ResetScared();
	}

	private void Teleport()
	{
		// The cub is moved to its anchor spot without the searching shortcut, then fades in over
		// FADE_TELEPORT.
		_player.GetChildPosition(this, true);
		transform.position = GetRegularPosition(true);
		RecalculatePath();
		_teleportFade = FADE_TELEPORT;
		_teleportTimer = 0;
	}

	private void CheckClosestNode()
	{
		NavNode closest = NavManager.Get.GetClosestNode(transform.position);
		// The path is rebuilt only when the nearest nav node changes.
		if(closest != _currentNode || (closest == null && _currentNode != null))
		{
			_currentNode = closest;
			RecalculatePath();
		}
	}

	private Vector3 GetAdjustedDir(Vector3 dir)
	{
		// A sphere cast of 1 unit (sneaking) or 2 units ahead, on the Ignore Raycast layer, looks
		// for another GrytMovement.
		RaycastHit[] hits = Physics.SphereCastAll(transform.position, GetRadius()*0.3f, dir, IsSneaking() ? 1f : 2f, 1 << LayerMask.NameToLayer("Ignore Raycast"));
		if(hits.Length > 0)
		{
			foreach(RaycastHit hit in hits)
			{
				if(hit.collider.GetComponent<GrytMovement>() == null || hit.collider.gameObject == gameObject) continue;
				Vector3 cross = Vector3.Cross(Vector3.up, dir);
				Vector3 dirOn = Vector3.Normalize(hit.collider.transform.position - transform.position);
				float dot = Vector3.Dot(dirOn, cross);
				// The first blocker steers the cub away from the side it is on by at least 45
				// degrees. For example, dot 0.8 turns it 60 degrees the other way.
				Quaternion adjust = Quaternion.AngleAxis(Mathf.Max(Mathf.Abs(dot*75f), 45f)*Mathf.Sign(-dot), Vector3.up);
				dir = adjust*dir;
				break;
			}
		}
		return dir;
	}

	private void CheckPlayerDistance()
	{
		// Hysteresis: the cub becomes far past 40 units and counts as near again only under 25, so
		// it does not flicker at one distance.
		float longDist = 40f;
		float shortDist = 25f;
		if(!_farFromMother) _farFromMother = Vector3.Distance(transform.position, _player.transform.position) > longDist;
		else _farFromMother = Vector3.Distance(transform.position, _player.transform.position) > shortDist;
	}

	private void FixedUpdate()
	{
		if(MenuBase.Paused) return;
		bool t = false;
		if(_inLight)
		{
			RaycastHit hit;
			// Hiding is checked only in light, with a ray from 25 above to 2 below. A hiding
			// surface on SLOW_MASK marks the cub as slowed.
			_hiding = Physics.Linecast(transform.position+Vector3.up*25f, transform.position - Vector3.up*2f, out hit, RAY_FOR_HIDING);
			if(_hiding) t = hit.collider.gameObject.layer == SLOW_MASK;
		}
		_safe = Physics.Linecast(transform.position+Vector3.up*25f, transform.position - Vector3.up*2f, RAY_FOR_SAFETY);
		// Without fear or a run target, movement is 0.75 under slowing cover, 0.5 while grazing
		// and 1 otherwise.
		if(!IsScared() && !_runTo) _movementMod = t ? 0.75f : IsGrazing() ? 0.5f : 1f;

		if(_currentState == ChildState.PINNED) return;
		
		// The player is asked for a child position only when no close food is targeted. The flag
		// is true when the anchor is zero.
		if(!_closeFood) _player.GetChildPosition(this, _anchorPosition == Vector3.zero);
		Vector3 goal = GetGoal();
		Vector3 actualGoal = goal;
		// With no path and NavManager.RayPositions true for the goal, a stall counter builds until
		// it reaches TELEPORT_TIME (10 s) and teleports the cub.
		if(_currentPath == null && NavManager.RayPositions(transform.position, goal)) 
		{
			_teleportTimer += Time.deltaTime;
			if(_teleportTimer >= TELEPORT_TIME) Teleport();
		}
		else _teleportTimer = 0;

		if(_currentState != ChildState.STARVING) CheckPlayerDistance();
		
		// The path is followed only while the player has no food or _limitFoodHack is set.
		// Otherwise the cub heads straight for its goal.
		if(!_player.HasFood || _limitFoodHack)
		{
			if(_currentPath != null && _currentPath.Count > 0)
			{
				goal = NavManager.GetPointOnPath(_currentPath, transform.position, goal);
			}
		}
		// When the path point replaced the goal, the cub is heading for an intermediate node and
		// sprints if it can.
		bool anotherNode = goal != actualGoal;
		goal = GetGroundPos(goal);
		Vector3 dir = Vector3.Normalize(goal - transform.position);
		if(OnGround()) 
		{
			// On ground, the direction is flattened along the slope by removing its ground-normal
			// component.
			dir -= Vector3.Project(dir, _groundNormal);
			dir.Normalize();
		}
		dir = GetAdjustedDir(dir);
		float dist = Vector3.Distance(transform.position, goal);
		// The cub sneaks only near its goal (within 1.5) behind a sneaking player in NORMAL state.
		// It sprints when far from the goal: beyond 0.5 if the player sprints, otherwise beyond
		// 1.5.
		if((_player.IsSneaking() && dist <= FADE_OUT_TIME && _currentState == ChildState.NORMAL)) SetMovementType(MovementType.SNEAKING);
		else if((_canRun && anotherNode) || (_canRun && dist > (_player.IsSprinting() ? 0.5f : FADE_OUT_TIME))) SetMovementType(MovementType.SPRINTING);
		else SetMovementType(MovementType.WALKING);

		Vector3 addForce = Vector3.zero; 
		if((_currentState == ChildState.NORMAL && _idleState != IdleState.TURNING) || (_currentState == ChildState.FOOD && _idleState != IdleState.TURNING))
		{
			// Example in NORMAL: force is Clamp01(dist * 0.45 - 0.5), zero within about 1.11 units
			// and full from about 3.33. Grazing or sneaking uses 0.6 instead of 0.45.
			if(_currentState != ChildState.FOOD) addForce += dir*Mathf.Clamp01(dist*(0.15f*(IsGrazing() || IsSneaking() ? 4f : 3f)) - DISTANCE_MOD);
			else addForce += dir*Mathf.Clamp01(dist*(0.15f*(_currentFood._type != Food.FoodType.ALIVE_LARGE ? 10f : 3f)) - 0.1f);
			// Force is scaled by deltaTime * 50 and reduced in the air or while grazing.
			addForce *= Time.deltaTime*50f*(!OnGround() ? ACCELERATION_AIR_MOD : IsGrazing() ? ACCELERATION_GRAZING_MOD : 1);
			// With no force, an idle cub turns to face the player if she carries food, or toward
			// nearby food otherwise.
			if(addForce == Vector3.zero && _player.HasFood && !_limitFoodHack) TurnTowards(Vector3.Normalize(_player.transform.position-transform.position));
			else if(addForce == Vector3.zero && _closeFood) TurnTowards(Vector3.Normalize(_closeFood.transform.position-transform.position));
		}

		_turnSpeed = IDLEANIMATION || SNEAKANIMATION ? 1f : WALKANIMATION ? TURN_SPEED_WALK : 5f;
		Movement(addForce, Time.fixedDeltaTime);
		
		// Idling starts on the step when speed drops below IDLE_LIMIT from at or above it.
		if(_currentMagnitude >= IDLE_LIMIT && _velocity.magnitude < IDLE_LIMIT) StartIdling();
		_currentMagnitude = _velocity.magnitude;
		if(_currentState != ChildState.NORMAL && _currentState != ChildState.FOOD && _idleState != IdleState.TURNING) return;
		_walkGroup.UpdateSpeed(_currentMagnitude * (1.3f/_animation.transform.lossyScale.x));
		_runGroup.UpdateSpeed(_currentMagnitude * (0.25f/_animation.transform.lossyScale.x));
		_sneakGroup.UpdateSpeed(_currentMagnitude * (1f/_animation.transform.lossyScale.x));
		_animation.CrossFade(IDLEANIMATION ? _currentIdle : SNEAKANIMATION ? "sneak_control" : RUNANIMATION ? "run_control" : "walk_control");
		Vector3 l = _animation.transform.InverseTransformDirection(_rigidbody.velocity.normalized);
		// The sideways part of the local velocity direction, doubled and clamped, steers the
		// blend. For example, l.x 0.3 gives 0.6.
		float rotation = Mathf.Clamp01(Mathf.Abs(l.x)*2) * Mathf.Sign(l.x);
		_runGroup.UpdateState(rotation, RUNANIMATION);
		_walkGroup.UpdateState(rotation, WALKANIMATION);
		_sneakGroup.UpdateState(rotation, SNEAKANIMATION);
	}

	/// <summary>
	/// Exactly one of the four animation properties is true for any speed.
	/// </summary>
	private bool WALKANIMATION { get { return !RUNANIMATION && !SNEAKANIMATION && !IDLEANIMATION; } }
	private bool RUNANIMATION { get { return _currentMagnitude >= RUN_LIMIT; } }
	private bool SNEAKANIMATION { get { return _currentMagnitude < SNEAK_LIMIT && !IDLEANIMATION; } }
	private bool IDLEANIMATION { get { return _currentMagnitude < IDLE_LIMIT; } }

	/// <summary>
	/// Idle, sleep, eat, jump and pinned clips loop. pick_up_apple holds its last frame, and the
	/// bark, turn and look clips sit on higher layers so they play over locomotion.
	/// </summary>
	private void AnimationSetup()
	{
		_animation = _graphics.FindChild("_animation").animation;
		_animation["idle_01"].wrapMode = WrapMode.Loop;
		_animation["idle_02"].wrapMode = WrapMode.Loop;
		_animation["idle_03"].wrapMode = WrapMode.Loop;
		_animation["idle_04"].wrapMode = WrapMode.Loop;
		_animation["sleep_01"].wrapMode = WrapMode.Loop;
		_animation["sleep_02"].wrapMode = WrapMode.Loop;
		_animation["sleep_03"].wrapMode = WrapMode.Loop;
		_animation["kid_jump"].wrapMode = WrapMode.Loop;
		_animation["eat_apple"].wrapMode = WrapMode.Loop;
		_animation["birdy_nam_nam"].wrapMode = WrapMode.Loop;
		_animation["pick_up_apple"].wrapMode = WrapMode.ClampForever;
		_animation["water_shake_head"].layer = 2;
		_animation["bark"].layer = 1;
		_animation["turn180_left"].layer = 1;
		_animation["turn180_right"].layer = 1;
		foreach(string s in LOOK_ANIMATIONS) _animation[s].layer = 1;
		_walkGroup = new AnimationGroup(_animation, "walk_control", _animation["walk"].clip, "walk", "walk_right", "walk_left", WrapMode.Loop);
		_runGroup = new AnimationGroup(_animation, "run_control", _animation["run"].clip, "run", "run_right", "run_left", WrapMode.Loop);
		_sneakGroup = new AnimationGroup(_animation, "sneak_control", _animation["sneak"].clip, "sneak", "sneak_right", "sneak_left", WrapMode.Loop);
	}

	public void SetChildValues(float size, float hunger)
	{
		// Sets size and time since fed directly, then rescales the cub.
		_size = size;
		_timeSinceFed = hunger;
		UpdateSize();
	}

	/// <summary>
	/// Clamps value to 0 to 1, applies a sine-based curve with decaying overshoot, and maps the
	/// result between start and end. At value 0 it returns start, and at 1 the sine term is
	/// multiplied by zero, so it returns end.
	/// </summary>
	public static float Berp (float start, float end, float value)
	{
		value = Mathf.Clamp01 (value);
		value = (Mathf.Sin (value * (Mathf.PI * (ACCELERATION_AIR_MOD + TURN_SPEED_WALK * value * value * value))) * Mathf.Pow (1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
		return start + (end - start) * value;
	}

	/// <summary>
	/// Food progress runs FOOD, BITING, EATING. PINNED, HIT, STARVING and FREEZE each get their own
	/// handling in SetState.
	/// </summary>
	public enum ChildState
	{
		NORMAL,
		FOOD,
		BITING,
		EATING,
		PINNED,
		HIT,
		STARVING,
		FREEZE
	}

	/// <summary>
	/// Sub-state of idling, driven by StartIdling, StartTurn and the idle branch of Update.
	/// </summary>
	public enum IdleState
	{
		GRAZING,
		STANDING_STILL,
		TURNING
	}
}
