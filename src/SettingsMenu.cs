using UnityEngine;

/// <summary>
/// Settings, on the same GameObject as the main or pause menu and as QualityMenu, LanguageMenu and
/// ResolutionsMenu. Entry 0 is the title, then one entry per settings string: music and sound
/// sliders, the three sub-menus, full screen and invert mouse toggles, and return.
/// </summary>
public class SettingsMenu : MenuBase
{
	#region Constants
	private const float ENTRY_DISTANCE = 0.04f;		// Percentage of screen height between entries
	#endregion

	#region Serialized Members
	public Font _font;
	public Color[] _titleColors;
	public Color[] _entryColors;
	#endregion

	/// <summary>
	/// The menu that opened settings, set by it; return goes back there.
	/// </summary>
	internal MenuBase _lastMenu;

	public override void Start()
	{
		base.Start();

		SetFadeTitle(false);

		// Title
		Vector2 position = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		GUIStyle titleStyle = new GUIStyle();
		titleStyle.font = _font;
		titleStyle.fontSize = TITLE_SIZE;

		_entries.Add(new MenuEntry(Languages.TITLE, _titleColors, position, titleStyle, true, false));

		// Entries, centred on three quarters of the screen height
		float distance = ENTRY_DISTANCE * Screen.height;
		string[] names = Languages.GetSettingsMenu();
		position = new Vector2(Screen.width * 0.5f, Screen.height * 0.75f - distance * names.Length * 0.5f);
		GUIStyle entryStyle = new GUIStyle();
		entryStyle.font = _font;
		entryStyle.fontSize = MENUENTRY_SIZE;

		for(int i = 0; i < names.Length; i++)
		{
			// Colours cycle when there are fewer colours than entries.
			_entries.Add(new MenuEntry(names[i], new Color[] { _entryColors[i % _entryColors.Length] }, position, entryStyle, false, true));
			position.y += distance;
		}

		// Indices follow the order of Languages.GetSettingsMenu. A slider is placed before it gets
		// its pref, so placing it stores nothing.
		_entries[1].SetSliderPos(ShelterPlayerPrefs.Get.GetFloat("musicv", 1.0f));
		_entries[1].SetSlider(_texture, "musicv");
		_entries[2].SetSliderPos(ShelterPlayerPrefs.Get.GetFloat("soundv", 1.0f));
		_entries[2].SetSlider(_texture, "soundv");
		_entries[3].RegisterCallback(OpenQuality);
		_entries[4].RegisterCallback(OpenLanguage);
		_entries[5].RegisterCallback(OpenResolutions);
		_entries[6].SetToggle(_texture, "full_screen");
		_entries[7].SetToggle(_texture, "inverted");
		_entries[8].RegisterCallback(Return);

		SetVisible(false);
	}

	public override void Update()
	{
		base.Update();

		if(Input.GetKeyDown(KeyCode.Escape) && _enabled)
		{
			Return(this, null);
		}
	}

	#region Preferences
	/// <summary>
	/// Stores and saves a slider value, and applies at once what reads it.
	/// </summary>
	public static void SetPref(string key, float value)
	{
		ShelterPlayerPrefs.Get.SetFloat(key, value);
		ShelterPlayerPrefs.Get.Save();
		ApplyInstant();
	}

	/// <summary>
	/// Stores and saves a toggle or list choice, and applies at once what reads it.
	/// </summary>
	public static void SetIntPref(string key, int value)
	{
		ShelterPlayerPrefs.Get.SetInt(key, value);
		ShelterPlayerPrefs.Get.Save();
		ApplyInstant();
	}

	/// <summary>
	/// The volumes ("musicv", "soundv") and the mouse invert ("inverted") follow the prefs at once.
	/// </summary>
	private static void ApplyInstant()
	{
		AudioManager.UpdateVolumes();
		MouseCamera.UpdateInvert();
	}

	/// <summary>
	/// Saves and applies every setting. Menus build their text in Start, so the scene is reloaded
	/// to show a new language, unless a game is paused under the menus.
	/// </summary>
	public static void ApplyChanges()
	{
		ShelterPlayerPrefs prefs = ShelterPlayerPrefs.Get;
		prefs.Save();

		Languages.UpdateLanguage();
		QualitySettings.SetQualityLevel(prefs.GetInt("quality", QualitySettings.GetQualityLevel()));
		Screen.SetResolution(prefs.GetInt("res_width", Screen.width), prefs.GetInt("res_height", Screen.height), prefs.GetInt("full_screen", 1) == 1);
		ApplyInstant();

		if(!MenuBase.Paused)
		{
			Application.LoadLevel(Application.loadedLevelName);
		}
	}
	#endregion

	#region Entry Callbacks
	private static void OpenQuality(MenuBase mb, MenuEntry me)
	{
		SwitchMenu(mb, mb.GetComponent<QualityMenu>());
	}

	private static void OpenLanguage(MenuBase mb, MenuEntry me)
	{
		SwitchMenu(mb, mb.GetComponent<LanguageMenu>());
	}

	private static void OpenResolutions(MenuBase mb, MenuEntry me)
	{
		SwitchMenu(mb, mb.GetComponent<ResolutionsMenu>());
	}

	/// <summary>
	/// The new menu is enabled before this one is disabled, so a pause held by both is never
	/// released in between.
	/// </summary>
	private static void SwitchMenu(MenuBase mb, MenuBase next)
	{
		next.SetEnabled(true);
		next.SetVisible(true);
		mb.SetEnabled(false);
		mb.SetVisible(false);
	}

	private static void Return(MenuBase mb, MenuEntry me)
	{
		SwitchMenu(mb, (mb as SettingsMenu)._lastMenu);
	}
	#endregion
}
