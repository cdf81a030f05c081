/*
 * Shows a startup sequence of full-screen logos and then loads the menu scene that matches the
 * saved level. Start runs before the logos. It fills in missing display preferences and applies
 * language, resolution, quality, mouse inversion and volumes. It then chooses _nextLevel from the
 * saved "currentlevel". The static PLAYED flag limits the logos to the first visit in a session;
 * later visits load _nextLevel at once. Update advances the logo index on a timer. OnGUI draws the
 * current logo over a tinted background, with a white overlay that fades in and out.
 */
using UnityEngine;

public class LoadMenuLevel : MonoBehaviour
{
	public Texture _white;
	public Texture[] _logos;
	public Color[] _colors;

	private string _nextLevel;

	/// <summary>
	/// Static, so it survives scene loads for the whole run of the application.
	/// </summary>
	private static bool PLAYED = false;

	private const float LOGO_SHOW = 4.0f;
	private const float ESRB_SHOW = 6.0f;
	private const float FADE = 0.5f;

	private int _currentLogo = 0;
	private float _logoTimer = 0.0f;

	// Use this for initialization
	void Start ()
	{
		MenuBase.FORCE_PAUSE = false;
		TutorialManager.PAUSE_ECXEPTION = false;

		if(!ShelterPlayerPrefs.Get.HasKeyInt("full_screen"))
		{
			ShelterPlayerPrefs.Get.SetInt("full_screen", 1);
		}

		if(!ShelterPlayerPrefs.Get.HasKeyInt("quality"))
		{
			ShelterPlayerPrefs.Get.SetInt("quality", 5);
		}

		if(!ShelterPlayerPrefs.Get.HasKeyInt("res_width"))
		{
			ShelterPlayerPrefs.Get.SetInt("res_width", Screen.currentResolution.width);
		}

		if(!ShelterPlayerPrefs.Get.HasKeyInt("res_height"))
		{
			ShelterPlayerPrefs.Get.SetInt("res_height", Screen.currentResolution.height);
		}


		// The saved "language" value is an index into SUPPORTED_LANGUAGES; when it is absent, the
		// system language's number is used.
		Languages.SetLanguage(Languages.SUPPORTED_LANGUAGES[ShelterPlayerPrefs.Get.GetInt("language", Languages.GetLangNumber(Application.systemLanguage))]);

		ShelterPlayerPrefs.Get.Save();

		Screen.SetResolution(ShelterPlayerPrefs.Get.GetInt("res_width", Screen.currentResolution.width), ShelterPlayerPrefs.Get.GetInt("res_height", Screen.currentResolution.height), ShelterPlayerPrefs.Get.GetInt("full_screen", 1) == 1);
		QualitySettings.SetQualityLevel(ShelterPlayerPrefs.Get.GetInt("quality"));

		MouseCamera.UpdateInvert();
		AudioManager.UpdateVolumes();
		Languages.UpdateLanguage();

		string currentLevel = ShelterPlayerPrefs.Get.GetString("currentlevel", "01_Forest");

		// Any unrecognised saved level falls back to the first menu scene.
		switch(currentLevel)
		{
		case "01_Forest":
			_nextLevel = "Menu_01";
			break;
		case "02_Fire_01":
			_nextLevel = "Menu_02";
			break;
		case "03_Water":
			_nextLevel = "Menu_03";
			break;
		case "04_Night":
			_nextLevel = "Menu_04";
			break;
		case "05_Forest":
			_nextLevel = "Menu_05";
			break;
		default:
			_nextLevel = "Menu_01";
			break;
		}

		if(!PLAYED)
		{
			PLAYED = true;
		}
		else
		{
			Application.LoadLevel(_nextLevel);
		}

	}

	void Update()
	{
		if(_currentLogo >= _logos.Length)
		{
			return;
		}

		// The last logo stays for 6 s and the others for 4 s.
		float LOGO_TIME = _currentLogo == _logos.Length - 1? ESRB_SHOW : LOGO_SHOW;

		// Clamping to LOGO_TIME lets the exact equality test below succeed. For example, with 3.98
		// s elapsed and a frame of 0.05 s, the timer becomes 4.0, not 4.03.
		_logoTimer = Mathf.Min(_logoTimer + Time.deltaTime, LOGO_TIME);

		if(_logoTimer == LOGO_TIME)
		{
			_logoTimer = 0.0f;
			_currentLogo++;
			if(_currentLogo >= _logos.Length)
			{
				Application.LoadLevel(_nextLevel);
			}
		}
	}

	void OnGUI()
	{
		if(_currentLogo >= _logos.Length)
		{
			return;
		}

		bool resize = _currentLogo == _logos.Length - 1;

		// Centres the logo at its native pixel size.
		Rect logoPos = new Rect(Screen.width * 0.5f - _logos[_currentLogo].width * 0.5f, Screen.height * 0.5f - _logos[_currentLogo].height * 0.5f, _logos[_currentLogo].width, _logos[_currentLogo].height);

		if(resize)
		{
			logoPos.width = Screen.width * 0.5f;
			// The last logo is scaled to half the screen width, keeping its aspect ratio. For
			// example, a 1000×500 texture on a 1920-wide screen becomes 960×480.
			logoPos.height = (float)_logos[_currentLogo].height / (float)_logos[_currentLogo].width * logoPos.width;
			logoPos.x = Screen.width * 0.5f - logoPos.width * 0.5f;
			logoPos.y = Screen.height * 0.5f - logoPos.height * 0.5f;
		}

		// _colors is indexed by logo, so it needs at least as many entries as _logos.
		GUI.color = _colors[_currentLogo];
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _white);
		GUI.color = Color.white;
		GUI.DrawTexture(logoPos, _logos[_currentLogo]);

		// Overlay alpha goes from 1 to 0 over the first 0.5 s, which reveals the logo. It then
		// stays below zero until the last 0.5 s and rises back to 1, hiding the logo before the
		// switch. For example, with a 4 s logo at t = 3.75, the alpha is 1 + (3.75 − 4) / 0.5 =
		// 0.5.
		GUI.color = new Color(1.0f, 1.0f, 1.0f, _logoTimer > FADE?(resize? 1.0f + (_logoTimer - ESRB_SHOW) / FADE : 1.0f + (_logoTimer - LOGO_SHOW) / FADE):1.0f - _logoTimer / FADE);
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _white);
	}
}
