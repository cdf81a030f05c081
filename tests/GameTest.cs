using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the example does, in a fresh data folder, with the engine and the
// scripts' static state as at the start of a run.
public abstract class GameTest : IDisposable
{
	protected readonly string _data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		FrameDriver.Reset();
		SetStatic(typeof(MenuBase), "PAUSE_MENUS", 0);
		SetStatic(typeof(MenuBase), "DELAY_UNPAUSE", false);
		SetStatic(typeof(LoadMenuLevel), "PLAYED", false);
		SetStatic(typeof(Languages), "CurrentLanguage", SystemLanguage.English);
		MenuBase.FORCE_PAUSE = false;
		TutorialManager.PAUSE_ECXEPTION = false;
		MouseCamera.INVERTED = false;
		AudioManager.MUSIC_VOLUME = AudioManager.SOUND_VOLUME = 1f;
		Program.Start(_data);
	}

	public void Dispose()
	{
		Assert.Empty(FrameDriver.Errors);
		Directory.Delete(_data, true);
	}

	protected static void SetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}

	// Typed commands, as in the example.
	protected static void Do(params string[] lines)
	{
		foreach (string line in lines)
			Program.Command(line);
	}

	protected static void Seconds(float s)
	{
		Do("run " + Mathf.RoundToInt(s * 60f));
	}

	protected static T Find<T>(string name = null) where T : Component
	{
		return FrameDriver.Objects.Where(o => name == null || o.name == name).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
	}

	protected static bool Shown(string text)
	{
		return FrameDriver.Draws.Any(d => d.Text == text);
	}

	protected static bool Played(string clip)
	{
		return FrameDriver.Sounds.Any(s => s.Clip == clip);
	}
}
