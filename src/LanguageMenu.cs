/*
 * Builds a language picker: a title plus one entry per supported language and a final return
 * entry, stacked down the screen. Picking a language saves its index through SettingsMenu and
 * applies it. Return or Escape hides this menu and shows the SettingsMenu on the same GameObject.
 */
using UnityEngine;

public class LanguageMenu : MenuBase
{
	private const float ENTRY_DISTANCE = 0.05f;		// Percentage of screen	

	public Font _font = null;
	public Color[] _titleColors = null;
	public Color[] _entryColors = null;

	public override void Start()
	{
		base.Start();

		SetFadeTitle(false);

		Vector2 p = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		GUIStyle style = new GUIStyle();
		style.font = _font;
		style.fontSize = 128;
		MenuEntry title = new MenuEntry(Languages.TITLE, _titleColors, p, style, 
		                                true, false);
		_entries.Add(title);

		// Entries
		float pixDistance = ENTRY_DISTANCE*Screen.height;
		string[] names = new string[Languages.LANGUAGES.Length + 1];
		// The column starts at 0.75H minus a quarter of the language count times the step. With 5
		// languages and a step of 0.05H it starts at 0.6875H, and the return entry lands at
		// 0.9375H.
		p = new Vector2(Screen.width * 0.5f,
		                Screen.height * 0.75f - (pixDistance * Languages.LANGUAGES.Length * 0.25f));
		style = new GUIStyle();
		style.font = _font;
		style.fontSize = 24;
		for(int s = 0; s < names.Length; s++)
		{
			if(s < (names.Length-1))
				names[s] = Languages.LANGUAGES[s];
			else
				names[s] = "return";

			int colIndex = s % _entryColors.Length;
			MenuEntry entry = new MenuEntry(names[s], 
			                                new Color[] { _entryColors[colIndex] }, p,
			                                style, false, true);
			_entries.Add(entry);

			if(s < (names.Length-1))
			{
				entry._lightable = true;
				// Stores the language index, so LANGUAGES[s] and SUPPORTED_LANGUAGES[s] must
				// describe the same language.
				entry.Values = new int[] { Languages.GetLangNumber(Languages.SUPPORTED_LANGUAGES[s]) };
				entry.RegisterCallback(Language);
				entry._highLighted = (entry.Values[0] == ShelterPlayerPrefs.Get.GetInt("language"));
			}

			p = new Vector2(p.x, p.y + pixDistance);
		}
		// The last entry added is the return entry.
		_entries[_entries.Count - 1].RegisterCallback(Return);

		SetVisible(false);
	}

	public override void Update()
	{
		base.Update();

		if(Input.GetKeyDown(KeyCode.Escape))
			if(_enabled == true)
				Return(this, null);
	}

	public static void Language(MenuBase mb, MenuEntry me)
	{
		SettingsMenu.SetIntPref("language", me.Values[0]);
		SettingsMenu.ApplyChanges();
	}

	public static void Return(MenuBase mb, MenuEntry me)
	{
		mb.SetEnabled(false);
		mb.SetVisible(false);
		mb.GetComponent<SettingsMenu>().SetEnabled(true);
		mb.GetComponent<SettingsMenu>().SetVisible(true);
	}
}
