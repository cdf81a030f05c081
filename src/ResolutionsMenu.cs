/*
 * Builds a settings submenu that lists every resolution the screen reports, split into two
 * columns, with a centered return entry below them. Selecting a resolution stores its width and
 * height as preferences through SettingsMenu.SetIntPref. Return or Escape hides this menu and
 * shows the SettingsMenu on the same object. The menu starts hidden.
 */
using UnityEngine;

public class ResolutionsMenu : MenuBase {
	private const float ENTRY_DISTANCE = 0.03f;
	private const int COLUMN_OFFSET = 200;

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
		
		// The list top is raised by a quarter of the full list height, about half of one column's
		// height, because entries split over two columns.
		float tEntryDistance = ENTRY_DISTANCE * Screen.height;

		// get the available resolutions and add one more for the return button
		Resolution[] resolutions = Screen.resolutions;
		// One extra slot holds the return entry.
		string[] entryStringList = new string[resolutions.Length + 1];

		// center positon the entry list
		center = new Vector2(Screen.width*0.5f, Screen.height*0.75f - tEntryDistance * entryStringList.Length * 0.25f);


		GUIStyle tEntryGUIStyle = new GUIStyle();
		tEntryGUIStyle.font = _font;
		tEntryGUIStyle.fontSize = Mathf.RoundToInt(15.6f);
		
		// prevY tracks the lowest y reached by either column, so the return entry lands below the
		// longer one.
		float prevY = 0;
		bool reset = true;

		for(int i=0; i<entryStringList.Length; i++) {

			if (i < resolutions.Length) {
				entryStringList[i] = resolutions[i].width + "x" + resolutions[i].height;

				// split the resultion to a two column list
				if (i < Mathf.FloorToInt(resolutions.Length * 0.5f)) {
					// The first floor(n/2) resolutions go in the left column and the rest in the
					// right. With 5 resolutions, indices 0-1 go left and 2-4 go right, so the
					// right column is the longer one.
					center.x = Screen.width * 0.5f - COLUMN_OFFSET * 0.5f;
				} else {
					
					// On the first right-column entry, y restarts at the list top so both columns
					// begin level.
					if (reset) {
						reset = false;
						center.y = Screen.height*0.75f - tEntryDistance * entryStringList.Length * 0.25f;
					}
					
					center.x = Screen.width * 0.5f + COLUMN_OFFSET * 0.5f;
				}

			} else {
				center.x = Screen.width * 0.5f;
				// The return entry is horizontally centered at the bottom of the longer column.
				center.y = prevY;
				entryStringList[i] = "return";
			}

			int tColorIdx = i % _entryColors.Length;
			
			MenuEntry tEntry = new MenuEntry(entryStringList[i], new Color[]{_entryColors[tColorIdx]}, center, tEntryGUIStyle, false, true);
			_entries.Add (tEntry);
			
			if (i < resolutions.Length) {
				tEntry._lightable = true;
				// Values hold width then height, and Resolution reads them back in that order.
				tEntry.Values = new int[]{resolutions[i].width, resolutions[i].height};
				tEntry.RegisterCallback(Resolution);
				// Highlights the entry equal to the current screen size.
				tEntry._highLighted = (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height);
			}

			center.y += tEntryDistance;
			prevY = Mathf.Max(prevY, center.y);
		}
		
		_entries[_entries.Count-1].RegisterCallback(Return);
		
		SetVisible(false);
	}
	
	public override void Update () {
		base.Update();
		
		if (Input.GetKeyDown(KeyCode.Escape) && _enabled) {
 			ResolutionsMenu.Return(this, null);
		}
	}

	public static void Resolution(MenuBase mb, MenuEntry me) {
		SettingsMenu.SetIntPref("res_width", me.Values[0]);
		SettingsMenu.SetIntPref("res_height", me.Values[1]);
	}

	public static void Return(MenuBase mb, MenuEntry me) {
		mb.SetEnabled(false);
		mb.SetVisible(false);
		
		mb.GetComponent<SettingsMenu>().SetEnabled(true);
		mb.GetComponent<SettingsMenu>().SetVisible(true);
	}
}
