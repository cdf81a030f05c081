/*
 * Moves and animates the player-controlled mother and steers the children that follow her. Each
 * physics step reads WASD, shift and control relative to the main camera, picks a movement type
 * and passes the direction to the inherited Movement routine. A PlayerState field decides which
 * actions run, and the first instance is stored statically for access through Get. Registered
 * PlayerChild objects get their AnchorPosition from GetChildPosition, which fans them out behind
 * the player or ahead of a shared food point. A mouse click tries an attack, then a food pickup,
 * then a bark; an attack follows a two-segment Bezier jump that Update advances and EndAttack
 * resolves.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerPhysics : GrytMovement
{
  /// <summary>
  /// Only NORMAL reads movement keys and clicks. ATTACKING stops FixedUpdate before movement.
  /// BASHING, HIT and KNOCKED go back to NORMAL once their clip reaches 0.99 normalized time, and
  /// BITING does so in Update.
  /// </summary>
  public enum PlayerState
  {
    NORMAL,
    ATTACKING,
    BITING,
    BASHING,
    HIT,
    KNOCKED,
    FREEZE,
    PINNED
  }

  private const int IDLE_NUMBER = 8;
  /// <summary>
  /// While food is carried, the player must get more than this many units from the last recorded
  /// food point before GetChildPosition records a new one.
  /// </summary>
  private const float FOODPOINT_DISTANCE = 8f;
  /// <summary>
  /// Below this speed, and when not sneaking, GetChildPosition leaves a non-food-following child's
  /// anchor where it was.
  /// </summary>
  private const float SPEED_LIMIT = 0.5f;
  /// <summary>
  /// Rate factor for _attack. Divided by the jump length, it sets how fast the attack curve is
  /// travelled.
  /// </summary>
  private const float JUMP_SPEED = 8.5f;
  /// <summary>
  /// RUN_LIMIT, SNEAK_LIMIT and IDLE_LIMIT split speed for the *ANIMATION properties: 3 or more
  /// runs, under 0.25 idles, under 1.25 sneaks, anything else walks.
  /// </summary>
  private const float RUN_LIMIT = 3f;
  private const float SNEAK_LIMIT = 1.25f;
  private const float IDLE_LIMIT = 0.25f;
  /// <summary>
  /// Fraction of kill_frog and kill_fox reached when _attack hits 1, because Update scrubs these
  /// clips by hand.
  /// </summary>
  private const float JUMP_TIME = 0.15833333f;
  private const float JUMP_FOX_TIME = 0.2638889f;

  /// <summary>
  /// Set by the first Awake. Any later instance destroys its own object.
  /// </summary>
  private static PlayerPhysics _PlayerPhysics;
  public PlayerSoundContainer[] _playerSounds;
  public Material[] _childMaterials;

  /// <summary>
  /// Kept in registration order. A child's index here sets its slot in the GetChildPosition fan.
  /// </summary>
  private List<PlayerChild> _children = new List<PlayerChild>();
  private List<PlayerChild> _starvingChildren = new List<PlayerChild>();
  private PlayerState _playerState = PlayerState.NORMAL;
  private Transform _mouth;
  private Food _currentFood;
  private Vector3 _startPos;
  /// <summary>
  /// Clip used while standing still. FixedUpdate picks a new idle_01 to idle_08 each time the
  /// player comes to a stop.
  /// </summary>
  private string _currentIdle = "idle_01";

  public Transform _bashEffect;
  public Transform _waveEffect;
  public Transform _fireEffect;
  [HideInInspector]
  public Transform _headTransform;

  private Animation _animation;
  private AnimationGroup _walkGroup;
  private AnimationGroup _runGroup;
  private AnimationGroup _sneakGroup;

  /// <summary>
  /// Speed from the previous physics step. FixedUpdate compares it with the new speed to detect
  /// stopping, and it drives every animation choice.
  /// </summary>
  private float _currentMagnitude;
  /// <summary>
  /// _hiding and _safe are rewritten by downward linecasts in every FixedUpdate, so values set
  /// through the properties last only until the next step.
  /// </summary>
  private bool _hiding;
  private bool _safe;
  /// <summary>
  /// Set by a bird hit that lands while sprinting is already disabled. Limping forces the limp clip
  /// and slows movement, and it blocks both shift-sprint and sneaking.
  /// </summary>
  private bool _limping;
  public AnimationCurve _limpCurve;

  private NavNode _currentNode;

  /// <summary>
  /// Attack progress from 0 to 1 along _attackCurve. It also sets the kill clip's time.
  /// </summary>
  private float _attack;
  private QuadraticBezierCurve _attackCurve;
  /// <summary>
  /// True when the prey is a Fox. It selects the kill_fox clip, its timing and the fox-specific
  /// jump target.
  /// </summary>
  private bool _largeAnimal;
  private Transform _prey;
  private Fox _currentFox;
  private Vector3 _attackStart;
  /// <summary>
  /// Straight-line length of the current jump. Update divides by it, so a longer jump advances
  /// _attack more slowly per second.
  /// </summary>
  private float _attackLength;

  private TreeHangingFruit _currentTree;
  public GameObject[] _deactivateOnDeaths;
  private Vector3 _lastVelocity;
  /// <summary>
  /// _foodPos is where children gather while food is carried. _lastFoodPos and _lastVelocity are
  /// the reference point and direction for the fan. _setFood asks for a fresh food point the next
  /// time food counts as carried.
  /// </summary>
  private Vector3 _foodPos;
  private Vector3 _lastFoodPos;
  private bool _setFood = true;

  private bool _canSprint = true;
  public Color _wetColor = new Color(0.5f, 0.5f, 0.5f, 1f);
  private Material _material;
  public bool _nightLevel;
  /// <summary>
  /// Countdown in seconds that limits PlayFedSound to one play per 5 seconds.
  /// </summary>
  private float _fedSoundTimer;

  private MouseCamera _camera;
  /// <summary>
  /// Collider under the _collision child. It is ignored against the main collider in Start and
  /// against prey during attacks.
  /// </summary>
  private Collider _kinematicCollider;

  public static PlayerPhysics Get { get { return _PlayerPhysics; } }

  /// <summary>
  /// Stores the state, then starts whatever the new state needs on entry. BASHING nudges the body
  /// along its velocity. PINNED hands the camera a follow override, makes the rigidbody kinematic,
  /// turns off its collisions and collider, and resets the ground normal to up. NORMAL, ATTACKING,
  /// BITING and KNOCKED change only the field here, since their callers start the animations.
  /// </summary>
  public void SetState(PlayerState ps)
  {
    _playerState = ps;
    if (_playerState == PlayerState.BASHING)
    {
      _animation.CrossFade("bash", 0.15f);
      Push(_velocity.normalized * 2f);
    }
    else if (_playerState == PlayerState.HIT)
    {
      _animation.CrossFade("water_shake", 0.15f);
    }
    else if (_playerState == PlayerState.PINNED)
    {
      _camera.SetFollowOverride(transform);

      _rigidbody.detectCollisions = false;
      _rigidbody.isKinematic = true;
      collider.enabled = false;

      _animation.CrossFade("birdy_nam_nam");
      _groundNormal = Vector3.up;
    }
    else if (_playerState == PlayerState.FREEZE)
    {
      _animation.Play(_currentIdle);
    }
  }

  private int _levelDeaths = 0;
  public int LevelDeaths { get { return _levelDeaths; } }
  public NavNode CurrentNode { get { return _currentNode; } }
  public MouseCamera Cam { get { return _camera; } }

  public List<PlayerChild> StarvingChildren { get { return _starvingChildren; } }
  public List<PlayerChild> Children { get { return _children; } }

  /// <summary>
  /// The index is read right after Add, so the first child gets 0. A child added twice gets the
  /// index of its first entry, because IndexOf returns the first match.
  /// </summary>
  public void RegisterChild(PlayerChild child)
  {
    _children.Add(child);
    int index = _children.IndexOf(child);
    child.SetChildNumber(index);
  }

  /// <summary>
  /// Each death deactivates the next entry of _deactivateOnDeaths in order until the array runs
  /// out. The counter keeps rising past the array length, and the child is then removed from the
  /// list.
  /// </summary>
  public void KillChild(PlayerChild child)
  {
    if (_deactivateOnDeaths.Length > _levelDeaths)
    {
      _deactivateOnDeaths[_levelDeaths].SetActiveRecursively(false);
    }
    ++_levelDeaths;

    DeregisterChild(child);
  }

  public void DeregisterChild(PlayerChild child)
  {
    if (_children.Contains(child))
    {
      _children.Remove(child);
    }
  }

  public void AddToStarving(PlayerChild child)
  {
    _starvingChildren.Add(child);
  }
  public void RemoveFromStarving(PlayerChild child)
  {
    if (_starvingChildren.Contains(child))
    {
      _starvingChildren.Remove(child);
    }
  }
  public void SetCanSprint(bool r) { _canSprint = r; }

  /// <summary>
  /// True only when the starving list is empty and no registered child reports IsStarving.
  /// </summary>
  public bool TurnOffFoodHack()
  {
    bool r = _starvingChildren.Count == 0;
    if (r)
    {
      foreach (PlayerChild c in _children)
      {
        if (c.IsStarving())
        {
          r = false;
          break;
        }
      }
    }
    return r;
  }
  /// <summary>
  /// On night levels FixedUpdate forces sprinting while this holds, that is, while any child is out
  /// of the light, even without shift.
  /// </summary>
  public bool NightRun()
  {
    foreach (PlayerChild c in _children)
    {
      if (!c.InLight)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// On night levels, shift-sprint is allowed only while some child is scared or out of the light.
  /// </summary>
  public bool NightRunAllowed()
  {
    foreach (PlayerChild c in _children)
    {
      if (c.IsScared() || !c.InLight)
      {
        return true;
      }
    }
    return false;
  }

  public bool ChildFar()
  {
    foreach (PlayerChild c in _children)
    {
      if (c.FarFromMother)
      {
        return true;
      }
    }
    return false;
  }

  public bool Hiding { get { return _hiding; } set { _hiding = value; } }
  public bool Safe { get { return _safe; } set { _safe = value; } }
  public bool IsPinned { get { return _playerState == PlayerState.PINNED; } }
  /// <summary>
  /// Food counts as carried only while neither sneaking nor sprinting and not on a night level.
  /// Otherwise children behave as though the player had nothing.
  /// </summary>
  public bool HasFood { get { return _currentFood != null && IsSneaking() == false && IsSprinting() == false && !_nightLevel; } }

  public bool IsScared()
  {
    foreach (PlayerChild c in _children)
      if (c.IsScared()) return true;
    return false;
  }

  /// <summary>
  /// While HasFood holds, callers see the food point instead of the real position.
  /// </summary>
  public Vector3 GetPlayerPosition() { return HasFood == false ? transform.position : _foodPos; }
  public Vector3 GetPlayerPositionAbsolute() { return transform.position; }

  public void GetChildPosition(PlayerChild child) { GetChildPosition(child, false); }
  /// <summary>
  /// Writes child.AnchorPosition as an offset from the player and keeps the food point that all
  /// children share. Children with _limitFoodHack ignore food and use the behind-the-player layout.
  /// It is called once per child, so the first eligible call in a step updates the shared state for
  /// the others.
  /// </summary>
  public void GetChildPosition(PlayerChild child, bool ignoreSpeed)
  {
    // A food point is taken the first time food counts as carried, or once the player is more than
    // 8 units from the last one. Losing food re-arms _setFood.
    if ((_setFood && HasFood && !child._limitFoodHack) || (HasFood && !child._limitFoodHack && Vector3.Distance(transform.position, _lastFoodPos) > FOODPOINT_DISTANCE))
    {
      _foodPos = transform.position;
      _setFood = false;
    }
    else if (!HasFood && !child._limitFoodHack)
    {
      _setFood = true;
    }

    // When standing nearly still, not sneaking, not following food and within 8 units of the last
    // point, the old anchor stays unless ignoreSpeed is set.
    if (_velocity.magnitude < SPEED_LIMIT && IsSneaking() == false && (HasFood == false || child._limitFoodHack) && (!ignoreSpeed && Vector3.Distance(transform.position, _lastFoodPos) <= FOODPOINT_DISTANCE))
    {
      return;
    }

    // The reference direction is refreshed while moving, when forced, or when the food point has
    // moved on. With ignoreSpeed, the facing replaces velocity, and y is zeroed so the fan lies
    // flat.
    if ((_velocity.magnitude >= SPEED_LIMIT && (HasFood == false || child._limitFoodHack)) || (ignoreSpeed || (HasFood && !child._limitFoodHack && Vector3.Distance(transform.position, _lastFoodPos) > FOODPOINT_DISTANCE)))
    {
      _lastFoodPos = transform.position;
      if (!ignoreSpeed)
        _lastVelocity = _velocity;
      else
        _lastVelocity = GetDirection();
      _lastVelocity.y = 0;
    }

    int i = _children.IndexOf(child);
    // Food-following children spread ahead along the last direction. All others spread behind it.
    Vector3 dir = HasFood && !child._limitFoodHack ? _lastVelocity.normalized : -_lastVelocity.normalized;

    // c spaces children evenly over 0 to 1, and the rotation maps that to -60 to +60 degrees. For
    // example, three children get c = 0, 0.5 and 1, which gives -60, 0 and +60; a single child
    // gets 0.5, straight along the direction.
    float c = _children.Count > 1 ? i / (float)(_children.Count - 1) : 0.5f;
    Quaternion rot = Quaternion.AngleAxis(-60f + c * 120, Vector3.up);
    dir = rot * dir;

    // PingPong(c, 0.5) * 2 is 0 at both edges and 1 in the middle, so the middle child sits at 3.5
    // and the edge children at the lower bound. Both values double for food followers. Without
    // food, the result is scaled by 0.6 when sneaking or when the child cannot idle.
    child.AnchorPosition = dir * Mathf.Lerp(TURN_SPEED_WALK * (HasFood && !child._limitFoodHack ? 2 : 1), 3.5f * (HasFood && !child._limitFoodHack ? 2 : 1), Mathf.PingPong(c, 0.5f) * 2f) *
        ((IsSneaking() && !HasFood) || (child.CanIdle == false && !HasFood) ? 0.6f : 1f);
  }

  /// <summary>
  /// Returns true only if this child is the nearest child that is not eating. The strict comparison
  /// lets ties go to the earlier child in the list, and if every child is eating the result is
  /// false.
  /// </summary>
  public bool AllowFood(PlayerChild child, Food food)
  {
    PlayerChild newPick = null;
    float distance = float.PositiveInfinity;
    foreach (PlayerChild c in _children)
    {
      float d = Vector3.Distance(c.transform.position, food.transform.position);
      if (d < distance && c.CurrentState != PlayerChild.ChildState.EATING)
      {
        distance = d;
        newPick = c;
      }
    }

    return newPick != null && child == newPick;
  }

  /// <summary>
  /// A pinned player ignores burning. When burning starts, it plays the burn sound and attaches a
  /// fire effect as a child at fixed local angles.
  /// </summary>
  public override void SetBurning(Vector3 dir, bool burn)
  {
    if (_playerState == PlayerState.PINNED)
    {
      return;
    }
    base.SetBurning(dir, burn);
    if (burn)
    {
      PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.BURN);
      Transform t = (Transform)Instantiate(_fireEffect, transform.position, Quaternion.identity);
      t.parent = transform;
      t.localEulerAngles = new Vector3(270f, 90f, 0f);
    }
  }

  /// <summary>
  /// The effect and camera shake happen in every case. Outside a safe area the player becomes HIT
  /// and is pushed 15 times v. Inside one, only the head shake plays, with a push of 10 times v
  /// unless sneaking.
  /// </summary>
  public void HitByWave(Vector3 v)
  {
    Transform t = (Transform)Instantiate(_waveEffect, transform.position, Quaternion.identity);
    t.parent = transform;
    t.forward = GetDirection();
    _camera.AddShake(Shake.ShakeType.WAVE);

    if (_safe == false)
    {
      SetState(PlayerState.HIT);
      Push(v * 15f);
    }
    else
    {
      if (IsSneaking() == false)
      {
        Push(v * 10f);
        _animation.Play("water_shake_head");
        PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.SHAKE);
      }
      else
      {
        _animation.Play("water_shake_head");
        PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.SHAKE);
      }
    }
  }

  /// <summary>
  /// The first bird hit takes away sprinting, and a hit while sprinting is already off causes
  /// limping. Either way the player is knocked down and pushed.
  /// </summary>
  public void HitByBird(Vector3 v)
  {
    if (_canSprint == false)
    {
      _limping = true;
    }
    else
    {
      _canSprint = false;
    }
    _animation.CrossFade("knocked_down", 0.15f);
    SetState(PlayerState.KNOCKED);
    Push(v * 15f);
  }

  public void CalmDown()
  {
    foreach (PlayerChild c in _children)
    {
      c.Calm();
    }
  }

  /// <summary>
  /// The first instance becomes the singleton and caches the head bone. A later one destroys its
  /// own object at once.
  /// </summary>
  public override void Awake()
  {
    base.Awake();
    if (!_PlayerPhysics)
    {
      _PlayerPhysics = this;
      _headTransform = transform.Find("_graphics/_animation/badger_Root/badger_Hips/badger_Spine/badger_Spine1/badger_Spine2/badger_Neck/badger_Head");
    }
    else
    {
      DestroyImmediate(gameObject);
    }
  }

  /// <summary>
  /// Collisions are ignored only for children registered before this loop runs. The tall grass
  /// sound is set to loop so FixedUpdate can start and stop it.
  /// </summary>
  public override void Start()
  {
    base.Start();
    _mouth = transform.Find("_graphics/_animation/badger_Root/badger_Hips/badger_Spine/badger_Spine1/badger_Spine2/badger_Neck/badger_Head/badger_Jaw/_mouth");
    _material = _graphics.Find("_animation/badger_Root/badger").renderer.material;
    _camera = Camera.main.GetComponent<MouseCamera>();
    _lastVelocity = GetDirection();
    AnimationSetup();
    RandomizeLookDelay(0f);

    _rigidbody.mass = 2f;

    _kinematicCollider = transform.Find("_collision").collider;
    Physics.IgnoreCollision(collider, _kinematicCollider);

    for (int i = 0; i < _children.Count; ++i)
    {
      Physics.IgnoreCollision(collider, _children[i].collider);
    }

    foreach (PlayerSoundContainer p in _playerSounds)
    {
      p.Setup();
      if (p._type == PlayerSoundContainer.PlayerSoundType.TALL_GRASS)
      {
        p.SetLooping(true);
      }
    }
  }

  /// <summary>
  /// Looks within 5 units of the mouth for colliders tagged Animal that lie within 75 degrees of
  /// the facing. The first one with an Animal component, or with a Frog that is not jumping,
  /// becomes the prey and starts the attack. A Fox marks the attack as large.
  /// </summary>
  private void CheckForAnimal()
  {
    _largeAnimal = false;

    Collider[] hitColliders = Physics.OverlapSphere(_mouth.position, 5f);
    foreach (Collider c in hitColliders)
    {
      if (Vector3.Angle(GetDirection(), Vector3.Normalize(c.transform.position - transform.position)) > 75f)
        continue;
      

      if (c.tag == "Animal")
      {
        Animal a = c.GetComponent<Animal>();
        if (a != null)
        {
          a.SetCantEscape();
          if (a is Fox)
          {
            _largeAnimal = true;
            _currentFox = a as Fox;
          }
          _prey = a.transform;
          BeginAttack();
          return;
        }
        else
        {
          Frog f = c.GetComponent<Frog>();
          if (f != null && !f.Jumping)
          {
            _prey = f.transform;
            f.Grab();
            BeginAttack();
            return;
          }
        }
      }
    }
  }

  /// <summary>
  /// First tries colliders tagged Food within 1 unit of the mouth. BeginPickUp clears _currentFood
  /// when it cannot be picked up, so the loop moves on to the next collider. Failing that, it tries
  /// food a child holds that is not scaling and lies within 1 unit.
  /// </summary>
  private void CheckForFood()
  {
    Collider[] hitColliders = Physics.OverlapSphere(_mouth.position, 1f, FOOD_MASKS);
    foreach (Collider c in hitColliders)
    {
      if (c.tag != "Food")
        continue;

      _currentFood = c.GetComponent<Food>();

      BeginPickUp();
      if (_currentFood != null)
      {
        return;
      }
    }


    foreach (PlayerChild c in _children)
    {
      if (c.CurrentFood && c.CurrentFood.IsScaling() == false)
      {
        if (Vector3.Distance(_mouth.position, c.CurrentFood.transform.position) <= 1f)
        {
          _currentFood = c.CurrentFood;
          BeginPickUp();
          if (_currentFood != null)
          {
            return;
          }
        }
      }
    }
  }

  /// <summary>
  /// Can fail, and callers check _currentFood for null afterwards to learn whether the bite
  /// started.
  /// </summary>
  private void BeginPickUp()
  {
    if (!_currentFood.CanPickup)
    {
      _currentFood = null;
      return;
    }
    SetState(PlayerState.BITING);
    _animation.CrossFade("pick_up_apple");
  }

  /// <summary>
  /// Checks again, because the food may have become unpickable after the bite started. Pickup
  /// receives the mouth transform.
  /// </summary>
  public override void PickUpCurrentFood()
  {
    if (_currentFood == null || !_currentFood.CanPickup)
    {
      _currentFood = null;
      return;
    }

    _currentFood.Pickup(false, _mouth);
  }

  /// <summary>
  /// A starving child that accepts the food gets it first. Otherwise the food is dropped only if
  /// nothing on RAY_MASKS overlaps it within 0.15 and the line from the body to it is clear. If
  /// either is blocked, the player keeps holding it.
  /// </summary>
  private void DropFood()
  {
    foreach (PlayerChild c in _starvingChildren)
    {
      if (c.CheckDroppedFood(_currentFood))
      {
        _currentFood.transform.parent = null;
        _currentFood.Drop();
        _currentFood = null;
        _animation.Stop("apple_picked");
        return;
      }
    }

    Collider[] colliders = Physics.OverlapSphere(_currentFood.transform.position, 0.15f, RAY_MASKS);
    if (colliders.Length > 0 || Physics.Linecast(transform.position, _currentFood.transform.position, RAY_MASKS))
    {
      return;
    }

    _currentFood.transform.parent = null;
    _currentFood.Drop();
    _currentFood = null;
    _animation.Stop("apple_picked");
  }

  /// <summary>
  /// Counts the fed-sound timer down to zero and updates every container with the mouth position.
  /// </summary>
  private void UpdateSounds(float dt)
  {
    _fedSoundTimer = Mathf.MoveTowards(_fedSoundTimer, 0f, dt);

    foreach (PlayerSoundContainer psc in _playerSounds)
    {
      psc.Update(dt, _mouth);
    }
  }

  /// <summary>
  /// Runs only while sprinting. A linecast 1.5 units along velocity on RAY_MASKS must hit a tree,
  /// and a second one along the facing on any layer must also hit a tree. The tree is stored for
  /// BashTree.
  /// </summary>
  private void CheckForTree()
  {
    RaycastHit hit;
    if (Physics.Linecast(transform.position, transform.position + _velocity.normalized * 1.5f, out hit, RAY_MASKS))
    {
      TreeHangingFruit t = hit.collider.GetComponent<TreeHangingFruit>();
      if (t)
      {
        if (Physics.Linecast(transform.position, transform.position + GetDirection().normalized * 1.5f, out hit))
        {
          if (hit.collider.GetComponent<TreeHangingFruit>())
          {
            _currentTree = t;
            SetState(PlayerState.BASHING);
          }
        }
      }
    }
  }

  /// <summary>
  /// Needs _currentTree from CheckForTree, releases it and clears the reference. The effect spawns
  /// at the head facing back toward the player.
  /// </summary>
  public override void BashTree()
  {
    _camera.AddShake(Shake.ShakeType.TREE);
    _currentTree.Release();
    _currentTree = null;
    Transform t = (Transform)Instantiate(_bashEffect, _headTransform.position, Quaternion.identity);
    t.forward = -GetDirection();
  }

  /// <summary>
  /// The darkness timer sound fades only when every child is in the light.
  /// </summary>
  private void CheckFadeOutDarkness()
  {
    foreach (PlayerChild p in _children)
    {
      if (p.InLight == false)
        return;
    }

    FadeOutPlayerSound(PlayerSoundContainer.PlayerSoundType.DARKNESS_TIMER);
  }

  /// <summary>
  /// The two look-up clips play the look-up sound, and any other look sniffs. The next delay is
  /// based on the chosen clip's length.
  /// </summary>
  internal override void PlayRandomLook()
  {
    string anim = LOOK_ANIMATIONS[UnityEngine.Random.Range(0, LOOK_ANIMATIONS.Length)];
    if (anim == "look_up_01" || anim == "look_up_02")
    {
      PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.LOOK_UP);
    }
    else
    {
      PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.SNIFF);
    }
    _animation.CrossFade(anim);
    RandomizeLookDelay(_animation[anim].length);
  }

  /// <summary>
  /// Does nothing while paused. The global shader vector holds the position plus 1/(3 × radius),
  /// and float.Epsilon keeps that division finite.
  /// </summary>
  public override void Update()
  {
    if (MenuBase.Paused)
    {
      return;
    }

    base.Update();
    float dt = Time.deltaTime;

    CheckFadeOutDarkness();
    UpdateSounds(dt);

    Shader.SetGlobalVector("_PlayerPosition", new Vector4(transform.position.x, transform.position.y, transform.position.z, 1f / (GetRadius() * 3f + float.Epsilon)));

    if (_playerState == PlayerState.ATTACKING)
    {
      // For a 4-unit jump, _attack rises by 8.5/4 = 2.125 per second, so the jump takes about 0.47
      // s. Clamp01 lets _attack reach exactly 1 for the equality test below.
      _attack = Mathf.Clamp01(_attack + dt / _attackLength * JUMP_SPEED);
      CalculateJump();

      _animation[_largeAnimal ? "kill_fox" : "kill_frog"].normalizedTime = _attack * (_largeAnimal ? JUMP_FOX_TIME : JUMP_TIME);
      SetOnGround(true, dt);
      if (_attack == 1f)
      {
        EndAttack();
      }
    }
    else if (_playerState == PlayerState.BITING)
    {
      // Food that starts scaling is let go and the bite ends.
      if (_currentFood && _currentFood.IsScaling())
      {
        _currentFood = null;
        SetState(PlayerState.NORMAL);
        return;
      }
      // Until it is parented to the mouth, the food slides toward the mouth plus its offset while
      // keeping its own height.
      if (_largeAnimal == false && _currentFood && _currentFood.Active && _currentFood.transform.parent != _mouth)
      {
        Vector3 offset = _mouth.position + _currentFood._offset * _mouth.lossyScale.x;
        offset.y = _currentFood.transform.position.y;
        _currentFood.transform.position = Vector3.Lerp(_currentFood.transform.position, offset, dt * TURN_SPEED_WALK);
      }

      // The bite ends when pick_up_apple or either kill clip nearly finishes. apple_picked has
      // speed 0 on layer 2, so it holds a still carrying pose over the base clips.
      if (_animation["pick_up_apple"].normalizedTime >= 0.99f || (_animation["kill_frog"].normalizedTime >= 0.99f || _animation["kill_fox"].normalizedTime >= 0.99f))
      {
        if (_largeAnimal == false)
          _animation.Play("apple_picked");
        SetState(PlayerState.NORMAL);
      }
      else if (_largeAnimal == false && _currentFood.transform.parent != _mouth)
      {
        Vector3 v = transform.InverseTransformPoint(_currentFood.transform.position);
        v.y = 0f;
        TurnTowards(v.normalized, 4f);
      }
    }
    else if (_playerState == PlayerState.NORMAL)
    {
      // The look timer pauses while sprinting.
      if (IsSprinting() == false)
      {
        _randomLookTimer -= dt;
      }
      if (_randomLookTimer <= 0f)
      {
        PlayRandomLook();
      }

      // A click with an empty mouth tries an attack first, then food only if the state is still
      // NORMAL, then a bark unless one is already playing. The bark uses the call sound when some
      // child is far away, and all children bark too. A click while holding food tries to drop it.
      if (Input.GetMouseButtonDown(0) && _currentFood == null)
      {
        CheckForAnimal();
        if (_playerState == PlayerState.NORMAL)
          CheckForFood();

        if (_playerState == PlayerState.NORMAL && !_animation.IsPlaying("bark"))
        {
          if (ChildFar() == false)
          {
            PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.MOUSE_PRESS);
          }
          else
          {
            PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.MOUSE_CALL);
          }

          _animation.CrossFade("bark");
          foreach (PlayerChild c in _children)
          {
            c.Bark();
          }
        }
      }
      else if (Input.GetMouseButtonDown(0))
      {
        DropFood();
      }
    }


    // The wet tint blends from white to _wetColor over the first 5% of the clip, then back toward
    // white across the whole clip. At 0.5 normalized time, for example, the colour is halfway
    // between wet and white.
    if (_animation.IsPlaying("water_shake"))
    {
      _material.color = _animation["water_shake"].normalizedTime <= 0.05f ? Color.Lerp(Color.white, _wetColor, _animation["water_shake"].normalizedTime / 0.05f) :
          Color.Lerp(_wetColor, Color.white, _animation["water_shake"].normalizedTime);
    }
    else if (_animation.IsPlaying("water_shake_head"))
    {
      _material.color = _animation["water_shake_head"].normalizedTime <= 0.05f ? Color.Lerp(Color.white, _wetColor, _animation["water_shake_head"].normalizedTime / 0.05f) :
          Color.Lerp(_wetColor, Color.white, _animation["water_shake_head"].normalizedTime);
    }
    else
    {
      _material.color = Color.white;
    }
  }

  private void RecalculatePaths()
  {
    foreach (PlayerChild c in _children)
    {
      c.RecalculatePath();
    }
  }

  private void SetChildSoundState(ChildSoundContainer.ChildSoundType type, bool a)
  {
    foreach (PlayerChild c in _children)
    {
      c.SetSoundsActive(type, a);
    }
  }

  /// <summary>
  /// Ignored while the 5-second timer is running.
  /// </summary>
  public void PlayFedSound()
  {
    if (_fedSoundTimer > 0f)
      return;
    _fedSoundTimer = 5f;
    PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.CUB_FED);
  }

  /// <summary>
  /// Returns the first container of that type, or null.
  /// </summary>
  public PlayerSoundContainer GetPlayerSound(PlayerSoundContainer.PlayerSoundType type)
  {
    foreach (PlayerSoundContainer p in _playerSounds)
    {
      if (p._type == type)
      {
        return p;
      }
    }
    return null;
  }

  /// <summary>
  /// Every container of the given type plays, not just the first.
  /// </summary>
  public void PlayPlayerSound(PlayerSoundContainer.PlayerSoundType type)
  {
    foreach (PlayerSoundContainer p in _playerSounds)
    {
      if (p._type == type)
      {
        p.PlaySound(_mouth);
      }
    }
  }

  public void FadeOutPlayerSound(PlayerSoundContainer.PlayerSoundType type)
  {
    foreach (PlayerSoundContainer p in _playerSounds)
    {
      if (p._type == type)
      {
        p.FadeOut(1f);
      }
    }
  }

  public void StopFadeOutPlayerSound(PlayerSoundContainer.PlayerSoundType type)
  {
    foreach (PlayerSoundContainer p in _playerSounds)
    {
      if (p._type == type)
      {
        p.StopFadeOut();
      }
    }
  }

  public void StopPlayerSound(PlayerSoundContainer.PlayerSoundType type)
  {
    foreach (PlayerSoundContainer p in _playerSounds)
    {
      if (p._type == type)
      {
        p.StopSound();
      }
    }
  }

  /// <summary>
  /// Transition sounds play only on a real change. SetMovementType is called on every step.
  /// </summary>
  private void ChangeMovement(MovementType mt)
  {
    if (CurrentType != mt)
    {
      if (mt == MovementType.SNEAKING)
      {
        PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.SNEAK_START);
      }
      if (CurrentType == MovementType.SNEAKING)
      {
        PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.SNEAK_END);
      }
      else if (CurrentType == MovementType.SPRINTING)
      {
        PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.SPRINT_END);
      }
    }
    SetMovementType(mt);
  }

  /// <summary>
  /// Samples the limp curve at the limp clip's current time. The result scales the limp playback
  /// speed.
  /// </summary>
  private float GetLimpMod()
  {
    return _limpCurve.Evaluate(_animation["limp"].normalizedTime);
  }

  private void ResetIdle()
  {
    _currentIdle = "idle_01";
  }

  private void FixedUpdate()
  {
    if (MenuBase.Paused)
    {
      return;
    }

    // A pinned player keeps re-issuing the pinned clip on every step.
    if (_playerState == PlayerState.PINNED)
    {
      _animation.CrossFade("birdy_nam_nam");
    }

    RaycastHit hit;
    bool slowMaterial = false;
    // A linecast from 25 units above to 2 below, against hiding layers, decides hiding. A hit on
    // SLOW_MASK slows movement, and the tall grass sound plays only while moving faster than the
    // idle limit.
    _hiding = Physics.Linecast(transform.position + Vector3.up * 25f, transform.position - Vector3.up * 2f, out hit, RAY_FOR_HIDING);
    if (_hiding)
    {
      slowMaterial = hit.collider.gameObject.layer == SLOW_MASK;

      if (_currentMagnitude > IDLE_LIMIT)
      {
        PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.TALL_GRASS);
      }
      else
      {
        StopPlayerSound(PlayerSoundContainer.PlayerSoundType.TALL_GRASS);
      }
    }
    else
    {
      StopPlayerSound(PlayerSoundContainer.PlayerSoundType.TALL_GRASS);
    }

    _safe = Physics.Linecast(transform.position + Vector3.up * 25f, transform.position - Vector3.up * 2f, RAY_FOR_SAFETY);

    // Limping overrides the terrain modifier.
    _movementMod = _limping ? AIR_MOVEMENT_LIMITATION : (slowMaterial ? TALL_GRASS_MOD : 1f);

    NavNode n = NavManager.Get.GetClosestNode(transform.position);
    // A change of closest node, including from none to one, makes every child recalculate its
    // path.
    if (n != _currentNode || (n != null && _currentNode == null))
    {
      _currentNode = n;
      RecalculatePaths();
    }

    // During an attack Update moves the body along the curve, so physics-side movement stops here.
    if (_playerState == PlayerState.ATTACKING)
    {
      return;
    }

    if (_playerState != PlayerState.BASHING && IsSprinting())
    {
      CheckForTree();
    }

    Vector3 forward = transform.position - Camera.mainCamera.transform.position;
    forward = Camera.mainCamera.transform.forward;
    forward.y = 0f;
    forward.Normalize();

    Vector3 right = Camera.mainCamera.transform.right;
    right.y = 0f;
    right.Normalize();

    // On the ground, the camera-flattened axes are projected onto the ground plane so input
    // follows slopes.
    if (OnGround())
    {
      forward -= Vector3.Project(forward, _groundNormal);
      forward.Normalize();
      right -= Vector3.Project(right, _groundNormal);
      right.Normalize();
    }

    Vector2 input = Vector2.zero;
    // Keys count only in NORMAL. In any other state Movement still runs, with a zero direction.
    if (_playerState == PlayerState.NORMAL)
    {
      if (Input.GetKey(KeyCode.W))
      {
        input.y++;
      }
      if (Input.GetKey(KeyCode.S))
      {
        input.y--;
      }
      if (Input.GetKey(KeyCode.A))
      {
        input.x--;
      }
      if (Input.GetKey(KeyCode.D))
      {
        input.x++;
      }
      // Diagonals are scaled back to length 1. W with D would otherwise give sqrt(2).
      if (input.magnitude > 1f)
      {
        input.Normalize();
      }
    }

    Vector3 direction = Vector3.zero;
    direction += forward * input.y;
    direction += right * input.x;

    // Sprinting needs shift, permission to sprint and no limp, plus NightRunAllowed on night
    // levels. A night level with a child out of the light forces it regardless.
    if ((Input.GetKey(KeyCode.LeftShift) && _canSprint && !_limping && (_nightLevel == false || NightRunAllowed())) || (_nightLevel && NightRun()))
    {
      ChangeMovement(MovementType.SPRINTING);
    }
    else if (Input.GetKey(KeyCode.LeftControl) && !_limping)
    {
      ChangeMovement(MovementType.SNEAKING);
    }
    else
    {
      ChangeMovement(MovementType.WALKING);
    }

    if (_playerState == PlayerState.ATTACKING)
    {
      _turnSpeed = 5f;
    }
    else
    {
      _turnSpeed = IDLEANIMATION || SNEAKANIMATION || _limping ? 1f : (WALKANIMATION ? TURN_SPEED_WALK : 5f);
    }
    Movement(direction, Time.deltaTime);

    if (_currentMagnitude >= IDLE_LIMIT && _velocity.magnitude < IDLE_LIMIT)
    {
      StopSound(SoundFamily.FamilyType.SNEAK);
      PlaySound(SoundFamily.FamilyType.STOP);
      // Range with integer bounds excludes 9, so idle_01 to idle_08 are chosen.
      _currentIdle = "idle_0" + UnityEngine.Random.Range(1, 9);
    }
    _currentMagnitude = _velocity.magnitude;

   
    // One-shot states return to NORMAL once their clip reaches 0.99.
    if ((_playerState == PlayerState.BASHING && _animation["bash"].normalizedTime >= 0.99f) ||
        (_playerState == PlayerState.HIT && _animation["water_shake"].normalizedTime >= 0.99f) ||
        (_playerState == PlayerState.KNOCKED && _animation["knocked_down"].normalizedTime >= 0.99f))
    {
      SetState(PlayerState.NORMAL);
    }

    // Non-normal states skip locomotion blending. HIT and KNOCKED go back to rotation-only
    // constraints.
    if (_playerState != PlayerState.NORMAL)
    {
      if (_playerState == PlayerState.HIT || _playerState == PlayerState.KNOCKED)
      {
        _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
      }
      return;
    }

    // Group speeds follow body speed and are divided by the model scale, with separate factors for
    // walk, run and sneak.
    _walkGroup.UpdateSpeed(_currentMagnitude * (1.3f / _animation.transform.lossyScale.x));
    _runGroup.UpdateSpeed(_currentMagnitude * (0.25f / _animation.transform.lossyScale.x));
    _sneakGroup.UpdateSpeed(_currentMagnitude * (1f / _animation.transform.lossyScale.x));

    _animation["limp"].speed = _currentMagnitude * (1.3f / _animation.transform.lossyScale.x) * GetLimpMod();


    // Order of precedence: idle (sneak_idle while sneaking), then limp, sneak, run and walk, all
    // crossfaded over 0.25 s.
    _animation.CrossFade(IDLEANIMATION ? (IsSneaking() ? "sneak_idle" : _currentIdle) : (_limping ? "limp" : (SNEAKANIMATION ? "sneak_control" : (RUNANIMATION ? "run_control" : "walk_control"))), 0.25f);

    float weight = _animation.transform.InverseTransformDirection(_rigidbody.velocity.normalized).x;
    // The sideways share of velocity is multiplied by 4 and clamped, so 0.25 sideways already
    // gives full ±1 weight.
    weight = Mathf.Clamp01(Mathf.Abs(weight) * 4f) * Mathf.Sign(weight);
    _runGroup.UpdateState(weight, RUNANIMATION);
    _walkGroup.UpdateState(weight, WALKANIMATION);
    _sneakGroup.UpdateState(weight, SNEAKANIMATION);
  }

  /// <summary>
  /// When not limping, exactly one of idle, sneak, run and walk holds. When limping, only idle can.
  /// </summary>
  private bool WALKANIMATION { get { return _limping == false && RUNANIMATION == false && SNEAKANIMATION == false && IDLEANIMATION == false; } }
  private bool RUNANIMATION { get { return _limping == false && _currentMagnitude >= RUN_LIMIT; } }
  private bool SNEAKANIMATION { get { return _limping == false && _currentMagnitude < SNEAK_LIMIT && IDLEANIMATION == false; } }
  private bool IDLEANIMATION { get { return _currentMagnitude < IDLE_LIMIT; } }

  /// <summary>
  /// Both kill clips get speed 0 so Update can scrub them. Freezing the rigidbody leaves the curve
  /// in sole control of the body. Both player colliders ignore the prey, and CalculateJump places
  /// the player at the start of the curve.
  /// </summary>
  private void BeginAttack()
  {
    _animation["kill_fox"].speed = 0f;
    _animation["kill_frog"].speed = 0f;
    SetState(PlayerState.ATTACKING);
    _attack = 0f;
    _attackStart = transform.position;
    _rigidbody.constraints = RigidbodyConstraints.FreezeAll;
    PlayPlayerSound(PlayerSoundContainer.PlayerSoundType.ATTACK);

    Physics.IgnoreCollision(collider, _prey.collider);
    Physics.IgnoreCollision(_kinematicCollider, _prey.collider);
    _animation.CrossFade(_largeAnimal ? "kill_fox" : "kill_frog");
    
    CalculateJump();
  }

  /// <summary>
  /// Restores clip speeds and rotation-only constraints and makes every child ignore the prey. A
  /// mole or frog becomes carried food. Any other Animal is pushed away flat and the player bites
  /// without carrying anything.
  /// </summary>
  private void EndAttack()
  {
    Push(GetDirection() * 5f);
    _animation["kill_fox"].speed = 1f;
    _animation["kill_frog"].speed = 1f;
    _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    foreach (PlayerChild c in _children)
    {
      Physics.IgnoreCollision(_prey.collider, c.collider);
    }

    Animal a = _prey.GetComponent<Animal>();
    Frog f = _prey.GetComponent<Frog>();
    if (a != null)
    {
      a.Kill();
      if (a is Mole)
      {
        _camera.AddShake(Shake.ShakeType.ATTACKED_SMALL);
        _currentFood = a.GetComponent<Food>();
        PickUpCurrentFood();
        SetState(PlayerState.BITING);
        _currentFood.SpawnParticles();
      }
      else
      {
        _camera.AddShake(Shake.ShakeType.ATTACKED_LARGE);
        Vector3 d = GetDirection();
        d.y = 0f;
        d.Normalize();
        a.Push(d * 10f);
        SetState(PlayerState.BITING);
        a.GetComponent<Food>().SpawnParticles(false);
      }
    }
    else if (f != null)
    {
      _camera.AddShake(Shake.ShakeType.ATTACKED_SMALL);
      f.Kill();
      _currentFood = f.GetComponent<Food>();
      PickUpCurrentFood();
      SetState(PlayerState.BITING);
    }
  }

  /// <summary>
  /// Rebuilt every attack frame from the prey's current position, so the jump tracks moving prey.
  /// Small prey: the landing point is 1.4 units from it toward the start, snapped to terrain plus
  /// the player's radius. Fox: its direction is added, then 0.35 toward the start and 0.5 up.
  /// </summary>
  private void CalculateJump()
  {
    Vector3 position = _prey.transform.position;
    Vector3 position2 = _attackStart;
    position2.y = position.y;
    position2 = Vector3.Normalize(position2 - position);
    position += _largeAnimal ? _currentFox.GetDirection() : position2 * (_largeAnimal ? 2.1f : 1.4f);
    if (_largeAnimal)
    {
      position += position2 * 0.35f;
    } 
    if (_largeAnimal)
    {
      position += Vector3.up * 0.5f;
    }
    else
    {
      RaycastHit hit;
      if (Physics.Linecast(position + GetRadius() * Vector3.up, position - Vector3.up * 2f, out hit, BaseCamera.TERRAIN_MASKS))
      {
        position = hit.point;
        position += Vector3.up * GetRadius();
      }
    }

    _attackLength = Vector3.Distance(_attackStart, position);
    // Control points sit along the line and are raised by 0.35 of the length. A 4-unit jump, for
    // example, lifts them 1.4 units.
    Vector3 a2 = Vector3.Lerp(_attackStart, position, IDLE_LIMIT) + Vector3.up * _attackLength * 0.35f;
    Vector3 a3 = Vector3.Lerp(_attackStart, position, 0.5f) + Vector3.up * _attackLength * 0.35f;
    Vector3 a4 = Vector3.Lerp(_attackStart, position, TALL_GRASS_MOD) + Vector3.up * _attackLength * 0.35f;
    _attackCurve = new QuadraticBezierCurve();
    _attackCurve.AddSegment(_attackStart, a2, a3);
    _attackCurve.AddSegment(a3, a4, position);

    Vector3 v, p;
    // Places the body at the current _attack point on the curve. The body turns toward the landing
    // spot only while ATTACKING.
    _attackCurve.Evaluate(_attack, out p, out v);
    transform.position = p;
    if (_playerState == PlayerState.ATTACKING)
    {
      Vector3 v2 = _attackStart;
      v2.y = position.y;
      Vector3 direction = Vector3.Normalize(position - v2);
      TurnTowards(direction, 5f);
    }
  }

  /// <summary>
  /// Loop clips repeat. ClampForever keeps one-shot clips alive after they end, so the 0.99
  /// completion checks can still read their normalized time.
  /// </summary>
  private void AnimationSetup()
  {
    _animation = _graphics.FindChild("_animation").animation;

    // idles
    _animation["idle_01"].wrapMode = WrapMode.Loop;
    _animation["limp"].wrapMode = WrapMode.Loop;

    // no ones

    _animation["apple_picked"].wrapMode = WrapMode.Loop;
    _animation["birdy_nam_nam"].wrapMode = WrapMode.Loop;

    // playones
    _animation["bash"].wrapMode = WrapMode.ClampForever;
    _animation["water_shake"].wrapMode = WrapMode.ClampForever;
    _animation["knocked_down"].wrapMode = WrapMode.ClampForever;
    _animation["pick_up_apple"].wrapMode = WrapMode.ClampForever;

    _animation["kill_frog"].wrapMode = WrapMode.ClampForever;
    _animation["kill_fox"].wrapMode = WrapMode.ClampForever;
    _animation["kill_frog"].speed = 0f;
    _animation["kill_fox"].speed = 0f;

    _animation["apple_picked"].speed = 0f;

    // Look and bark clips on layer 1, and the carrying and head-shake clips on layer 2, play over
    // the base locomotion clips.
    foreach (string s in LOOK_ANIMATIONS)
    {
      _animation[s].layer = 1;
    }
    _animation["bark"].layer = 1;

    _animation["apple_picked"].layer = 2;
    _animation["water_shake_head"].layer = 2;

    // Each group is registered under the control name that FixedUpdate crossfades to, built from
    // forward, right and left variants.
    _walkGroup = new AnimationGroup(_animation, "walk_control", _animation["walk"].clip, "walk", "walk_right", "walk_left", WrapMode.Loop);
    _runGroup = new AnimationGroup(_animation, "run_control", _animation["run"].clip, "run", "run_right", "run_left", WrapMode.Loop);
    _sneakGroup = new AnimationGroup(_animation, "sneak_control", _animation["sneak"].clip, "sneak", "sneak_right", "sneak_left", WrapMode.Loop);
  }
}
