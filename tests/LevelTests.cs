using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 16 to 22 in the scenes 02_Fire_01 to 05_Forest: the bird, the camera, the cutscenes and credits, the
// level exits, the night and the river.
public class LevelTests : GameTest
{
	static List<PlayerChild> Cubs
	{
		get { return PlayerPhysics.Get.Children; }
	}

	static int Count(string clip)
	{
		return FrameDriver.Sounds.Count(s => s.Clip == clip);
	}

	// Runs frames until done holds, at most max of them; true if it came.
	static bool RunUntil(Func<bool> done, int max)
	{
		for (int i = 0; i < max && !done(); i++)
			Do("run 1");
		return done();
	}

	static Vector3 At(string name)
	{
		return Find<Transform>(name).position;
	}

	static float Flat(Vector3 a, Vector3 b)
	{
		return new Vector2(a.x - b.x, a.z - b.z).magnitude;
	}

	[Fact]
	public void BirdCarriesOffTheSmallestVisibleCubMissesHiddenOnesAndLeavesOnDeactivate()
	{
		// The cubs wake it in the ACTIVATE zone, all three in the open.
		Do("load 02_Fire_01", "run 30", "hold W", "run 170", "release W");
		Assert.True(Bird.Get._active);
		Assert.True(RunUntil(() => Played("bird_catch"), 600));
		Assert.True(RunUntil(() => Find<PlayerChild>("Cub3") == null, 200));
		Assert.Equal(2, Cubs.Count);

		// Its next dive falls on cubs that run into the cover meanwhile.
		Assert.True(RunUntil(() => Count("bird_dive") == 2, 600));
		Do("hold W", "run 90", "release W");
		Assert.All(Cubs, c => Assert.True(c.Hiding));
		Assert.True(RunUntil(() => Played("bird_miss"), 200));
		Assert.Equal(2, Cubs.Count);

		Do("hold A", "run 240", "release A");
		Assert.False(Bird.Get._active);
		Seconds(1f);
		Assert.Equal(2, Count("bird_dive"));
		Assert.Equal(0f, Find<Projector>("BirdShadow").farClipPlane);
	}

	[Fact]
	public void ABirdThatDoesNotReturnLeavesForGoodAfterItsFirstKillWithNoMusicOfItsOwn()
	{
		Do("load 02_Fire_01", "run 1");
		Bird.Get._doesReturn = Bird.Get._turnOffMusic = false;
		Do("run 29", "hold W", "run 170", "release W");
		Assert.True(RunUntil(() => Find<PlayerChild>("Cub3") == null, 800));
		Assert.False(Bird.Get.enabled);
	}

	[Fact]
	public void HuntedMotherIsKnockedOnTheSecondAndFourthPassesAndPinnedOnTheFifthThenTheCreditsSceneRunsAndEscapeLeaves()
	{
		// Dives miss on the first and third passes (WillHitPlayer). The ending route is turned from the hunting one.
		Do("load 05_Forest");
		Find<Transform>("BirdEndingRoute").Rotate(new Vector3(0f, 90f, 0f));
		Do("run 30", "hold W", "run 120", "release W");
		Animation mother = PlayerPhysics.Get.transform.Find("_graphics/_animation").animation;
		List<int> knocks = new List<int>();
		bool down = false;
		Assert.True(RunUntil(() =>
		{
			if (mother.IsPlaying("knocked_down") && !down)
				knocks.Add(Count("bird_dive"));
			down = mother.IsPlaying("knocked_down");
			return PlayerPhysics.Get.IsPinned;
		}, 1800));
		Assert.Equal(5, Count("bird_dive"));
		Assert.Equal(new[] { 2, 4 }, knocks);

		// After the white fade the credits scroll in from the right to their music, the cubs at their starts.
		Assert.True(RunUntil(() => Shown("Placeholder"), 400));
		Assert.True(Played("credits_music"));
		float x = FrameDriver.Draws.Find(d => d.Texture == "credits_bg").Rect.x;
		Do("run 30");
		Assert.True(FrameDriver.Draws.Find(d => d.Texture == "credits_bg").Rect.x < x - 20f);
		for (int i = 1; i <= 3; i++)
			Assert.True(Flat(At("Cub" + i), At("CubStart" + i)) < 0.1f);

		// When they have passed, the camera moves from the scene's first point to its second over the scene's
		// 6 s of fixed steps, and the cubs run to their ends.
		Assert.True(RunUntil(() => !Shown("Placeholder"), 400));
		Transform cam = PlayerPhysics.Get.Cam.transform;
		Assert.True(Vector3.Distance(cam.position, At("CreditsCam1")) < 0.01f);
		Do("run 120");
		Assert.InRange(cam.position.x, -3.6f, -3.1f);
		for (int i = 1; i <= 3; i++)
			Assert.True(Flat(At("Cub" + i), At("CubEnd" + i)) < 7f);

		// The ending scene: the bird flies off with the mother facing back along its ending route.
		Assert.True(RunUntil(() => Bird.Get.enabled, 300));
		Assert.True(Vector3.Distance(new Vector3(1f, 0f, -1f).normalized, PlayerPhysics.Get.GetDirection()) < 0.01f);

		// The camera reads Escape in its fixed step: the press falls on a frame that has one.
		Do("press Escape", "run 125");
		Assert.Equal("Menu_00", Application.loadedLevelName);
	}

	[Fact]
	public void LogCrashExitShowsTheCubsAtTheLogFromItsCameraDropsTheLogThenLoadsTheNextLevel()
	{
		Do("load 02_Fire_01", "run 30", "hold D");
		Assert.True(RunUntil(() => Played("log_crash"), 300));
		Do("release D");
		for (int i = 1; i <= 3; i++)
			Assert.True(Flat(At("Cub" + i), At("LogCub" + i)) < 0.01f);
		Do("run 30");
		Assert.True(Vector3.Distance(PlayerPhysics.Get.Cam.transform.position, At("LogCamera")) < 0.01f);

		// The family is taken off as the log falls; the next level follows.
		Seconds(3.6f);
		Assert.Null(Find<PlayerPhysics>());
		Assert.Equal(1f, Find<Animation>("Log")["log_fall"].speed);
		Assert.True(Find<ParticleSystem>("LogDust").IsAlive());
		Assert.Equal("02_Fire_01", Application.loadedLevelName);
		Seconds(5.1f);
		Assert.Equal("03_Water", Application.loadedLevelName);
	}

	[Fact]
	public void ExitLoadsTheNextLevelOnceTheMotherAndEveryCubThatIsNotStarvingAreInside()
	{
		Do("load 03_Water", "run 2");
		// A starving cub sleeps where it is.
		PlayerChild starving = Find<PlayerChild>("Cub3");
		starving.SetChildValues(4f, 2000f);
		Do("hold A");
		Assert.True(RunUntil(() => PlayerPhysics.Get.transform.position.x < -7f, 300));
		Assert.NotNull(Find<LevelTrigger>("Exit"));
		Assert.True(RunUntil(() => Find<LevelTrigger>("Exit") == null, 300));
		Assert.True(starving.transform.position.x > 0f);
		Seconds(2.1f);
		Assert.Equal("04_Night", Application.loadedLevelName);
	}

	[Fact]
	public void AtNightACubOutOfTheLightIsAfraidMakesTheMotherRunAndDiesAfterTenSecondsUnlessHidden()
	{
		Do("load 04_Night", "run 30");
		Assert.All(Cubs, c => Assert.True(c.InLight && !c.IsScared()));
		PlayerChild second = Find<PlayerChild>("Cub2"), third = Find<PlayerChild>("Cub3");
		Do("hold W");
		Assert.True(RunUntil(() => !second.InLight, 120));
		Do("run 1");
		Assert.True(second.IsScared());
		Assert.Equal(GrytMovement.MovementType.SPRINTING, PlayerPhysics.Get.CurrentType);
		// 9.8 s after it went dark it is still there, 0.2 s later it is gone.
		Do("run 49", "release W");
		Seconds(9f);
		Assert.NotNull(Find<PlayerChild>("Cub2"));
		Do("run 12");
		Assert.Null(Find<PlayerChild>("Cub2"));
		Assert.True(Played("cub_death_by_night_1") || Played("cub_death_by_night_2"));
		Assert.Equal(1, PlayerPhysics.Get.LevelDeaths);

		// The death calms the others into hiding: the third, longer than 10 s in the dark, lives on.
		Do("run 45");
		Assert.False(third.InLight);
		Assert.True(third.Hiding);
		Assert.Equal(2, Cubs.Count);
	}

	[Fact]
	public void RiverWaveKnocksTheFamilyShakesTheCameraTakesTheSmallestCubAndSinksUntilTheTriggerRestartsIt()
	{
		Do("load 03_Water", "run 30", "hold W", "run 240", "release W");
		Transform cam = PlayerPhysics.Get.Cam.transform, wave = Find<RiverWave>().transform;
		Texture2D water = (Texture2D)typeof(WaterGeneration).GetField("_water", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<WaterGeneration>());
		Color surface = water.GetPixelBilinear(0.3f, 0.6f);
		Assert.Equal(0f, cam.eulerAngles.z, 3);

		Assert.True(RunUntil(() => Cubs.All(c => c.CurrentState == PlayerChild.ChildState.HIT), 600));
		float roll = 0f;
		Assert.True(RunUntil(() =>
		{
			roll = Mathf.Max(roll, Mathf.Min(cam.eulerAngles.z, 360f - cam.eulerAngles.z));
			return Played("wave_kill");
		}, 120));
		Assert.InRange(roll, 3f, 25f);
		Assert.True(PlayerPhysics.Get.transform.position.x > 3f);
		Assert.Null(Find<PlayerChild>("Cub3"));
		Assert.Equal(2, Cubs.Count);
		Assert.NotEqual(surface, water.GetPixelBilinear(0.3f, 0.6f));

		float y = wave.position.y;
		Do("run 60");
		Assert.True(wave.position.y < y - 1f);
		Do("hold LeftShift", "hold S");
		Assert.True(RunUntil(() => Find<WaveTrigger>() == null, 300));
		Do("release S", "release LeftShift");
		y = wave.position.y;
		Do("run 60");
		Assert.True(wave.position.y > y + 1f);
	}

	[Fact]
	public void CameraOrbitsWithTheMouseTurnsItsVerticalAroundWhenInvertedAndZoomsWithTheWheel()
	{
		// The camera reads the mouse in its fixed step: each input falls on a frame that has one.
		Do("load 03_Water", "run 62");
		Transform cam = PlayerPhysics.Get.Cam.transform, mother = PlayerPhysics.Get.transform;
		Vector3 start = cam.position - mother.position;
		Do("mouse 0.5 0", "run 30");
		Vector3 d = cam.position - mother.position;
		Assert.Equal(-0.5, Mathf.Atan2(d.z, d.x) - Mathf.Atan2(start.z, start.x), 2);
		Assert.Equal(start.y, d.y, 2);

		Do("mouse 0 -1", "run 30");
		Assert.Equal(start.y + 1f, (cam.position - mother.position).y, 2);
		MouseCamera.INVERTED = true;
		Do("mouse 0 -1", "run 30");
		Assert.Equal(start.y, (cam.position - mother.position).y, 2);

		Do("wheel -1", "run 30");
		d = cam.position - mother.position;
		Assert.Equal(11.0, new Vector2(d.x, d.z).magnitude, 2);
	}

	[Fact]
	public void ShakeRampsUpOverItsEnterTimeAndDownOverItsExitTimeThenFinishes()
	{
		// Shakes of one type share their noise at a given time, so their ratio is that of their envelopes
		// (LOG_FALL: 3.5 s up, 1 s down).
		Shake first = new Shake(Shake.ShakeType.LOG_FALL);
		Seconds(1.75f);
		Shake second = new Shake(Shake.ShakeType.LOG_FALL);
		Seconds(1.75f);
		AssertRatio(0.5, second, first);
		// Half way down against 2.25 of 3.5 s up.
		Seconds(0.5f);
		AssertRatio(0.5 / (2.25 / 3.5), first, second);
		Assert.False(first.Finished());
		Do("run 31");
		Assert.True(first.Finished());
		Assert.False(second.Finished());
	}

	static void AssertRatio(double ratio, Shake a, Shake b)
	{
		Assert.Equal(ratio, a.GetRotation() / b.GetRotation(), 2);
		Assert.Equal(ratio, a.GetOffset().x / b.GetOffset().x, 2);
		Assert.Equal(ratio, a.GetOffset().y / b.GetOffset().y, 2);
	}

	[Fact]
	public void CreditsEntryCentresItsWordsInRowsOnItsBackgroundAndFinishesWhenItsRightEdgeIsOnScreen()
	{
		// The 64 px background fills the screen's 720 px height: the entry is 720 wide, centred at 360, 360.
		GUIStyle style = new GUIStyle { fontSize = 48 };
		Color[] colors = new Color[4];
		CreditsEntry four = new CreditsEntry("A Placeholder Game Team", 0, colors, style, new Texture2D(64, 64), false);
		AssertRow(360f - 30f, 20f, four._positions[0], four._positions[1]);
		AssertRow(360f + 30f, 20f, four._positions[2], four._positions[3]);
		CreditsEntry three = new CreditsEntry("Art Sound Code", 1, colors, style, new Texture2D(64, 64), false);
		AssertRow(360f - 30f, 20f, three._positions[0]);
		AssertRow(360f + 30f, 20f, three._positions[1], three._positions[2]);
		CreditsEntry list = new CreditsEntry("Lead Programmer", 0, colors, style, new Texture2D(64, 64), true);
		// A list line hangs 35 px below the middle, moved down a row and up half of four rows.
		list.UpdateListPosition(1, 4);
		AssertRow(360f + 35f + 35f - 70f + 57.6f / 2f, 10f, list._positions[0], list._positions[1]);

		// They scroll by one background and one screen width a unit: the first has its right edge on the
		// screen at 720 / 2000, the second one background later, or later when pushed back.
		Assert.False(four.Finished(0.35f));
		Assert.True(four.Finished(0.37f));
		Assert.Equal(320f, four.GetXOffset(0.2f), 2);
		Assert.False(three.Finished(0.71f));
		Assert.True(three.Finished(0.73f));
		four.SetXOffset(200f);
		Assert.False(four.Finished(0.45f));
		Assert.True(four.Finished(0.47f));
	}

	// Words of a row: the row's middle at y, gap px between them, centred at 360.
	static void AssertRow(float y, float gap, params Rect[] words)
	{
		for (int i = 0; i < words.Length; i++)
		{
			Assert.Equal(y, words[i].y + words[i].height / 2f, 2);
			if (i > 0)
				Assert.Equal(words[i - 1].x + words[i - 1].width + gap, words[i].x, 2);
		}
		Rect last = words[words.Length - 1];
		Assert.Equal(360f, (words[0].x + last.x + last.width) / 2f, 2);
	}
}
