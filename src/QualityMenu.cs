/*
 * Builds a settings submenu that lists each QualityLevel name plus a return entry, as MenuBase
 * entries styled with the given font. Choosing a level stores its index as the "quality"
 * preference through SettingsMenu.SetIntPref. Return or Escape hides this menu and shows the
 * SettingsMenu on the same game object. The menu starts hidden.
 */
using UnityEngine;

public class QualityMenu : MenuBase {
	private const float ENTRY_DISTANCE = 0.04f;
	
	public Font _font;

	public Color[] _titleColors;
	public Color[] _entryColors;

	public override void Start() {
		base.Start();
		
		SetFadeTitle(false);

		Vector2 center = new Vector2(Screen.width*0.5f, Screen.height*0.5f);
		
		GUIStyle tGUIStyle = new GUIStyle();
		tGUIStyle.font = _font;
		tGUIStyle.fontSize = 128;

		MenuEntry tTitle = new MenuEntry(Languages.TITLE, _titleColors, center, tGUIStyle , true, false);
		
		_entries.Add(tTitle);
		
		// Spacing scales with screen height: at 1080 pixels entries sit 0.04*1080=43.2 pixels
		// apart. The list is then raised by half its total height so it is centered on 75% of the
		// screen height.
		float tEntryDistance = ENTRY_DISTANCE * Screen.height;
		

		// get the available quality levels and add one more for the return button
		string[] entryStringList = new string[System.Enum.GetNames(typeof(QualityLevel)).Length + 1];

		// center positon the entry list
		center = new Vector2(Screen.width*0.5f, Screen.height*0.75f - tEntryDistance * entryStringList.Length * 0.5f);
		
		GUIStyle tEntryGUIStyle = new GUIStyle();
		tEntryGUIStyle.font = _font;
		tEntryGUIStyle.fontSize = Mathf.RoundToInt(24.0000f);
		
		for(int i=0; i<entryStringList.Length; i++) {
			if (i < entryStringList.Length-1) {
				entryStringList[i] = ((QualityLevel)i).ToString().ToLower();
			} else {
				entryStringList[i] = "return";
			}

			// Colors repeat in order, so three colors give entries the colors 0,1,2,0,...
			int tColorIdx = i % _entryColors.Length;
			
			MenuEntry tEntry = new MenuEntry( entryStringList[i], new Color[]{_entryColors[tColorIdx]}, center, tEntryGUIStyle, false, true);
			_entries.Add (tEntry);
			
			if (i < entryStringList.Length-1) {
				tEntry._lightable = true;
				tEntry.Values = new int[]{i};
				tEntry.RegisterCallback(Quality);
				// The entry index equals the QualityLevel value, so this highlights the current
				// quality level.
				tEntry._highLighted = (i == QualitySettings.GetQualityLevel());
			}

			center.y += tEntryDistance;
		}

		// The last entry is the return button, which gets Return instead of Quality.
		_entries[_entries.Count-1].RegisterCallback(Return);

		SetVisible(false);
	}
	
	public override void Update () {
		base.Update();
		
		// Escape acts only while this menu is enabled.
		if (Input.GetKeyDown(KeyCode.Escape) && _enabled) {
 			QualityMenu.Return(this, null);
		}
	}

	public static void Quality(MenuBase mb, MenuEntry me) {
		SettingsMenu.SetIntPref("quality", me.Values[0]);
	}

	public static void Return(MenuBase mb, MenuEntry me) {
		mb.SetEnabled(false);
		mb.SetVisible(false);
		
		mb.GetComponent<SettingsMenu>().SetEnabled(true);
		mb.GetComponent<SettingsMenu>().SetVisible(true);
	}
}
