using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A tutorial picture and how many seconds it is shown, set in the inspector of a TutorialTrigger.
/// </summary>
[System.Serializable]
public class Tutorial
{
	public Texture _texture;
	public float _time = 5.0f;
}

/// <summary>
/// One in every scene: shows the queued tutorials one after another and draws the full-screen fade
/// overlay. Both run on real time and hold still while a menu pauses the game, unless
/// PAUSE_ECXEPTION lets the fade out of the pause menu go on.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	#region Constants and Statics
	/// <summary>
	/// Set by the pause menu's exit, cleared by the splash.
	/// </summary>
	public static bool PAUSE_ECXEPTION = false;

	private static TutorialManager _tutorialManager;
	public static TutorialManager Get
	{
		get
		{
			return _tutorialManager;
		}
	}
	#endregion

	#region Members
	private List<Tutorial> _tutorials = new List<Tutorial>();
	private float _tutorialTimer;

	private Color _fadeColor = Color.white;
	private float _alpha;
	private float _fadeTarget;
	private float _fadeSpeed;

	private float _lastTime;
	#endregion

	private void Awake()
	{
		_tutorialManager = this;
		_lastTime = Time.realtimeSinceStartup;
	}

	public void AddTutorial(Tutorial t)
	{
		if(t != null)
		{
			_tutorials.Add(t);
		}
	}

	#region Fade
	public void SetFadeColor(Color c)
	{
		_fadeColor = c;
	}

	public void FadeToWhite(float t)
	{
		Fade(1.0f, t);
	}

	public void FadeFromWhite(float t)
	{
		Fade(0.0f, t);
	}

	/// <summary>
	/// A call towards the alpha already faded to, or being faded to, changes nothing, so callers
	/// can repeat it every frame of their fade.
	/// </summary>
	private void Fade(float target, float t)
	{
		if(_fadeTarget == target)
			return;

		_fadeTarget = target;
		_fadeSpeed = 1.0f / Mathf.Max(t, 0.0001f);
	}
	#endregion

	private void Update()
	{
		// realtimeSinceStartup keeps going while timeScale is 0, as after the pause menu's exit.
		float deltaTime = Time.realtimeSinceStartup - _lastTime;
		_lastTime = Time.realtimeSinceStartup;

		if(MenuBase.Paused && !PAUSE_ECXEPTION)
			return;

		_alpha = Mathf.MoveTowards(_alpha, _fadeTarget, deltaTime * _fadeSpeed);

		if(_tutorials.Count > 0)
		{
			_tutorialTimer += deltaTime;

			if(_tutorialTimer >= _tutorials[0]._time)
			{
				_tutorials.RemoveAt(0);
				_tutorialTimer = 0.0f;
			}
		}
	}

	/// <summary>
	/// The current tutorial is centred at three quarters of the screen height; the overlay is drawn
	/// over it with SaveManager's white texture.
	/// </summary>
	private void OnGUI()
	{
		if(_tutorials.Count > 0 && _tutorials[0]._texture != null)
		{
			Texture t = _tutorials[0]._texture;

			GUI.color = Color.white;
			GUI.DrawTexture(new Rect(Screen.width * 0.5f - t.width * 0.5f, Screen.height * 0.75f - t.height * 0.5f, t.width, t.height), t);
		}

		if(_alpha > 0.0f)
		{
			GUI.color = new Color(_fadeColor.r, _fadeColor.g, _fadeColor.b, _fadeColor.a * _alpha);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), SaveManager.Get._white);
			GUI.color = Color.white;
		}
	}
}
