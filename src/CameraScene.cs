/*
 * Drives one step of a scripted sequence: optional music and sound, a set of scrolling credit
 * panels built from serialized containers, and an optional camera move between two transforms
 * while the player's children run from start markers to end markers. StartScene must be called
 * first; it builds the CreditsEntry array, places the camera and freezes the children at their
 * starts. Update then advances one shared timer, first through the credits (scaled by
 * CREDITS_TIME) and, once the last panel has scrolled into place, through the cutscene (clamped to
 * _time), starting the children's run at that switch. Finished is true only when both parts are
 * done, and GetExtraPos/SetExtraPos let a following scene continue the credits' horizontal scroll.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serialized container
/// </summary>
[Serializable]
public class CreditsContainer
{
    /// <summary>
    /// Background behind this panel; CreditsEntry reads its width and height to size the panel.
    /// </summary>
    public Texture _bg;
    /// <summary>
    /// Space-separated words; each single space starts a new word, and an empty string gives a
    /// panel with background only.
    /// </summary>
    public string _words;
    /// <summary>
    /// One color per word in word order, so it needs at least as many entries as the text has
    /// words.
    /// </summary>
    public Color[] _wordColors;
}

[Serializable]
public class CameraScene
{
    #region Constants
    /// <summary>
    /// Seconds of credits timer that correspond to a scroll position of 1.0 in CreditsEntry.
    /// </summary>
    private const float CREDITS_TIME = 14.0f;
    /// <summary>
    /// FADE_TIME plus FADE_OFFSET give how long before _time an end-game scene starts fading; with
    /// _time 5 the fade begins when the timer crosses 1 second.
    /// </summary>
    private const float FADE_TIME = 3.0f;
    private const float FADE_OFFSET = 1.0f;
    private const int TEXT_SIZE = 48;
    private const int TEXT_SIZE_SMALL = 36;
    #endregion

    public Transform _point1;       // the camera points we will interpolate between 
    public Transform _point2;       //
    public Transform[] _cubStarts;  // Start and end positions for the Herozoids
    public Transform[] _cubEnds;    //
    public Font _font;              // Font we want to use for the scene
    public float _time = 5.0f;      // Time we want to scene to last for

    public CreditsContainer[] _containers;

    /// <summary>
    /// _endGame makes StartPlayingScene switch to the bird's ending instead of running the
    /// children, triggers the fade and ends the scene one second before _time; _listCredits selects
    /// the stacked list layout.
    /// </summary>
    public bool _endGame;
    public bool _listCredits = false;

    public AudioClip _musicClip;
    public AudioClip _soundClip;

    // Some internal variables we dont need to serialise
    private bool _isCutscene = true;
    private bool _isCredits = true;
    /// <summary>
    /// Shared by both phases: it counts credits time first and is reset to zero when the cutscene
    /// takes over.
    /// </summary>
    private float _timer;  
    private Transform _camera;
    private CreditsEntry[] _credits;

    /// <summary>
    /// Set in StartScene; a part that is not configured starts as already finished.
    /// </summary>
    private bool _creditsFinished;
    private bool _sceneFinished;

    public void StartScene(Transform camera)
    {
        if (_musicClip != null)
        {
            Track[] tracks = new Track[1];
            tracks[0] = new Track();
            tracks[0]._clip = _musicClip;
            // Looping is turned off through the track's _ao after PlayMusic, so this relies on
            // PlayMusic having assigned it.
            tracks[0]._fadeIn = tracks[0]._fadeOut = 0.5f;

            AudioManager.Get.PlayMusic(tracks);

            tracks[0]._ao.Source.loop = false;
        }

        if (_soundClip != null)
        {
            AudioManager.Get.PlaySound(_soundClip, camera.position);
        }


        if (!_listCredits)
        {
            GUIStyle style = new GUIStyle();
            style.font = _font;
            style.fontSize = TEXT_SIZE;
            style.clipping = TextClipping.Overflow;

            // Panel mode: entry i gets number i, so each panel sits one background width further
            // right and they scroll past one after another.
            _credits = new CreditsEntry[_containers.Length];

            for (int i = 0; i < _credits.Length; ++i)
            {
                _credits[i] = new CreditsEntry(_containers[i]._words, i, _containers[i]._wordColors, style, _containers[i]._bg, false);
            }

        }
        else
        {
            GUIStyle style = new GUIStyle();
            style.font = _font;
            style.fontSize = TEXT_SIZE_SMALL;
            style.clipping = TextClipping.Overflow;

            _credits = new CreditsEntry[_containers.Length];

            int number = 0;
            int y = 0;
            // Counts non-empty containers except the last; this count plus a size-dependent pad
            // centers the stack vertically.
            int credits = 0;
            for (int i = 0; i < _credits.Length - 1; ++i)
            {
                if (_containers[i]._words != string.Empty) ++credits;
            }

            for (int i = 0; i < _credits.Length; ++i)
            {
                // In list mode most entries share one number, so they occupy the same horizontal
                // slot and are stacked vertically instead.
                _credits[i] = new CreditsEntry(_containers[i]._words, number, _containers[i]._wordColors, style, _containers[i]._bg, true);

                // Only the first text entry (the second container when the first is empty) draws
                // its background; later text rows are drawn over it without one, while empty-word
                // containers still draw theirs.
                if (i >= (_containers[0]._words == string.Empty ? 2 : 1) && _containers[i]._words != string.Empty) _credits[i].SetRenderBackground(false);

                // The slot number advances after a leading empty container and before a trailing
                // empty last container, so those background-only panels get their own positions.
                if (((i == 0 && _containers[i]._words == string.Empty) || (i + 1 == _containers.Length -1
                    && _containers[i + 1]._words == string.Empty))) ++number;

                if (_containers[i]._words != string.Empty)
                {
                    // Example with three non-empty containers: credits is 2, the length is odd so
                    // extra is 4, and rows 0, 1 and 2 move by -70, -35 and 0 pixels. Entries with
                    // empty words have no positions and are skipped.
                    _credits[i].UpdateListPosition(y, credits + ((_containers.Length == 1) ? 4 : ((_containers.Length % 2 == 0) ? 3 : 2)));
                    ++y;
                }
            }
        }

        _camera = camera;
        // Places the camera for the current timer value, which is at _point1 when the timer is
        // zero.
        UpdateCamera();

        _isCutscene = _point1 != null && _point2 != null;
        _isCredits = _credits != null && _credits.Length > 0;
        _creditsFinished = !_isCredits;
        _sceneFinished = !_isCutscene;

        PlayerChild[] children = PlayerPhysics.Get.Children.ToArray();
        // Put cubs in their starting positions
        if (_cubStarts != null && _cubStarts.Length >= children.Length)
        {
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].transform.position = _cubStarts[i].position;
                children[i].RayToGround();
                children[i].ClearRunTo();
                children[i].SetState(PlayerChild.ChildState.FREEZE);
            }
        }

        // With credits present, Update starts the children's run once the credits end.
        if (!_isCredits && _isCutscene) StartPlayingScene(children);
    }

    private void StartPlayingScene(PlayerChild[] children)
    {
        // An end-game scene hides and disables every child and hands over to the bird's ending
        // state instead of running them.
        if (_endGame)
        {
            Bird.Get.SetState(Bird.State.ENDING);
            foreach (PlayerChild c in PlayerPhysics.Get.Children)
            {
                c.gameObject.SetActiveRecursively(false);
                c.enabled = false;
            }
            return;
        }

        // Every child needs both a start and an end marker, matched by index.
        if (_cubEnds == null || _cubEnds.Length < children.Length || _cubStarts == null || _cubStarts.Length < children.Length || _endGame) return;

        for (int i = 0; i < children.Length; ++i)
        {
            children[i].SetDirection(Vector3.Normalize(_cubEnds[i].position - _cubStarts[i].position));
            children[i].SetRunTo(_cubEnds[i]);
            children[i].SetState(PlayerChild.ChildState.NORMAL);
            children[i].SetCanRun(false);
            // Speed factor is random in 0.4 to 0.6 so the children do not move in lockstep.
            children[i].SetMovementMod(0.5f + UnityEngine.Random.Range(-0.1f, 0.1f));
        }
    }

    /// <summary>
    /// With only _point1 the camera snaps to it; with both it moves along the segment in proportion
    /// to _timer/_time (2.5 of 5 seconds gives the midpoint), with Lerp and Slerp clamping t to
    /// 0..1. Without _point1 the camera is left alone.
    /// </summary>
    private void UpdateCamera()
    {
        if (_point2 == null && _point1 != null)
        {
            _camera.position = _point1.position;
            _camera.rotation = _point1.rotation;
        }
        else if(_point1 != null)
        {
            float t = _timer / _time;
            _camera.position = Vector3.Lerp(_point1.position, _point2.position, t);
            _camera.rotation = Quaternion.Slerp(_point1.rotation, _point2.rotation, t);
        }
    }

    public void Update(float dt)
    {
        if (_isCredits && _credits != null)
        {
            _timer += dt;
            // Only the last panel is tested, since it starts furthest right and is the last to
            // reach its end position.
            if (_credits[_credits.Length - 1].Finished(_timer / CREDITS_TIME))
            {
                _creditsFinished = true;
                if (_isCutscene)
                {
                    _timer = 0.0f;
                    // Clearing _credits sends later updates to the cutscene branch and stops
                    // rendering; without a cutscene the credits keep updating and drawing.
                    _credits = null;
                    StartPlayingScene(PlayerPhysics.Get.Children.ToArray());
                }
            }
        }
        else
        {
            float old = _timer;
            // Clamping keeps the camera at _point2 after _time and lets the crossing test below
            // fire once.
            _timer = Mathf.Clamp(_timer + dt, 0.0f, _time);

            UpdateCamera();

            // Fires only on the frame the timer crosses the threshold, because old must lie below
            // it.
            if (_endGame && old < _time - FADE_TIME - FADE_OFFSET && _timer >= _time - FADE_TIME - FADE_OFFSET)
            {
                TutorialManager.Get.FadeToWhite(FADE_TIME);
            }

            if (!_sceneFinished)
            {
                // End scene when we get to 85% of the duration we want the the
                // scene to last for or when game ends when 1 second before end game
                if (_timer >= ((_endGame) ? _time - 1.0f : _time * 0.85f))
                {
                    // Example: with _time 5 a normal scene ends at 4.25 seconds and an end-game
                    // scene at 4; the camera keeps moving until the timer is clamped.
                    _sceneFinished = true;
                }
            }
        }
    }

    public float GetExtraPos()
    {
        // Hands the next scene the right-edge offset of the last credits panel so its panels
        // continue from there; a scene with a cutscene reports zero.
        return (_isCutscene) ? 0.0f : _credits[_credits.Length - 1].GetXOffset(_timer / CREDITS_TIME);
    }

    public void SetExtraPos(float x)
    {
        // Applies the same horizontal shift to every panel of this scene.
        if (!_isCredits) return;

        foreach (CreditsEntry ce in _credits)
            ce.SetXOffset(x);
    }

    public bool Finished()
    {
        return _creditsFinished && _sceneFinished;
    }

    public void Render()
    {
        // Every panel is drawn at the same credits position, so all panels move together.
        if (!_isCredits || _credits == null) return;
        for (int i = 0; i < _credits.Length; ++i)
            _credits[i].Render(_timer / CREDITS_TIME);
    }
}
