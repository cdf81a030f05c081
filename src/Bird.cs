/*
 * Runs the bird enemy, a single shared instance that circles along a Catmull-Rom spline, homes in
 * on the smallest eligible child, fades its projected shadow out, then dives, lifts and returns.
 * SetState performs the entry actions for each state, such as graphics, animations, sounds and
 * kills, while Update advances the timers and picks the transitions. Triggers reconfigure it
 * through SetSpline, SetActive, Dive and KillPlayer. In the player hunt, _killPlayer counts down
 * from 5 through alternating misses and hits until the player is pinned and the credits scenes are
 * queued. LateUpdate applies the scale that Update computes.
 */
using UnityEngine;
using System.Collections;

public class Bird : MonoBehaviour {

    private const float END_FADE_TIME = 0.5f, END_FADE_BACK_TIME = 7.5f;

    public enum State {
        HUNTING,
        DIVING,
        LIFTING,
        RETURNING,
        ENDING
    }

    private const float TURN_SPEED = 2;
    private const float TURN_LIMIT = 0.06f;

    private static Bird _bird;
	public bool _doesReturn = true;
	public bool _turnOffMusic = true;
	public float _radius = 5, _moveSpeed = 10, _shadowFadeTime = 1, _returnTime = 2;
    public Transform _groundParticlePrefab;
    private ParticleSystem _groundParticles;

    private float _shadowAlpha = 1, _speedMod = 1;

	/// <summary>
	/// Counts down during the player hunt. Dives at 5 and 3 miss and dives at 4, 2 and 1 hit, each
	/// dive taking off one, until 0 pins the player.
	/// </summary>
	private int _killPlayer = 5;

    public Transform _startSpline, _endingSpline, _endDiveTowards;
	public bool _active = true;
	private State _currentState;
	
	private CatmullRomSpline _spline;
	private Transform _currentSplineHolder;
	private float _currentSplinePos;
	private float _stateTimer;
	private float _maxShadowRange;

	private Vector3 _birdScale, _currentScale;
	private GameObject _graphics;
	private Animation _animation;
	private Projector _shadow;
	private Transform _clawTransform, _hipTransform;

	private bool _startHunt = false, _huntingPlayer = false, _failedDive = false, _hasLeft;

	private PlayerChild _currentTarget = null, _currentPrey = null;

    public Animal _firstPrey;

    private ParticleSystem _featherParticles;
	
	public AudioClip _flyingSound, _diveSound, _catchSound, _hitSound, _endingSound, _missSound, _deathAmbianceSound, _filterSound, _altMusic;
	public AudioClip[] _shriekSounds;
	private AudioObject _flyingLoop, _filterLoop, _musicLoop;
	private AudioHighPassFilter _highPassFilter;
	private float _shriekDelay;

	public Transform[] _kidPositions;
	public CameraScene[] _scenes;

	/// <summary>
	/// _preyGrabbed stops FollowPrey from snapping the bird onto the prey once the prey is parented
	/// to the claw.
	/// </summary>
	private bool _firstPreyLocked = false, _preyGrabbed;

    private bool _waiting = false;
	
	#region Public Methods/Vars
	
	public static Bird Get {
		get {return _bird;}
	}

	public float SpeedMod {
		get {return _speedMod;}
		set {_speedMod = value;}
	}

	public bool HuntingPlayer {
		get {return _huntingPlayer;}
	}

	/// <summary>
	/// This is true only at counts 4, 2 and 1. At 5 and 3, SetState forces the dive to fail.
	/// </summary>
	public bool WillHitPlayer () {
		return _killPlayer == 4 || _killPlayer == 2 || _killPlayer == 1;
	}

	#endregion Public Methods/Vars

	#region Monobehaviour
	private void Awake () {
		// A second Bird is destroyed at once, so Get always returns the first one that woke.
		if(!_bird) {
			_bird = this;
		} else {
			DestroyImmediate(gameObject);
		}
	}

	private void Start () {
		_shadow = transform.Find("BirdShadow").GetComponent<Projector>();
        _featherParticles = transform.GetComponentInChildren<ParticleSystem>();
        _featherParticles.enableEmission = false;

        _maxShadowRange = _shadow.farClipPlane;

		#region Graphics
		{
			_graphics = transform.Find("_graphics").gameObject;
			_animation = _graphics.animation;
			_animation["fall"].wrapMode = WrapMode.ClampForever;
			_animation["pick_up"].wrapMode = WrapMode.ClampForever;
			_animation["miss"].wrapMode = WrapMode.ClampForever;
			_animation["fall_loop"].wrapMode = WrapMode.PingPong;
			// The speed is zero so that Update can scrub these clips through normalizedTime,
			// driven by _stateTimer. ClampForever holds the last frame.
			_animation["fall"].speed = 0;
			_animation["miss"].speed = 0;
			_animation["pick_up"].speed = 0;
			_hipTransform = _graphics.transform.Find("root_Bird/Bird_Hips");
			_clawTransform = _hipTransform.Find("Bird_Spine/Bird_LeftUpLeg/Bird_LeftLeg/Bird_LeftFoot/Bird_LeftToeBase");
			_birdScale = _hipTransform.localScale;
			// The body stays hidden while circling; only the shadow is seen until a dive.
			SetGraphicsActive(false);
		}
		#endregion Graphics

		SetSpline(_startSpline);

		if(_active) {
			transform.position = GetPosition();
		}

		rigidbody.detectCollisions = false;

		_flyingLoop = AudioManager.Get.PlaySound(_flyingSound, transform.position, 30, 85, false);
		_flyingLoop.Source.loop = true;
		_flyingLoop.SetParent(transform);

		#region Filter
		// filter loop
		{
			_filterLoop = AudioManager.Get.PlaySound(_filterSound, transform.position);
			_filterLoop.Source.loop = true;
			_highPassFilter = _filterLoop.gameObject.AddComponent<AudioHighPassFilter>();
			UpdateFilter();
		}
		#endregion Filter
		
		// The shadow projector's far clip plane stands in for its opacity: 0 hides it and
		// _maxShadowRange shows it fully.
		_shadowAlpha = _active ? 1 : 0;
		_shadow.farClipPlane = Mathf.Lerp(0, _maxShadowRange, _shadowAlpha);

        Transform p = (Transform)Instantiate(_groundParticlePrefab, Vector3.zero, Quaternion.identity);
        _groundParticles = p.particleSystem;
        _groundParticles.enableEmission = false;
    }
	#endregion Monobehaviour
	
	public void SetActive (bool a) {
		SetActive(a, true);
	}

	/// <summary>
	/// The state flag decides whether activation restarts HUNTING. A nonzero alpha is needed
	/// because Update skips its hunting branch while the alpha is 0.
	/// </summary>
	public void SetActive (bool a, bool state) {
		SetActive(a, state, true);
	}
	
	public void SetActive (bool a, bool state, bool m) {
		// Once the bird has flown off with its prey and _doesReturn is false, no further
		// activation takes effect.
		if(_hasLeft) {
			return;
        }

        _active = a;

		if(_active && state) {
			SetState(State.HUNTING);
			_shadowAlpha = 0.01f;
        }

		if(!_active && _turnOffMusic) {
			AudioManager.Get.StopMusic();
		} else if(_active && !_turnOffMusic && m && _altMusic != null && _musicLoop == null) {
			_musicLoop = AudioManager.Get.PlaySound(_altMusic, Vector3.zero, 0, 0, false, false);
            _musicLoop.SetMusic();
			_musicLoop.Source.loop = true;
		}
	}

	public void KillPlayer () {
		AudioManager.Get.StopMusic();
		
		// Outside a dive or lift, the hunt starts at once: from HUNTING it dives immediately, and
		// in any other state it waits for Update. Mid-dive, _startHunt defers the switch until
		// RETURNING finishes.
		if(_currentState != State.DIVING && _currentState != State.LIFTING) {
            _currentPrey = null;
			_currentTarget = null;
            _failedDive = false;
			_preyGrabbed = false;
            _huntingPlayer = true;
            _returnTime = 10;
            if(_currentState == State.HUNTING) {
                SetState(State.DIVING);
            }

            Play2DSound(_endingSound);
		} else {
			_startHunt = true;
		}
	}

	#region Update Filter
	private void UpdateFilter () {
		// Closer means a lower cutoff, so more of the filter loop gets through. For example, a
		// distance of 40 gives Lerp(10, 22000, 0.5) = 11005 Hz, and 80 or more mutes it.
		float d = Vector3.Distance(_hipTransform.position, PlayerPhysics.Get.transform.position);
		if(d >= 80) {
			_filterLoop.SetVolume(0);
			return;
		} else {
			_filterLoop.SetVolume(1);
			_highPassFilter.cutoffFrequency = Mathf.Lerp(10, 22000, d / 80);
		}
	}
	#endregion Update Filter

	/// <summary>
	/// _failedDive is set after SetState has reset it, so a scripted dive always misses.
	/// </summary>
	public void Dive () {
		SetState(State.DIVING);
		_failedDive = true;
		_shadowAlpha = 0;
		Shriek();
	}

	#region SetState
	public void SetState (State s) {
		_currentState = s;
		_stateTimer = 0;
		
		if(_currentState == State.DIVING) {
			if(_huntingPlayer) {
				// Both points are flattened to y = 0, so the bird faces horizontally from
				// _endDiveTowards toward the player.
				Vector3 p = PlayerPhysics.Get.transform.position, t = _endDiveTowards.position;
				p.y = t.y = 0;
				transform.forward = Vector3.Normalize(p - t);
				_shadow.farClipPlane = 0;
			}
		
			Play2DSound(_diveSound);

			_failedDive = false;

			SetGraphicsActive(true);
			_animation.Play("fall");
			_featherParticles.enableEmission = true;

			if(_huntingPlayer && !WillHitPlayer()) {
				_failedDive = true;
			}
		}

		if(_currentState == State.LIFTING) {
			if(_failedDive) {
				if(_huntingPlayer) {
					// A missed dive on the player still uses up one step of the countdown.
					_killPlayer--;
				} else {
					Play2DSound(_missSound);
				}

				_currentPrey = null;
			}
		
			_animation.Play(_failedDive ? "miss" : "pick_up");

			// The camera shakes only if the bird is within 20 units of the player.
			if(Vector3.Distance(_hipTransform.position, PlayerPhysics.Get.transform.position) <= 20) {
				PlayerPhysics.Get.Cam.AddShake(Shake.ShakeType.BIRD);
			}
		} else if(_currentState == State.HUNTING) {
			_shadowAlpha = 0.001f;
			_currentPrey = null;
			_featherParticles.enableEmission = false;
			_preyGrabbed = false;
			SetGraphicsActive(false);
		} else if(_currentState == State.RETURNING) {
			_preyGrabbed = false;
			_featherParticles.enableEmission = false;
			SetGraphicsActive(false);

			// The prey is killed only when the grab succeeded. Without _doesReturn the bird
			// disables itself, and _hasLeft then blocks SetActive.
			if(_currentPrey && !_failedDive) {
				_currentPrey.Kill();
				
				if(!_doesReturn) {
					if(_turnOffMusic) {
						AudioManager.Get.StopMusic();
					} else if(_musicLoop) {
						_musicLoop.FadeOut(1);
						_musicLoop = null;
					}

					enabled = false;

					_hasLeft = true;
				}
			}

			// The scripted first prey is destroyed on every return, caught or not.
			if(_firstPrey) {
				Destroy(_firstPrey.gameObject);
				_firstPreyLocked = false;
			}

			if(_huntingPlayer && _killPlayer == 0) {
				StartCoroutine(WaitForCreditsScene());
			}
		} else if(_currentState == State.ENDING) {
			enabled = true;
			// The player's local pose here assumes it is still parented to the claw, as GrabPrey
			// leaves it at count 0.
			transform.localScale *= 2;

			PlayerPhysics c = PlayerPhysics.Get;
			c.transform.localPosition = new Vector3(-0.01f, -0.12f, 0.05f);
			SetSpline(_endingSpline);
			// The player is turned to face against the spline's overall direction, from its first
			// point to its last.
			c.SetDirection(-Vector3.Normalize(_spline._points[_spline._points.Count-1] - _spline._points[0]));
			c.transform.localScale = Vector3.one * 0.2f;

			SetGraphicsActive(true);
			_currentScale = _birdScale;
			_currentSplinePos = 0;
			UpdateSplinePosition();
			_animation.Play("fall_loop");
		}
	}
	#endregion SetState

	private void PlayFlyingLoop (float v) {
		_flyingLoop.SetVolume(v);
	}
	
	private void PlaySound (AudioClip clip) {
		AudioObject a = AudioManager.Get.PlaySound(clip, _hipTransform.position, 20, 150, true);
		a.SetParent(_hipTransform);
	}
	
	private void Play2DSound (AudioClip clip) {
		AudioManager.Get.PlaySound(clip, transform.position);
	}
	
	private void SetGraphicsActive (bool a) {
		_graphics.SetActiveRecursively(a);
	}

	public void SetSpline (Transform t) {
		// Reselecting the current holder returns before _speedMod is reset, so a speed that a
		// trigger set afterwards is kept.
		if(_currentSplineHolder && _currentSplineHolder == t) {
			return;
		}

		_speedMod = 1;
		
		_currentSplineHolder = t;
		_spline = null;
		_spline = new CatmullRomSpline();
		// The control points are the holder's children, in their hierarchy order.
		foreach (Transform child in t) {
			_spline.Add(child.position);
        }
		
		_spline.Build(true, 0.05f);
	}

	public void ResetPosition () {
		if(_active) {
			// The alpha is nonzero so that Update's hunting branch resumes.
			_shadowAlpha = 0.001f;
		}

		_currentSplinePos = 0;
		transform.position = GetPosition();
	}

	private Vector3 GetPosition () {
		Vector3 p, d;
		
		_spline.Evaluate(_currentSplinePos, out p, out d);
		
		return p;
	}

	private void CheckForPrey () {
		// Coming within _radius of the first prey locks it for the rest of the hunt.
		if(_firstPrey && Vector3.Distance(transform.position, _firstPrey.transform.position) <= _radius) {
			_firstPreyLocked = true;
		}
	
		float closest = Mathf.Infinity;
		PlayerChild cChild = null;
		bool a = false;
		
		foreach (PlayerChild child in PlayerPhysics.Get.Children) {
			float d = Vector3.Distance(transform.position, child.transform.position);

			// Any eligible child within _radius allows a pick, but the pick is the eligible child
			// with the smallest Size anywhere.
			if(d <= _radius && !child.Hiding && !child.IsStarving()) {
				a = true;
			}
			
			if(child.Size < closest && !child.Hiding && !child.IsStarving()) {
				closest = child.Size;
				cChild = child;
			}
		}
		
		if(a && cChild != null) {
			_currentPrey = cChild;
		}
	}
	
	private bool CheckPrey () {
		if((_firstPrey && _firstPreyLocked) || _huntingPlayer) {
			return true;
		}
		
		// The prey stays valid while it is not hiding and no collider lies between the bird's
		// graphics and the prey.
		return !_currentPrey.Hiding && !Physics.Linecast(_graphics.transform.position, _currentPrey.transform.position);
	}
	
	private void CheckForClosestChild () {
		bool wasNull = _currentTarget == null;
		
		_currentTarget = null;

		float closest = Mathf.Infinity;
		PlayerChild cChild = null;
		bool a = false;

		foreach (PlayerChild child in PlayerPhysics.Get.Children) {
			// Range is measured from the spline holder, not from the bird. The range test does not
			// check IsStarving, but the pick does.
			if(Vector3.Distance(_currentSplineHolder.position, child.transform.position) <= 75 && !child.Hiding) {
				a = true;
			}
			
			if(child.Size < closest && !child.Hiding && !child.IsStarving()) {
				closest = child.Size;
				cChild = child;
			}
		}

		if(a && cChild != null) {
			// The bird shrieks only when a target appears after none.
			if(wasNull) {
				Shriek();
			}
		
			_currentTarget = cChild;
		}
	}

	private void Shriek () {
		if(_shriekDelay > 0) {
			return;
		}

		AudioClip clip = _shriekSounds[Random.Range(0, _shriekSounds.Length)];
		// The delay equals the clip length, so shrieks never overlap. Update counts it down.
		_shriekDelay = clip.length;
		PlaySound(clip);
	}

	public void GrabPrey () {
		if(!_currentPrey && !_firstPrey && !_huntingPlayer) {
			return;
		}
		
		_preyGrabbed = true;

		if(_firstPrey) {
			Destroy(_firstPrey._rigidbody);
			Destroy(_firstPrey._collider);
			_firstPrey.enabled = false;
			_firstPrey.transform.parent = _clawTransform;
			_firstPrey.transform.localPosition = new Vector3(-0.0375f, -0.025f, 0.02f);
			_firstPrey.transform.localEulerAngles = new Vector3(25, 25, 320);
			_firstPrey.SetDirection(-transform.forward);
			
			Play2DSound(_hitSound);
		} else if(_huntingPlayer) {
			_killPlayer--;
			
			if(_killPlayer == 1) {
				PlayerPhysics p = PlayerPhysics.Get;
				
				// Each child is matched to _kidPositions by index and runs there only if it is
				// within 100 units.
				for(int i = 0; i < p.Children.Count; i++) {
					if(Vector3.Distance(p.Children[i].transform.position, _kidPositions[i].position) < 100) {
						p.Children[i].SetRunTo(_kidPositions[i]);
					}
				}
				
				PlayerPhysics.Get.HitByBird(-transform.forward);
			} else if(_killPlayer == 0) {
				PlayerPhysics p = PlayerPhysics.Get;
				
				p.SetState(PlayerPhysics.PlayerState.PINNED);

				p.transform.parent = _clawTransform;
				p.transform.localPosition = new Vector3(-0.035f, -0.055f, 0.045f);
				p.transform.localEulerAngles = new Vector3(325, 275, 15);
				p.SetDirection(-transform.forward);
			} else {
				PlayerPhysics.Get.HitByBird(-transform.forward);
			}
		} else {
			Play2DSound(_catchSound);
			Play2DSound(_deathAmbianceSound);
			
			_currentPrey.SetState(PlayerChild.ChildState.PINNED);

			_currentPrey.transform.parent = _clawTransform;
			_currentPrey.transform.localPosition = new Vector3(-0.035f, -0.055f, 0.045f);
			_currentPrey.transform.localEulerAngles = new Vector3(325, 275, 15);
			_currentPrey.SetDirection(-transform.forward);
		}
	}

	private void RayForParticles () {
		RaycastHit h;
		
		// A linecast 20 units straight down from the hip places the dust emitter where it hits.
		if(Physics.Linecast(_hipTransform.position, _hipTransform.position - Vector3.up * 20, out h, GrytMovement.RAY_MASKS)) {
            _groundParticles.enableEmission = true;
            _groundParticles.transform.position = h.point;
        } else {
			_groundParticles.enableEmission = false;
        }
	}

	private void UpdateSplinePosition () {
		// This advances 37.5 units of arc per second. For example, a spline of length 375 at dt
		// 0.02 gives 0.02 / 375 / 2 * 75 = 0.002. The bird faces against the spline's derivative.
		_currentSplinePos += Time.deltaTime / _spline.GetLength() / 2 * 75;
		
		_currentSplinePos %= 1;

		Vector3 fP, fD;
		_spline.Evaluate(_currentSplinePos, out fP, out fD);
		transform.position = fP;
		transform.forward = -fD;
	}

	private void FollowPrey () {
		if(_preyGrabbed) {
			return;
		}
		
		if(!_failedDive || _huntingPlayer) {
			// Until the grab, the bird is pinned to the target each frame: the current prey, else
			// the player when hunting, else the first prey.
			transform.position = _currentPrey ? _currentPrey.transform.position : (_huntingPlayer ? PlayerPhysics.Get.transform.position : _firstPrey.transform.position);

			if(!CheckPrey()) {
				_failedDive = true;
			}
		}
	}

    private void Update () {
		if(MenuBase.Paused || _waiting) return;

		PlayFlyingLoop(_shadowAlpha);

		if(_currentState == State.ENDING) {
			UpdateSplinePosition();
			return;
		} else {
            if (!_active && _musicLoop != null) {
                _musicLoop.SetVolume(Mathf.MoveTowards(_musicLoop.Volume, 0, Time.deltaTime));
                if (_musicLoop.Volume == 0) {
                    _musicLoop.Source.Stop();
                    _musicLoop._destroyAutomatically = true;
                    _musicLoop = null;
                }
            } else if (_active && _musicLoop != null) {
                _musicLoop.SetVolume(Mathf.MoveTowards(_musicLoop.Volume, 1, Time.deltaTime));
            }
		}

        // While inactive, faded out and not mid-dive, the bird idles. A first prey wakes it by
        // lending its own _active flag.
        if(!_active && _shadowAlpha == 0 && _currentState != State.LIFTING && _currentState != State.DIVING) {
			if(_firstPrey) {
				_active = _firstPrey._active;
				if(_active) {
					_shadowAlpha = 0.01f;
				}
			}

			return;
		}
		
		#region Update Shriek Delay
		{
			_shriekDelay = Mathf.Max(_shriekDelay - Time.deltaTime, 0);
		}
		#endregion Update Shriek Delay
		
		UpdateFilter();

		if(_shadowAlpha > 0 && !_huntingPlayer) {
			#region Checking
			if(_shadowAlpha > 0.25f && _active) {
				CheckForClosestChild();
			}
			#endregion Checking

			#region Bank
			float bank = 1;
			#endregion Bank

			#region Following
			if(_firstPrey || (_currentTarget && !_currentPrey)) {
				Quaternion last = transform.rotation;
				transform.LookAt(_firstPrey != null ? _firstPrey.transform.position : _currentTarget.transform.position);
				// The slerp fraction is capped by (1 - angle/180) * TURN_LIMIT, so wider turns are
				// slower. At 90 degrees the cap is 0.03, below dt * 2 = 0.032 at 60 fps.
				transform.rotation = Quaternion.Slerp(last, transform.rotation, Mathf.Clamp(Time.deltaTime * TURN_SPEED, 0, (1 - Quaternion.Angle(last, transform.rotation) / 180) * TURN_LIMIT));
				// The angle turned this frame narrows the shadow to fake banking. For example, 1
				// degree gives 0.6, and the result is floored at 0.4.
				bank -= Quaternion.Angle(last, transform.rotation) * 0.4f;
				transform.position += transform.forward * Time.deltaTime * _moveSpeed * 2 * _speedMod;
			} else {
				// The parameter advances at the same world speed as the translation, so the
				// steering target stays just ahead of the bird.
				_currentSplinePos += Time.deltaTime / _spline.GetLength() * 2 * _moveSpeed * _speedMod;
				
				_currentSplinePos %= 1;

				if(!_currentPrey) {
					Quaternion last = transform.rotation;
					transform.LookAt(GetPosition());
					transform.rotation = Quaternion.Slerp(last, transform.rotation, Time.deltaTime * TURN_SPEED);
					bank -= Quaternion.Angle(last, transform.rotation) * 0.4f;
				}

				transform.position += transform.forward * Time.deltaTime * _moveSpeed * 2 * _speedMod;
			}

			bank = Mathf.Max(0.4f, bank);
			_shadow.aspectRatio = Mathf.MoveTowards(_shadow.aspectRatio, bank, Time.deltaTime * 0.2f);
			#endregion Following

			#region Shadow
			// The shadow fades out at 1/_shadowFadeTime per second once prey is chosen, the first
			// prey is locked or the bird is inactive. A full fade-out starts the dive.
			_shadowAlpha = Mathf.MoveTowards(_shadowAlpha, _currentPrey != null || _firstPreyLocked || !_active ? 0 : 1, Time.deltaTime / _shadowFadeTime);
			_shadow.farClipPlane = Mathf.Lerp(0, _maxShadowRange, _shadowAlpha);
			#endregion Shadow
			
			// not locked onto a target yet
			if(!_firstPreyLocked && !_currentPrey && _shadowAlpha == 1) {
				CheckForPrey();
				// target
			} else if(_currentPrey || _firstPreyLocked) {
				// ready to dive
				if(_shadowAlpha == 0) {
					SetState(State.DIVING);
				} else if(_currentTarget == null) {
					_currentPrey = null;
				}
			}
		}
		
		// dive
		else if(_currentState == State.DIVING) {
			FollowPrey();
			
			// The bird grows from zero to full size over the first half of the fall. At
			// normalizedTime 0.25 it is at half size.
			_currentScale = Vector3.Lerp(Vector3.zero, _birdScale, Mathf.Clamp01(_animation["fall"].normalizedTime * 2));
			_stateTimer = Mathf.Min(_stateTimer + Time.deltaTime / _animation["fall"].length, 1);
			_animation["fall"].normalizedTime = _stateTimer;
			_animation.Play("fall");
			
			if(_stateTimer == 1) {
				SetState(State.LIFTING);
			}
			
			RayForParticles();
		}
		// lifting
		else if(_currentState == State.LIFTING) {
			FollowPrey();

			bool ending = _huntingPlayer && _killPlayer == 0;
			
			float last = _stateTimer;

			// The final lift runs at 0.8 speed, so the clip takes 1.25 times as long.
			_stateTimer = Mathf.Min(_stateTimer + Time.deltaTime / _animation[_failedDive ? "miss" : "pick_up"].length * (ending ? 0.8f : 1), 1);
			_animation[_failedDive ? "miss" : "pick_up"].normalizedTime = _stateTimer;

			// Comparing the last and current timers makes the fade to white fire once, on the
			// frame that crosses END_FADE_TIME before the clip ends.
			if(ending && _stateTimer * _animation["pick_up"].length >= _animation["pick_up"].length - END_FADE_TIME && last * _animation["pick_up"].length < _animation["pick_up"].length - END_FADE_TIME) {
				TutorialManager.Get.FadeToWhite(END_FADE_TIME);
			}

			_animation.Play(_failedDive ? "miss" : "pick_up");

			// Same crossing test as the fade: GrabPrey fires once, when the timer passes this
			// fraction.
			if(!_failedDive && last < 0.0952381f && _stateTimer >= 0.0952381f) {
				GrabPrey();
			}
		
			// The bird shrinks to nothing over the second half of the clip. At 0.75 it is at half
			// size.
			_currentScale = Vector3.Lerp(_birdScale, Vector3.zero, Mathf.Clamp01(_animation[_failedDive ? "miss" : "pick_up"].normalizedTime * 2 - 1));
			
			if(_stateTimer == 1) {
				SetState(State.RETURNING);
			}
			
			RayForParticles();
		}
		else if(_currentState == State.RETURNING) {
			// When the player hunt still has more than one step left, the cap of 0 holds the timer
			// at 0, so the next dive begins on the next frame. Otherwise the return lasts
			// _returnTime seconds.
			_stateTimer = Mathf.Min(_stateTimer + Time.deltaTime / _returnTime, _huntingPlayer && _killPlayer > 1 ? 0 : 1);
			
			if((_huntingPlayer && _killPlayer > 1 && _stateTimer == 0) || _stateTimer == 1) {
				if(!_huntingPlayer && !_startHunt) {
					SetState(State.HUNTING);
				} else {
                    if (!_huntingPlayer) {
                        Play2DSound(_endingSound);
                    }

					_huntingPlayer = true;
					_returnTime = 10;
					SetState(State.DIVING);
				}
			}
		}
	}
	
	private void LateUpdate () {
		// Written after animation sampling, so this scale overrides any scale the clips set on the
		// hip.
		_hipTransform.localScale = _currentScale;
		_featherParticles.transform.position = _hipTransform.position;
	}
	
	#region Wait For End Scene
	private IEnumerator WaitForCreditsScene () {
		float timer = 0;

		// _waiting freezes Update for the 4 seconds while the white fade is reissued each frame.
		_waiting = true;
		
		while (timer < 4) {
			timer += Time.deltaTime;
			TutorialManager.Get.FadeToWhite(END_FADE_TIME);
			yield return 0;
		}
		
		TutorialManager.Get.FadeFromWhite(END_FADE_BACK_TIME);
		
		SetGraphicsActive(false);
		_waiting = false;
		enabled = false;

		PlayerPhysics pp = PlayerPhysics.Get;
		
		for(int i = 0; i < _scenes.Length; i++) {
			pp.Cam.AddScene(_scenes[i]);
		}
	}
	#endregion Wait For End Scene

	private void OnDrawGizmos () {
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, _radius);
	}
}
