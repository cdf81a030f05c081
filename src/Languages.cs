/*
 * Holds the game's localized menu strings and the currently selected language, with one table per
 * menu per supported language. SUPPORTED_LANGUAGES and LANGUAGES are parallel: index s is both the
 * stored "language" preference value and the display name. SetLanguage writes a language's index
 * to player prefs, and UpdateLanguage reads it back into CurrentLanguage. The Get* methods pick
 * the table for CurrentLanguage, so UpdateLanguage or SetLanguage must run before menus are built
 * for them to show the saved choice.
 */
using UnityEngine;

public class Languages
{
	/// <summary>
	/// Stays English until SetLanguage or UpdateLanguage changes it; every Get* method switches on
	/// it.
	/// </summary>
	private static SystemLanguage CurrentLanguage = SystemLanguage.English;
	/// <summary>
	/// Order matters: an entry's index is the integer saved under the "language" preference, and it
	/// must line up with the display name at the same index in LANGUAGES.
	/// </summary>
	public static readonly SystemLanguage[] SUPPORTED_LANGUAGES = new SystemLanguage[] 
	{
		SystemLanguage.English,
		SystemLanguage.French,
		SystemLanguage.Italian,
		SystemLanguage.German,
		SystemLanguage.Spanish
	};
	public static readonly string[] LANGUAGES = new string[] 
	{
		"english",
		"français",
		"italiano",
		"deutsch",
		"español"
	};

	public static readonly string TITLE = "shelter";
	private static readonly string[] MAIN_MENU_ENTRIES = new string[] 
	{
		"new game",
		"continue",
		"settings",
		"exit"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_FR = new string[] 
	{
		"nouvelle partie",
		"continuer",
		"paramètres",
		"quitter"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_IT = new string[] 
	{
		"nuova partita",
		"continua",
		"impostazioni",
		"uscita"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_DE = new string[] 
	{
		"neues spiel",
		"fortfahren",
		"einstellungen",
		"beenden"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_SP = new string[] 
	{
		"partida nueva",
		"continuar",
		"configuración",
		"salir"
	};
	
	/// <summary>
	/// Alternate main menu without the "continue" entry; each language's table here has three
	/// entries against four in the regular main menu.
	/// </summary>
	private static readonly string[] MAIN_MENU_ENTRIES_ALT = new string[] 
	{
		"new game",
		"settings",
		"exit"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_ALT_FR = new string[] 
	{
		"nouvelle partie",
		"paramètres",
		"quitter"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_ALT_IT = new string[] 
	{
		"nuova partita",
		"impostazioni",
		"uscita"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_ALT_DE = new string[] 
	{
		"neues spiel",
		"einstellungen",
		"beenden"
	};
	private static readonly string[] MAIN_MENU_ENTRIES_ALT_SP = new string[] 
	{
		"partida nueva",
		"configuración",
		"salir"
	};

	private static readonly string[] PAUSE_MENU = new string[] 
	{
		"resume",
		"settings",
		"exit"
	};
	private static readonly string[] PAUSE_MENU_FR = new string[] 
	{
		"reprendre le jeu",
		"paramètres",
		"quitter"
	};
	private static readonly string[] PAUSE_MENU_IT = new string[] 
	{
		"riprendi gioco",
		"impostazioni",
		"uscita"
	};
	private static readonly string[] PAUSE_MENU_DE = new string[] 
	{
		"spiel fortsetzen",
		"einstellungen",
		"beenden"
	};
	private static readonly string[] PAUSE_MENU_SP = new string[] 
	{
		"reanudar juego",
		"configuración",
		"salir"
	};

	private static readonly string[] SETTINGS_MENU = new string[] 
	{
		"music",
		"sound",
		"graphic quality",
		"language",
		"resolution",
		"fullscreen",
		"invert mouse",
		"return"
	};
	private static readonly string[] SETTINGS_MENU_FR = new string[] 
	{
		"musique",
		"son",
		"qualité des graphismes",
		"langue",
		"résolution",
		"plein écran",
		"souris inversée",
		"retour"
	};
	private static readonly string[] SETTINGS_MENU_IT = new string[] 
	{
		"musica",
		"suono",
		"qualità della grafica",
		"lingua",
		"risoluzione",
		"schermo intero",
		"inverti il sorcio",
		"ritorna"
	};
	private static readonly string[] SETTINGS_MENU_DE = new string[] 
	{
		"musik",
		"klingen",
		"grafikqualität",
		"sprache",
		"auflösung",
		"vollbild",
		"maus umkehren",
		"zurück"
	};
	private static readonly string[] SETTINGS_MENU_SP = new string[] 
	{
		"música",
		"sonido",
		"calidad de los gráficos",
		"idioma",
		"resolución",
		"pantalla completa",
		"invertir ratón",
		"volver"
	};

	/// <summary>
	/// Linear scan of SUPPORTED_LANGUAGES, used by SetLanguage to fall back to English.
	/// </summary>
	private static bool LanguageSupported(SystemLanguage lang)
	{
		foreach(SystemLanguage l in SUPPORTED_LANGUAGES)
			if(l == lang)
				return true;

		return false;
	}

	/// <summary>
	/// Returns the array index, or 0 for a language not in the list, so unsupported languages map
	/// to the same preference value as English.
	/// </summary>
	public static int GetLangNumber(SystemLanguage lang)
	{
		for(int s = 0; s < SUPPORTED_LANGUAGES.Length; s++)
			if(SUPPORTED_LANGUAGES[s] == lang)
				return s;

		return 0;
	}

	/// <summary>
	/// Unsupported languages, for example Japanese, become English, and the resulting index is
	/// saved at once so UpdateLanguage restores it on the next run.
	/// </summary>
	public static void SetLanguage(SystemLanguage sl)
	{
		if(LanguageSupported(sl))
			CurrentLanguage = sl;
		else
			CurrentLanguage = SystemLanguage.English;
		
		ShelterPlayerPrefs.Get.SetInt("language", Languages.GetLangNumber(CurrentLanguage));
		ShelterPlayerPrefs.Get.Save();
	}

	/// <summary>
	/// Reads the saved index, defaulting to 0. A value outside 0..4, for example 7, matches no s
	/// and leaves CurrentLanguage as it was.
	/// </summary>
	public static void UpdateLanguage()
	{
		int val = ShelterPlayerPrefs.Get.GetInt("language", 0);
		for(int s = 0; s < SUPPORTED_LANGUAGES.Length; s++)
			if(s == val)
				CurrentLanguage = SUPPORTED_LANGUAGES[s];
	}

	/// <summary>
	/// Returns the shared static array, not a copy, so writing into it changes the strings for
	/// every later caller.
	/// </summary>
	public static string[] GetMainMenu()
	{
		string[] entries = null;

		switch(CurrentLanguage)
		{
			case SystemLanguage.English:
			entries = MAIN_MENU_ENTRIES;
			break;
			case SystemLanguage.French:
			entries = MAIN_MENU_ENTRIES_FR;
			break;
			case SystemLanguage.Italian:
			entries = MAIN_MENU_ENTRIES_IT;
			break;
			case SystemLanguage.German:
			entries = MAIN_MENU_ENTRIES_DE;
			break;
			case SystemLanguage.Spanish:
			entries = MAIN_MENU_ENTRIES_SP;
			break;
			// Not reachable through SetLanguage or UpdateLanguage, which only assign supported
			// languages, but keeps English as the fallback.
			default:
			entries = MAIN_MENU_ENTRIES;
			break;
		}

		return entries;
	}

	/// <summary>
	/// Same selection as GetMainMenu, but from the three-entry alternate tables.
	/// </summary>
	public static string[] GetMainMenuAlt()
	{
		string[] entries = null;
		
		switch(CurrentLanguage)
		{
		case SystemLanguage.English:
			entries = MAIN_MENU_ENTRIES_ALT;
			break;
		case SystemLanguage.French:
			entries = MAIN_MENU_ENTRIES_ALT_FR;
			break;
		case SystemLanguage.Italian:
			entries = MAIN_MENU_ENTRIES_ALT_IT;
			break;
		case SystemLanguage.German:
			entries = MAIN_MENU_ENTRIES_ALT_DE;
			break;
		case SystemLanguage.Spanish:
			entries = MAIN_MENU_ENTRIES_ALT_SP;
			break;
		default:
			entries = MAIN_MENU_ENTRIES_ALT;
			break;
		}
		
		return entries;
	}

	/// <summary>
	/// Pause menu tables hold resume, settings and exit in each language, chosen by CurrentLanguage
	/// with English as the default.
	/// </summary>
	public static string[] GetPauseMenu()
	{
		string[] entries = null;

		switch(CurrentLanguage)
		{
			case SystemLanguage.English:
			entries = PAUSE_MENU;
			break;
			case SystemLanguage.French:
			entries = PAUSE_MENU_FR;
			break;
			case SystemLanguage.Italian:
			entries = PAUSE_MENU_IT;
			break;
			case SystemLanguage.German:
			entries = PAUSE_MENU_DE;
			break;
			case SystemLanguage.Spanish:
			entries = PAUSE_MENU_SP;
			break;
			default:
			entries = PAUSE_MENU;
			break;
		}
		
		return entries;
	}

	/// <summary>
	/// Every language's settings table keeps the same eight-entry order, from music to return, so a
	/// position means the same setting in each.
	/// </summary>
	public static string[] GetSettingsMenu()
	{
		string[] entries = null;
		
		switch(CurrentLanguage)
		{
			case SystemLanguage.English:
			entries = SETTINGS_MENU;
			break;
			case SystemLanguage.French:
			entries = SETTINGS_MENU_FR;
			break;
			case SystemLanguage.Italian:
			entries = SETTINGS_MENU_IT;
			break;
			case SystemLanguage.German:
			entries = SETTINGS_MENU_DE;
			break;
			case SystemLanguage.Spanish:
			entries = SETTINGS_MENU_SP;
			break;
			default:
			entries = SETTINGS_MENU;
			break;
		}
		
		return entries;
	}
}
