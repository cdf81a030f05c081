/*
 * Pause menu built on MenuBase. Start lays out a title and one entry per localized string, wires
 * entries 1 to 3 to Resume, Settings and Exit, and hides the menu. Escape toggles the menu and
 * turns mouse-camera control off while it is open, except while _controlled is set. Settings hands
 * control to a SettingsMenu on the same object and records this menu as the one to return to.
 */
using UnityEngine;

public class PauseMenu : MenuBase 
{
	// Constants
	private const float ENTRY_DISTANCE = 0.05f;		// Distance multiplier from a center to the start of the Menu Entries

	// Settings
	public Font _font;
	public Color[] _titleColors;
	public Color[] _entryColors;
	
	// Game Bools
	public bool _controlled;
	private bool _quit;
	
	// Camera
	private MouseCamera _camScript;
	
	public override void Start()
	{
		// Callme
		base.Start();
		
		// Variables
		_camScript = GetComponent<MouseCamera>();
		
		// Title
		Vector2 titlePosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		GUIStyle titleStyle = new GUIStyle();
		titleStyle.font = _font;
		titleStyle.fontSize = 128;
		
		// Creation
		MenuEntry titleEntry = new MenuEntry(Languages.TITLE, _titleColors, titlePosition, titleStyle, true, false);
		_entries.Add(titleEntry);
		
		// Menu Entries
		float distance = ENTRY_DISTANCE * Screen.height;
		string[] cStrings = Languages.GetPauseMenu();
		// Centres the entry column on three quarters of the screen height. With 3 strings on a
		// 1000-pixel screen the spacing is 50, so the first entry sits at 750 - 75 = 675.
		Vector2 entryPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.75f - distance * cStrings.Length * 0.5f);
		GUIStyle entryStyle = new GUIStyle();
		entryStyle.font = _font;
		entryStyle.fontSize = 24;
		
		// Creation
		for (int i = 0; i < cStrings.Length; i++)
		{
			// Colors are indexed by entry, so _entryColors needs at least as many items as there
			// are menu strings.
			MenuEntry entry = new MenuEntry(cStrings[i], new Color[]{_entryColors[i]}, entryPosition, entryStyle, false, true);
			_entries.Add(entry);
			entryPosition.y += distance;
		}
		
		// Assign actions
		_entries[1].RegisterCallback(Resume);
		_entries[2].RegisterCallback(Settings);
		_entries[3].RegisterCallback(Exit);
		
		// Finalize
		SetVisible(false);
	}
	
	public override void Update()
	{
		// Update
		base.Update();
		
		// Stop if User has quit
		if (_quit)
		{
			return;
		}
		
		// Never show me when a menu is already active
		if (_controlled && Active)
		{
			_controlled = false;
		}
		
		// Open Menu
		if (Input.GetKeyDown(KeyCode.Escape) && !_controlled)
		{
			SetEnabled(!_enabled);
			SetVisible(_enabled);
			_camScript.SetEnabled(!_enabled);
		}
	}
	
	public static void Resume(MenuBase mb, MenuEntry me)
	{
		mb.SetEnabled(false);
		mb.SetVisible(false);
		(mb as PauseMenu)._camScript.SetEnabled(true);
	}
	
	public static void Settings(MenuBase mb, MenuEntry me)
	{
		mb.GetComponent<SettingsMenu>().SetEnabled(true);
		mb.GetComponent<SettingsMenu>().SetVisible(true);
		mb.SetEnabled(false);
		mb.SetVisible(false);
		(mb as PauseMenu)._controlled = true;
		mb.GetComponent<SettingsMenu>()._lastMenu = mb;
	}
	
	public static void Exit(MenuBase mb, MenuEntry me)
	{
		(mb as PauseMenu)._quit = true;
		(mb as PauseMenu).SetVisible(false);
		SaveManager.Get.FadeToLevel("Menu_00", true);
		TutorialManager.PAUSE_ECXEPTION = true;
		MenuBase.ClearPause();
	}
}
