using UnityEngine;

public class MainMenu : MenuBase
{
	private readonly string COPYRIGHT = "All rights reserved by Northwind Games 2013";
    
	public Font _font;

	public AudioClip _music;

	public Color[] _titleColors;
	public Color[] _entryColors;

	private const float ENTRY_DISTANCE = 0.05f;

	private void Awake()
	{
		if(Application.isEditor)
			return;

		int res_width = ShelterPlayerPrefs.Get.GetInt("res_width", Screen.currentResolution.width);
		int res_height = ShelterPlayerPrefs.Get.GetInt("res_height", Screen.currentResolution.height);
		bool fullscreen = ShelterPlayerPrefs.Get.GetInt("full_screen", 1) == 1;

		// Writing the values back and reloading the level means the menu is built against the
		// final screen size, because Start positions every entry from Screen.width and
		// Screen.height.
		if(Screen.width != res_width || Screen.height != res_height || Screen.fullScreen != fullscreen)
		{
			ShelterPlayerPrefs.Get.SetInt("res_width", res_width);
			ShelterPlayerPrefs.Get.SetInt("res_height", res_height);
			ShelterPlayerPrefs.Get.SetInt("full_screen", fullscreen?1:0);
			ShelterPlayerPrefs.Get.Save();
			Screen.SetResolution( res_width, res_height, fullscreen);
			Application.LoadLevel(Application.loadedLevel);
		}
	}

	public override void Start()
	{
		base.Start();

		bool ALT = Application.loadedLevelName == "Menu_01";


		if(_music != null)
		{
			Track[] @new = new Track[1];
			@new[0] = new Track();
			@new[0]._clip = _music;
			AudioManager.Get.PlayMusic(@new);
		}

		Vector2 basePos = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

		GUIStyle titleStyle = new GUIStyle();
		titleStyle.font = _font;
		titleStyle.fontSize = TITLE_SIZE;
		titleStyle.clipping = TextClipping.Overflow;

		// With split set, the title is drawn letter by letter, so each letter can take its own
		// colour from _titleColors. The title is not selectable.
		MenuEntry title = new MenuEntry(Languages.TITLE, _titleColors, basePos, titleStyle, true, false);
		_entries.Add(title);


		float delta = ENTRY_DISTANCE * Screen.height;
		string[] logos = ALT? Languages.GetMainMenuAlt() : Languages.GetMainMenu();
		// Entries are stacked around 75% of the screen height. For example, with a screen height
		// of 1000 and 4 labels, delta is 50 and the entries sit at y = 650, 700, 750 and 800.
		basePos = new Vector2(Screen.width * 0.5f, Screen.height * 0.75f - delta*logos.Length*0.5f);

		GUIStyle entryStyle = new GUIStyle();
		entryStyle.font = _font;
		entryStyle.fontSize = MENUENTRY_SIZE;
		entryStyle.clipping = TextClipping.Overflow;

		for(int i = 0; i < logos.Length; i++)
		{
			// _entryColors is indexed per label, so it needs at least as many colours as the
			// longer label set.
			MenuEntry newEntry = new MenuEntry(logos[i], new Color[] { _entryColors[i] }, basePos, entryStyle, false, true);
			_entries.Add(newEntry);
			basePos.y += delta;
		}

		basePos = new Vector2(Screen.width * 0.5f, Screen.height * 1.0f - MENUENTRY_SIZE - 5.0f); 
		MenuEntry copyright = new MenuEntry(COPYRIGHT, _titleColors, basePos, entryStyle);
		_entries.Add(copyright);

		if(!ALT)
		{
			_entries[1].RegisterCallback(NewGame);
			_entries[2].RegisterCallback(Continue);
			_entries[3].RegisterCallback(Settings);
			_entries[4].RegisterCallback(Exit);
		}
		else
		{
			_entries[1].RegisterCallback(NewGame);
			_entries[2].RegisterCallback(Settings);
			_entries[3].RegisterCallback(Exit);
		}
	}

	public override void Update ()
	{
		base.Update ();

		// Escape quits only while this menu is enabled, so it does nothing while the settings menu
		// is open.
		if(Input.GetKeyDown(KeyCode.Escape) && _enabled)
		{
			Exit(this, null);
		}
	}

	public static void NewGame(MenuBase mb, MenuEntry me)
	{
		TutorialManager.Get.SetFadeColor(Color.black);
		SaveManager.Get.SetLoadingColor(Color.black);
		// The save is reset before the fade starts, so the first level begins from a fresh save.
		SaveManager.Get.ResetSave();
		SaveManager.Get.FadeToLevel("01_Forest", true);
		mb.SetVisible(false);
	}

	public static void Continue(MenuBase mb, MenuEntry me)
	{
		// Falls back to the current scene name when no level has been saved.
		SaveManager.Get.FadeToLevel(ShelterPlayerPrefs.Get.GetString("currentlevel", Application.loadedLevelName), true);
		mb.SetVisible(false);
	}

	public static void Settings(MenuBase mb, MenuEntry me)
	{
		mb.SetEnabled(false);
		mb.SetVisible(false);
		mb.GetComponent<SettingsMenu>().SetEnabled(true);
		mb.GetComponent<SettingsMenu>().SetVisible(true);
		// _lastMenu lets the settings menu re-enable this menu when it closes.
		mb.GetComponent<SettingsMenu>()._lastMenu = mb;
	}

	public static void Exit(MenuBase mb, MenuEntry me)
	{
		Application.Quit();
	}
}
