/*
 * Drives the front end by loading scenes through FrameDriver, feeding scripted input with Do,
 * advancing time with Seconds and then checking what was drawn, played or stored. Most tests seed
 * ShelterPlayerPrefs first, because the splash, the menus and the levels read their starting state
 * from it. Several tests reset static fields with SetStatic to set up a later visit in the same
 * run or a reload of the prefs. The last tests call MenuEntry, Languages, the prefs store and JSON
 * directly, with no scene loaded.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 1 to 6: the splash, the menus, the settings, the pause menu, what is kept between runs, JSON.
public class FrontEndTests : GameTest
{
	/// <summary>
	/// Goes through the singleton on every use, so after a test nulls its _prefs field the next
	/// call here reaches the freshly loaded store.
	/// </summary>
	static ShelterPlayerPrefs Prefs
	{
		get { return ShelterPlayerPrefs.Get; }
	}

	[Fact]
	public void SplashAppliesTheSettingsShowsEachLogoThenLoadsTheSavedLevelsMenu()
	{
		Prefs.SetString("currentlevel", "03_Water");
		Prefs.SetFloat("musicv", 0.25f);
		Prefs.SetInt("inverted", 1);
		Prefs.Save();
		FrameDriver.LoadScene("Menu_00");
		// One frame is enough for the splash to fill in the display settings that were never saved
		// (full screen 1, quality 5, width 1280) and to apply the saved volume and inversion.
		Do("run 1");
		Assert.Equal(1, Prefs.GetInt("full_screen"));
		Assert.Equal(5, Prefs.GetInt("quality"));
		Assert.Equal(1280, Prefs.GetInt("res_width"));
		Assert.Equal(0.25f, AudioManager.MUSIC_VOLUME);
		Assert.True(MouseCamera.INVERTED);
		Assert.Contains(FrameDriver.Draws, d => d.Texture == "logo_studio");
		// The studio logo is drawn first and the rating logo by 4 s. At 9.8 s the splash is still
		// loaded, and by 10.1 s it has moved on to the menu for the saved level: 03_Water gives
		// Menu_03.
		Seconds(4f);
		Assert.Contains(FrameDriver.Draws, d => d.Texture == "logo_rating");
		Seconds(5.8f);
		Assert.Equal("Menu_00", Application.loadedLevelName);
		Seconds(0.3f);
		Assert.Equal("Menu_03", Application.loadedLevelName);
		// A second visit in the same run goes straight to the menu.
		FrameDriver.LoadScene("Menu_00");
		Do("run 1");
		Assert.Equal("Menu_03", Application.loadedLevelName);
	}

	[Theory]
	[InlineData("05_Forest", "Menu_05")]
	[InlineData("Prototype", "Menu_01")]
	public void SplashMapsTheSavedLevelToItsMenuAndAnUnknownOneToTheFirst(string level, string menu)
	{
		// With PLAYED true the splash skips its logos and goes to the mapped menu on its first
		// frame. Prototype has no menu of its own, so it falls back to Menu_01.
		SetStatic(typeof(LoadMenuLevel), "PLAYED", true);
		Prefs.SetString("currentlevel", level);
		FrameDriver.LoadScene("Menu_00");
		Do("run 1");
		Assert.Equal(menu, Application.loadedLevelName);
	}

	[Fact]
	public void FirstMenuHasNoContinueAndNewGameResetsTheSaveAndFadesToTheFirstLevel()
	{
		Prefs.SetString("currentlevel", "03_Water");
		Prefs.SetInt("cubs", 2);
		FrameDriver.LoadScene("Menu_01");
		Seconds(1f);
		Assert.True(Shown("new game") && Shown("settings") && Shown("exit") && Shown("Northwind"));
		Assert.False(Shown("continue"));
		Do("click new game");
		Assert.Equal("01_Forest", Prefs.GetString("currentlevel", null));
		// New game overwrites the seeded cub count of 2 with -1 and points the save back at the
		// first level.
		Assert.Equal(-1, Prefs.GetInt("cubs"));
		// The fade ends after 1.5 s and before 2.5 s, and only then is 01_Forest loaded.
		Seconds(1.5f);
		Assert.Equal("Menu_01", Application.loadedLevelName);
		Seconds(1f);
		Assert.Equal("01_Forest", Application.loadedLevelName);
	}

	[Fact]
	public void ContinueFadesToTheSavedLevelAndExitQuits()
	{
		Prefs.SetString("currentlevel", "04_Night");
		FrameDriver.LoadScene("Menu_04");
		Seconds(1f);
		Do("click continue");
		Seconds(2.5f);
		Assert.Equal("04_Night", Application.loadedLevelName);

		FrameDriver.LoadScene("Menu_04");
		Seconds(1f);
		// On the main menu Escape quits the game, while inside the submenus further on it closes
		// the open list.
		Do("press Escape");
		Assert.True(FrameDriver.HasQuit);
	}

	[Fact]
	public void MenuAppliesASavedScreenSizeThatDiffersAndReloads()
	{
		Prefs.SetInt("res_width", 1024);
		Prefs.SetInt("res_height", 768);
		FrameDriver.LoadScene("Menu_02");
		// The saved 1024x768 differs from the starting size, so it is already applied during the
		// load, before any frame has run. After one frame the same menu has been loaded again.
		Assert.Equal(1024, Screen.width);
		Assert.Equal(768, Screen.height);
		Do("run 1");
		Assert.Equal("Menu_02", Application.loadedLevelName);
	}

	[Fact]
	public void SettingsKeepTheSlidersTogglesAndListsAndReturnToTheMainMenu()
	{
		FrameDriver.LoadScene("Menu_01");
		Seconds(1f);
		Do("click settings", "run 70");
		Assert.True(Shown("music") && Shown("invert mouse") && Shown("return"));
		Assert.False(Shown("new game"));

		// The sliders start at the saved value; a drag across the bar sets the volume heard.
		// The bar runs 200 px from 110 px right of the screen's centre, on the label's row.
		Rect music = FrameDriver.Draws.Find(d => d.Text == "music").Rect;
		// With x 640 taken as the screen's centre, the drag lands 50 px into the 200 px bar, a
		// quarter of the way along, so the stored volume should be near 0.25.
		Do("drag " + (640 + 110 + 50) + " " + (music.y + music.height / 2));
		Assert.InRange(Prefs.GetFloat("musicv", 1f), 0.2f, 0.3f);
		Assert.Equal(Prefs.GetFloat("musicv", 1f), AudioManager.MUSIC_VOLUME);

		Do("click invert mouse");
		Assert.Equal(1, Prefs.GetInt("inverted"));
		Assert.True(MouseCamera.INVERTED);
		Do("click invert mouse");
		Assert.False(MouseCamera.INVERTED);

		// Each list opens over 70 frames. Choosing good stores quality 3, and Escape closes the
		// list before the next one is opened.
		Do("click graphic quality", "run 70", "click good");
		Assert.Equal(3, Prefs.GetInt("quality"));
		Do("press Escape", "run 70", "click resolution", "run 70", "click 1024x768");
		Assert.Equal(1024, Prefs.GetInt("res_width"));
		Assert.Equal(768, Prefs.GetInt("res_height"));
		Do("press Escape", "run 70", "click return", "run 70");
		Assert.True(Shown("new game"));

		ShelterPlayerPrefs saved = ShelterPlayerPrefs.Get;
		// Nulling the cached instance makes the next Get load the prefs again. Reading quality 3
		// back therefore shows that the setting was saved, not just held in memory.
		SetStatic(typeof(ShelterPlayerPrefs), "_prefs", null);
		Assert.NotSame(saved, ShelterPlayerPrefs.Get);
		Assert.Equal(3, ShelterPlayerPrefs.Get.GetInt("quality"));
	}

	[Fact]
	public void AChosenLanguageIsSavedAndTheMenusReloadInIt()
	{
		FrameDriver.LoadScene("Menu_02");
		Seconds(1f);
		Do("click settings", "run 70", "click language", "run 70", "click deutsch", "run 2");
		// The language is stored as its index in the supported list, the same number GetLangNumber
		// gives.
		Assert.Equal(Languages.GetLangNumber(SystemLanguage.German), Prefs.GetInt("language"));
		Seconds(1f);
		Assert.Equal("Menu_02", Application.loadedLevelName);
		Assert.True(Shown("neues spiel"));
		Assert.False(Shown("new game"));
	}

	[Fact]
	public void PauseStopsTheGamePausesTheSoundsFreesTheCursorAndEscapeResumes()
	{
		FrameDriver.LoadScene("01_Forest");
		Seconds(1f);
		// A 30 s rain clip from the shared AudioManager gives a source whose isPlaying can be
		// watched across the pause and the resume.
		AudioSource sound = AudioManager.Get.PlaySound(Scenes.Clip("rain", 30f), Vector3.zero).Source;
		Do("press Escape", "run 70");
		Assert.Equal(0f, Time.timeScale);
		Assert.False(sound.isPlaying);
		Assert.True(Screen.showCursor);
		Assert.True(Shown("resume") && Shown("settings") && Shown("exit"));
		Do("press Escape", "run 2");
		Assert.Equal(1f, Time.timeScale);
		Assert.True(sound.isPlaying);
		Assert.False(Screen.showCursor);
	}

	[Fact]
	public void SettingsOpenedFromThePauseMenuKeepTheGamePausedUntilResume()
	{
		FrameDriver.LoadScene("01_Forest");
		Seconds(1f);
		Do("press Escape", "run 70", "click settings", "run 70");
		Assert.True(Shown("invert mouse"));
		Do("click return", "run 70");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Shown("resume"));
		Do("click resume", "run 2");
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void PauseMenuExitFadesBackToTheSplashAndOnToTheMenu()
	{
		// With PLAYED true the splash passes straight on after the exit fade, so the saved
		// 02_Fire_01 leads to Menu_02. Time scale and Paused must both be reset by the time it
		// arrives.
		SetStatic(typeof(LoadMenuLevel), "PLAYED", true);
		Prefs.SetString("currentlevel", "02_Fire_01");
		FrameDriver.LoadScene("01_Forest");
		Seconds(1f);
		Do("press Escape", "run 70", "click exit");
		Seconds(2.1f);
		Assert.Equal("Menu_02", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(MenuBase.Paused);
	}

	[Fact]
	public void LeavingALevelKeepsTheLevelAndTheCubsForTheNextButAMenuFadeKeepsNothing()
	{
		FrameDriver.LoadScene("01_Forest");
		Seconds(1f);
		Find<PlayerChild>("Cub3").Kill();
		PlayerChild first = Find<PlayerChild>("Cub1");
		first.SetChildValues(12f, 40f);
		// One cub was killed, leaving two. FadeToLevel writes both the target level and the cub
		// count to the prefs at once, before the fade has ended.
		SaveManager.Get.FadeToLevel("02_Fire_01");
		Assert.Equal("02_Fire_01", Prefs.GetString("currentlevel", null));
		Assert.Equal(2, Prefs.GetInt("cubs"));
		Seconds(2.1f);
		Assert.Equal("02_Fire_01", Application.loadedLevelName);
		Do("run 2");
		Assert.Equal(2, PlayerPhysics.Get.Children.Count);
		Assert.Equal(12f, PlayerPhysics.Get.Children[0].Size);
		Assert.Equal(2, FrameDriver.Objects.Count(o => o.GetComponent<PlayerChild>() != null));

		// Fading to the menu with true leaves currentlevel untouched. After ResetSave the forest
		// starts again with all three cubs.
		SaveManager.Get.FadeToLevel("Menu_00", true);
		Assert.Equal("02_Fire_01", Prefs.GetString("currentlevel", null));
		SaveManager.Get.ResetSave();
		FrameDriver.LoadScene("01_Forest");
		Do("run 2");
		Assert.Equal(3, PlayerPhysics.Get.Children.Count);
	}

	[Fact]
	public void SliderSnapsToItsStepsAndStoresTheStepAndAToggleFlips()
	{
		MenuEntry slider = new MenuEntry("volume", new[] { Color.white }, Vector2.zero, new GUIStyle(), false, true);
		// With 4 steps, a position of 0.6 snaps to step 2, which is stored as a float. After
		// SetSliderInt, a position of 2, past the end, is held at the last step, 4, and stored as
		// an int.
		slider.SetSlider(null, "steps", 4);
		slider.SetSliderPos(0.6f);
		Assert.Equal(2f, Prefs.GetFloat("steps", 0f));
		slider.SetSliderInt();
		slider.SetSliderPos(2f);
		Assert.Equal(4, Prefs.GetInt("steps"));

		MenuEntry toggle = new MenuEntry("flag", new[] { Color.white }, Vector2.zero, new GUIStyle(), false, true);
		toggle.SetToggle(null, "flag");
		toggle.Activate(null);
		Assert.Equal(1, Prefs.GetInt("flag"));
		toggle.Activate(null);
		Assert.Equal(0, Prefs.GetInt("flag"));
	}

	[Fact]
	public void LanguagesFallBackToEnglishAndReadTheSavedIndex()
	{
		// An unknown system language falls back to index 0, which is English.
		Languages.SetLanguage(SystemLanguage.Unknown);
		Assert.Equal(0, Prefs.GetInt("language"));
		Assert.Equal("new game", Languages.GetMainMenu()[0]);
		Prefs.SetInt("language", 1);
		Languages.UpdateLanguage();
		string french = Languages.GetMainMenu()[0];
		Assert.NotEqual("new game", french);
		// An index past the list leaves the language as it is.
		Prefs.SetInt("language", 9);
		Languages.UpdateLanguage();
		Assert.Equal(french, Languages.GetMainMenu()[0]);
		Assert.Equal(1, Languages.GetLangNumber(Languages.SUPPORTED_LANGUAGES[1]));
		Assert.Equal(0, Languages.GetLangNumber(SystemLanguage.Unknown));
	}

	[Fact]
	public void PrefsKeepIntsFloatsAndStringsApartAndReadThemBackFromTheFile()
	{
		Prefs.SetInt("a", 3);
		Prefs.SetFloat("b", 0.5f);
		Prefs.SetString("c", "x \"y\"");
		// Keys are kept apart by type: b holds a float, so the int lookup misses and returns the
		// default 7.
		Assert.False(Prefs.HasKeyInt("b"));
		Assert.Equal(7, Prefs.GetInt("b", 7));
		Prefs.Save();
		SetStatic(typeof(ShelterPlayerPrefs), "_prefs", null);
		Assert.Equal(3, Prefs.GetInt("a"));
		Assert.Equal(0.5f, Prefs.GetFloat("b", 0f));
		Assert.Equal("x \"y\"", Prefs.GetString("c", null));

		// A file that cannot be read gives empty prefs.
		foreach (string file in Directory.GetFiles(_data))
			File.WriteAllText(file, "{ broken");
		// Every file in the data folder now holds broken text, so this reload fails and starts
		// with empty prefs. The errors it logs are cleared before the test ends.
		SetStatic(typeof(ShelterPlayerPrefs), "_prefs", null);
		Assert.False(Prefs.HasKeyInt("a"));
		FrameDriver.Errors.Clear();
	}

	[Fact]
	public void JsonRoundTripsObjectsArraysStringsNumbersAndLiterals()
	{
		Hashtable h = new Hashtable();
		h["s"] = "quote \" back \\ line\nend";
		h["n"] = 2.5;
		h["list"] = new ArrayList { true, false, null, "x" };
		Hashtable inner = new Hashtable();
		inner["deep"] = -4.0;
		h["o"] = inner;
		Hashtable back = JSON.Decode(JSON.Encode(h));
		Assert.Equal(h["s"], back["s"]);
		Assert.Equal(2.5, back["n"]);
		Assert.Equal(new ArrayList { true, false, null, "x" }, (ArrayList)back["list"]);
		Assert.Equal(-4.0, JSON.Find(back, "o/deep"));
		// A missing key or a null value is found as null, or as the type's default.
		Assert.Null(JSON.Find(back, "o/none", typeof(string)));
		Assert.Equal(0, JSON.Find<int>(back, "none"));

		// Numbers are written and read with a point whatever the culture's decimal separator.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The clone uses a comma as the decimal separator and a point for grouping. If JSON
		// followed the current culture, this would turn 2.5 into "2,5" and misread "0.25". The
		// finally block puts the culture back for the tests that follow.
		CultureInfo comma = (CultureInfo)culture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try
		{
			Assert.Contains("2.5", JSON.Encode(h));
			Assert.Equal(0.25, JSON.Decode("{ a : 0.25 }")["a"]);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void JsonSkipsCommentsReadsEscapesAndReportsAMalformedText()
	{
		// A # starts a comment that runs to the end of the line, keys may be left unquoted, and \t
		// and \" are decoded inside strings. The stray @ below makes Decode return null.
		Hashtable h = JSON.Decode("{ # settings\n a : \"t\\tb\\\"c\", # note\n b : [1, 2] }");
		Assert.Equal("t\tb\"c", h["a"]);
		Assert.Equal(2, ((ArrayList)h["b"]).Count);
		Assert.Null(JSON.Decode("{ a : @ }"));
	}

	/// <summary>
	/// Only fields marked JSONMember or JSONObject are written out, with _child written as a nested
	/// object. That is why _skipped stays 0 in the decoded copy.
	/// </summary>
	public class Saved
	{
		[JSONMember] public int _count;
		[JSONMember] public string _name;
		[JSONObject] public Saved _child;
		public int _skipped;
	}

	[Fact]
	public void JsonEncodesAndDecodesTheMarkedFieldsOfAnObject()
	{
		Saved s = new Saved { _count = 3, _name = "cub", _skipped = 9, _child = new Saved { _count = 1 } };
		Saved back = new Saved();
		JSON.DecodeObject(System.Text.Encoding.UTF8.GetBytes(JSON.EncodeObject(s)), back);
		Assert.Equal(3, back._count);
		Assert.Equal("cub", back._name);
		Assert.Equal(0, back._skipped);
		Assert.Equal(1, back._child._count);
	}
}
