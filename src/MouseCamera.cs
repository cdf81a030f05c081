/*
 * Third-person orbit camera that also plays queued CameraScene sequences. While a queued scene
 * remains, Logic hands control to the scenes: it updates each started scene, starts the next when
 * the current reports Finished, and fades out and loads the menu for an end-game scene or on
 * Escape. Otherwise the camera turns toward a follow override, holds a locked pose, or orbits the
 * player using mouse input, scroll zoom, smoothing and head bob, then adds the sum of active
 * shakes and can be pushed in front of terrain. OnGUI draws the credits of every started scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseCamera : BaseCamera
{
	#region Constants and Statics
    private const float MIN_Y = -1.25f;
    private const float MAX_Y = 12.0f;
    private const float MIN_DISTANCE = 6.0f;
    private const float MAX_DISTANCE = 16.0f;
    private const float SCROLL_FORCE = 5.0f;

    /// <summary>
    /// Read by Logic to flip vertical mouse movement; UpdateInvert refreshes it from the stored
    /// "inverted" preference, where 1 means inverted.
    /// </summary>
    public static bool INVERTED = false;
    public static void UpdateInvert()
    {
        INVERTED = ShelterPlayerPrefs.Get.GetInt("inverted", 0) == 1;
    }
	#endregion

	#region Serialized Members
    public float _distance = MIN_DISTANCE;
    public float _height = 2.0f;
    public float _lookHeight = 1.0f;

    public bool _collideWithGround = false;

    public Vector2 _mouseSensitivity = new Vector2(1, 1);
    public Vector2 _mouseMaxSpeed = new Vector2(1200, 1200);
    #endregion

    private bool _fullyLocked = false;
    private bool _enabled = false;

	#region Gameplay Members
    /// <summary>
    /// x is the orbit yaw in radians; y is a height offset added to the camera, clamped to
    /// MIN_Y..MAX_Y.
    /// </summary>
    private Vector2 _angle;
    private Transform _followBone;
    /// <summary>
    /// Head bone and player positions captured on the first orbit frame as the head-bob reference;
    /// a zero bone position means not yet captured.
    /// </summary>
    private Vector3 _startBonePos;
    private Vector3 _startPlayerPos;
    public float _lookDelta = 3.0f;

    // Temp over rides
    private Transform _followOverride = null;

    private List<Shake> _currentShakes = new List<Shake>();
    private List<CameraScene> _currentScenes = new List<CameraScene>();
    /// <summary>
    /// Index of the scene in progress; scenes before it stay updated and drawn so their credits
    /// keep scrolling.
    /// </summary>
    private int _currentScene = 0;
	#endregion

	#region Locking Members
    private bool _locked = false;
    private Vector3 _lockedPosition;
    private Vector3 _lockedRotation;
    private Vector3 _lastPos;
    #endregion

    /// <summary>
    /// Set once a fade-out coroutine starts; it blocks further scene changes and a second fade.
    /// </summary>
    private bool _ending = false;
	#region BaseClass




    public override void Start()
    {
        base.Start();
        // Yaw of the player's facing direction plus pi, so the orbit position starts behind the
        // player.
        _angle = new Vector2(Mathf.Atan2(_player.GetDirection().z, _player.GetDirection().x) + Mathf.PI, 0.0f);
        SetEnabled(true);
    }
    #endregion

    #region Start/End Scene
    public void SetFollowOverride(Transform t)
    {
        _followOverride = t;
    }

    public void LockCamera()
    {
        _locked = true;
        _lockedPosition = this.transform.position;
        // Logic reapplies this pose every frame while _locked is set.
        _lockedRotation = transform.eulerAngles;
    }
    #endregion

    public void SetEnabled(bool b)
    {
        _enabled = b;
        // Enabling hides and locks the cursor for mouse look; disabling frees it.
        Screen.showCursor = !_enabled;
        Screen.lockCursor = _enabled;
    }

    public void SetFullyLocked(bool l)
    {
        _fullyLocked = l;
    }

    private void EndGame()
    {
        SetEnabled(false);
        // Frees the cursor before loading the menu scene.
        SaveManager.Get.LoadImmediate("Menu_00");

    }

    protected override void Logic(float dt)
    {
        if (_currentScenes.Count > _currentScene)
        {
            // Escape fades out over two seconds and returns to the menu, unless a fade is already
            // running.
            if(Input.GetKeyDown(KeyCode.Escape) && !_ending) StartCoroutine(ExitDuringCredits());

            // Scenes up to and including the current one are updated, so earlier ones keep
            // scrolling alongside it.
            for (int i = 0; i < Mathf.Min(_currentScene + 1, _currentScenes.Count); ++i) _currentScenes[i].Update(dt);

            if (_currentScene <= _currentScenes.Count - 1 && _currentScenes[_currentScene].Finished())
            {
                // An end-game scene does not advance; its fade runs and _ending stops this branch
                // from restarting it on later frames.
                if (_currentScenes[_currentScene]._endGame && !_ending) StartCoroutine(Ending());
                if (!_ending)
                {
                    ++_currentScene;

                    if (_currentScenes.Count > _currentScene)
                    {
                        _currentScenes[_currentScene].StartScene(transform);
                        // The new scene's credits continue from where the previous scene's last
                        // panel stopped.
                        _currentScenes[_currentScene].SetExtraPos(_currentScenes[_currentScene - 1].GetExtraPos());
                    }
                }
            }

            // While scenes play, the orbit, lock, shake and ground collision below are skipped.
            return;
        }
        if (_followOverride)
        {
            Quaternion old = transform.rotation;
            transform.LookAt(_followOverride.position);

            // Moves a fraction dt*5 of the way toward facing the target each frame, a tenth at 50
            // fps; shake and collision are skipped here too.
            transform.rotation = Quaternion.Slerp(old, transform.rotation, dt * 5.0f);
            return;
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                SetEnabled(true);
            }

            if (!_locked)
            {
                if (_enabled && !_fullyLocked)
                {
                    // Each axis delta is scaled by sensitivity and capped by the max speed;
                    // INVERTED only flips the vertical sign.
                    _angle.x -= Mathf.Clamp(Input.GetAxis("Mouse X") * _mouseSensitivity.x, -_mouseMaxSpeed.x, _mouseMaxSpeed.x);
                    _angle.y -= (INVERTED) ? -Mathf.Clamp(Input.GetAxis("Mouse Y") * _mouseSensitivity.y, -_mouseMaxSpeed.y, _mouseMaxSpeed.y) : Mathf.Clamp(Input.GetAxis("Mouse Y") * _mouseSensitivity.y, -_mouseMaxSpeed.y, _mouseMaxSpeed.y);
                }

                // Scrolling forward moves the camera closer; distance stays within 6 to 16.
                _distance -= Input.GetAxis("Mouse ScrollWheel") * SCROLL_FORCE;
                _distance = Mathf.Clamp(_distance, MIN_DISTANCE, MAX_DISTANCE);
                _angle.y = Mathf.Clamp(_angle.y, MIN_Y, MAX_Y);

                // Orbit point on a circle of radius _distance around the player, raised by _height
                // plus the vertical offset.
                Vector3 pos = _player.transform.position;
                pos.y += _height + _angle.y;
                pos.x += Mathf.Cos(_angle.x) * _distance;
                pos.z += Mathf.Sin(_angle.x) * _distance;


                // Smoothing factor dt/0.04 reaches the target in one frame at 25 fps or slower and
                // half way at 50 fps, since Lerp clamps it at 1.
                transform.position = Vector3.Lerp(_lastPos, pos, dt / 0.04f);
                _lastPos = transform.position;
                // Rotation eases toward looking at a point _lookHeight above the player, snapping
                // fully once dt reaches 0.02.
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(((_player.transform.position + Vector3.up * _lookHeight) - transform.position).normalized, Vector3.up), (dt / 0.02f));

                _followBone = _player._headTransform;
                if (_startBonePos == Vector3.zero)
                {
                    _startBonePos = _followBone.position;
                    _startPlayerPos = _player.transform.position;
                }
                // Adds 30 percent of the head's vertical movement relative to the body, e.g. the
                // head dropping 0.1 more than the player moves the camera down 0.03.
                transform.position += Vector3.up * (_followBone.position.y - _startBonePos.y - (_player.transform.position.y - _startPlayerPos.y)) * 0.3f;
            }
            else
            {
                transform.position = _lockedPosition;
                transform.eulerAngles = _lockedRotation;
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Add shake effects
        Vector3 off = GetCurrentOffset();

        // Shake offsets move the camera along its own right and up axes and roll it around
        // forward.
        transform.position += off.x * transform.right + off.y * transform.up;
        transform.Rotate(Vector3.forward * GetCurrentRotation());

        RaycastHit hit;
        // Casts from the player to a point nearClipPlane*10 beyond the camera; on a terrain hit
        // the camera is set that distance back from the hit toward the player, keeping it in front
        // of the ground.
        if (_collideWithGround && !_locked && Physics.Linecast(_player.transform.position, transform.position + (transform.position - _player.transform.position).normalized * camera.nearClipPlane * 10, out hit, TERRAIN_MASKS))
        {
            transform.position = hit.point  + (_player.transform.position - transform.position).normalized * camera.nearClipPlane * 10;
        }
    }

    private System.Collections.IEnumerator Ending()
    {
        float timer = 0.0f;
        _ending = true;
        // Calls FadeToWhite every frame for eight seconds, then loads the menu; ExitDuringCredits
        // does the same over two seconds.
        while (timer < 8.0f)
        {
            timer += Time.deltaTime;

            TutorialManager.Get.FadeToWhite(8.0f);
            yield return 0;
        }
        EndGame();
    }

    private System.Collections.IEnumerator ExitDuringCredits()
    {
        float timer = 0.0f;
        _ending = true;
        while (timer < 2.0f)
        {
            timer += Time.deltaTime;

            TutorialManager.Get.FadeToWhite(2.0f);
            yield return 0;
        }

        EndGame();
    }

    private void OnGUI()
    {
        if (_currentScenes.Count > 0)
        {
            for(int i = 0; i < Mathf.Min(_currentScene + 1, _currentScenes.Count); ++i) _currentScenes[i].Render();
        }
    }

    #region Camera Effects
    public void AddScene(CameraScene cs)
    {
        _currentScenes.Add(cs);

        if (_currentScenes.Count == 1)
        {
            // The first queued scene disables every MenuBase on this object and starts at once;
            // later ones wait for the scenes before them to finish.
            MenuBase[] menus = GetComponents<MenuBase>() as MenuBase[];
            foreach(MenuBase mb in menus)
            {
                mb.enabled = false;
            }

            _currentScene = 0;
            _currentScenes[0].StartScene(transform);
        }
    }

    public void AddShake(Shake.ShakeType type)
    {
        _currentShakes.Add(new Shake(type));
    }

    private Vector3 GetCurrentOffset()
    {
        Vector3 ret = Vector3.zero;
        // Sums active shake offsets and removes finished shakes in place, stepping i back so the
        // next shake is not skipped.
        for (int i = 0; i < _currentShakes.Count; ++i)
        {
            if (!_currentShakes[i].Finished())
            {
                ret += _currentShakes[i].GetOffset();
            }
            else
            {
                _currentShakes.RemoveAt(i);
                --i;
            }
        }

        return ret;
    }

    private float GetCurrentRotation()
    {
        float ret = 0.0f;
        // Same pruning as GetCurrentOffset; whichever runs first in a frame removes the finished
        // shakes.
        for (int i = 0; i < _currentShakes.Count; ++i)
        {
            if (!_currentShakes[i].Finished())
            {
                ret += _currentShakes[i].GetRotation();
            }
            else
            {
                _currentShakes.RemoveAt(i);
                --i;
            }
        }

        return ret;
    }
    #endregion;

}
