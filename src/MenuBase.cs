/*
 * Base for mouse-driven menus: each subclass fills _entries, and this class fades, hit-tests,
 * activates and draws them. A static counter shared by all menus tracks how many pausing menus are
 * enabled. The first one mutes audio and stops time, and the last one to close restores both.
 * Because time can stand still, fading and timing use real time instead of Time.deltaTime. Paused
 * combines the counter, a one-frame grace flag and a forced flag.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class MenuBase : MonoBehaviour 
{
	public const int TITLE_SIZE = 128;
	public const int MENUENTRY_SIZE = 24;

	private const float ALPHA_LIMIT = 0.5f;

	private static int PAUSE_MENUS = 0;
	/// <summary>
	/// Set when the last pausing menu closes and cleared by the next MenuBase.Update. Code that
	/// checks Paused later in the same frame therefore still sees the game as paused.
	/// </summary>
	private static bool DELAY_UNPAUSE = false;
	public static bool FORCE_PAUSE = false;

	public bool _enabled;
	public bool _pauseGame;
	
	private bool _fadeTitle = true;
	private bool _visible = true;
	private bool _firstFrame = true;
	private float _alpha;
	private float _lastTime;

	internal List<MenuEntry> _entries = new List<MenuEntry>();

	internal Texture _texture;

	public static bool Paused
	{
		get
		{
			return PAUSE_MENUS > 0 || DELAY_UNPAUSE || FORCE_PAUSE;
		}
	}

	private static void AddPause()
	{
		PAUSE_MENUS++;

		if(PAUSE_MENUS == 1)
		{
			AudioManager.Get.SetAllPlay(false);
			Time.timeScale = 0.0f;
		}
	}

	private static void RemovePause()
	{
		PAUSE_MENUS--;
		
		if(PAUSE_MENUS <= 0)
		{
			AudioManager.Get.SetAllPlay(true);
			Time.timeScale = 1.0f;
			DELAY_UNPAUSE = true;
		}
	}

	public static void ClearPause()
	{
		PAUSE_MENUS = 0;
		// Zeroes the counter without calling RemovePause, so audio and time scale are left as they
		// are. FORCE_PAUSE keeps Paused true until something clears it, as LoadMenuLevel.Start
		// does.
		FORCE_PAUSE = true;
	}

	public bool Active
	{
		get
		{
			// Above 0.5 alpha, a menu that is fading in or out accepts input only once it is
			// mostly opaque.
			return _enabled && _visible && _alpha > ALPHA_LIMIT;
		}
	}

    public virtual void Start()
    {
        _texture = SaveManager.Get._white;
    }

	public void SetFadeTitle(bool f)
	{
		_fadeTitle = f;
	}

	public virtual void SetEnabled(bool a)
	{
		_enabled = a;

		if(_enabled)
		{
			_firstFrame = true;
		}
		else
		{
			foreach(MenuEntry me in _entries)
			{
				me._selected = false;
			}
		}

		// Only menus with _pauseGame touch the shared counter. Enabling or disabling twice in a
		// row counts twice.
		if(_pauseGame)
		{
			if(!_enabled)
			{
				RemovePause();
			}
			else
			{
				AddPause();
			}
		}
	}

	public void SetVisible(bool v)
	{
		_visible = v;
	}

	public void ClearAllHighlights()
	{
		foreach(MenuEntry me in _entries)
		{
			me._highLighted = false;
		}
	}
	
	public virtual void Update()
	{
		DELAY_UNPAUSE = false;

		// The first frame after enabling only records the time, so a long gap while disabled does
		// not produce a large delta.
		if(_firstFrame)
		{
			_firstFrame = false;
			_lastTime = Time.realtimeSinceStartup;
			return;
		}

		float deltaTime = Time.realtimeSinceStartup - _lastTime;
		_lastTime = Time.realtimeSinceStartup;

		// Alpha moves at 1 per real second, so a full fade takes one second even with the time
		// scale at 0.
		_alpha = Mathf.MoveTowards(_alpha, _visible?1:0, deltaTime);
		
		if(!_enabled || !Active)
			return;

		Vector2 mousePos = (Vector2)Input.mousePosition;
		// Input.mousePosition has its origin at the bottom, while GUI rects have theirs at the
		// top.
		mousePos.y = Screen.height - mousePos.y;

		bool found = false;
		foreach(MenuEntry me in _entries)
		{
			if(!me._selectable || me._highLighted)
				continue;

			// While the button is held, selection is frozen, so dragging keeps the slider that was
			// pressed. When it is not held, the first entry under the cursor wins and later
			// entries are deselected.
			if(!Input.GetMouseButton(0) && !found)
			{
				me._selected = me.UseSlider? me.GetSliderRect().Contains(mousePos)|| me._positions[0].Contains(mousePos) : me._positions[0].Contains(mousePos);
				found = me._selected;
			}
			else if(found)
			{
				me._selected = false;
			}

			if(!me.UseSlider && me._selected && Input.GetMouseButtonDown(0))
			{
				me.Activate(this);
				
				if(me._lightable)
				{
					ClearAllHighlights();
					me._highLighted = true;
				}
			}
			else if(me._selected && Input.GetMouseButton(0))
			{
				Rect br = me.GetSliderRect();
				// Maps the cursor to a fraction of the hit rect. For example, with x = 100, width
				// = 200 and mouse x = 150, the position is 0.25.
				me.SetSliderPos((mousePos.x - br.x) / br.width);
			}
		}
	}

	private void OnGUI()
	{
		if(_alpha == 0.0f)
			return;

		// When _fadeTitle is false, the first entry (the title) is drawn fully opaque while the
		// others fade.
		bool x = !_fadeTitle;

		foreach(MenuEntry me in _entries)
		{
			me.Render(x? 1.0f : _alpha);
			x = false;
		}
	}
}
