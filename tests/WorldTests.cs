using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 14, 15, 20 and 23 to 27 in the scenes 01_Forest and Prototype: the wild animals, the frog, music and
// sound zones, wind, trigger zones, visual helpers, geometry and the rolling character; then the rules they
// rest on: what the animals see, music layers and fades, wind settings. The mother is put down by hand only
// near where a job starts; the job itself starts as a player starts it.
public class WorldTests : GameTest
{
	static Transform Mother
	{
		get { return PlayerPhysics.Get.transform; }
	}

	// Runs frames until done holds, at most max of them; true if it came.
	static bool RunUntil(Func<bool> done, int max)
	{
		for (int i = 0; i < max && !done(); i++)
			Do("run 1");
		return done();
	}

	static float Flat(Vector3 a, Vector3 b)
	{
		return new Vector2(a.x - b.x, a.z - b.z).magnitude;
	}

	static bool PlayedLike(string clip)
	{
		return FrameDriver.Sounds.Any(s => s.Clip.StartsWith(clip));
	}

	static AudioObject Audio(string clip)
	{
		return FrameDriver.Objects.Select(o => o.GetComponent<AudioObject>())
			.FirstOrDefault(a => a != null && a.Source.clip != null && a.Source.clip.name == clip);
	}

	// Runs frames until the object is gone, at most max; gives where it was last.
	static Vector3 RunUntilGone(Component c, int max)
	{
		Vector3 last = c.transform.position;
		Assert.True(RunUntil(() =>
		{
			if (c != null)
				last = c.transform.position;
			return c == null;
		}, max));
		return last;
	}

	[Fact]
	public void FoxWalksItsPathWaitsAndTurnsAtANodeMissesTheHiddenMotherThenFleesFromHerToTheFarExitAndIsGone()
	{
		Do("load 01_Forest", "run 2");
		Mother.position = new Vector3(14f, 0.5f, -11.5f);
		Fox fox = Find<Fox>();
		Animation anim = fox.transform.Find("_graphics/_animation").animation;
		// She walks into the bush over the fox's trigger, ten units from it.
		Do("hold W", "run 40", "release W");
		Assert.True(PlayerPhysics.Get.Hiding && fox._active);

		// It walks to its second node, stands there its 2 s, then looks left.
		Assert.True(RunUntil(() => fox.Velocity.magnitude < 0.01f, 200));
		Vector3 node = fox.transform.position;
		Assert.True(Flat(node, new Vector3(19f, 0f, 1f)) < 1f);
		Do("run 110");
		Assert.Equal(node, fox.transform.position);
		Assert.False(anim.IsPlaying("turn90_left"));
		Assert.True(RunUntil(() => anim.IsPlaying("turn90_left"), 20));
		Assert.False(PlayedLike("fox_flee"));
		Assert.Equal(GrytMovement.MovementType.WALKING, fox.CurrentType);

		// She steps out of the bush: it runs off north, away from her, and is gone at that exit.
		Do("hold S");
		Assert.True(RunUntil(() => !PlayerPhysics.Get.Hiding, 60));
		Do("release S");
		Vector3 last = RunUntilGone(fox, 400);
		Assert.True(Played("fox_scared") && PlayedLike("fox_flee"));
		Assert.True(Flat(last, new Vector3(22f, 0f, 20f)) < 1f);
	}

	[Fact]
	public void FrogPuffsItsCheeksHopsAlongItsPathThenSeesTheMotherLeaveTheGrassAndHopsOffToTheExitAwayFromHer()
	{
		Do("load 01_Forest", "run 2");
		Mother.position = new Vector3(-1f, 0.5f, -18.5f);
		Frog frog = Find<Frog>();
		Do("hold S");
		Assert.True(RunUntil(() => frog._active, 60));
		Do("release S");
		Assert.True(PlayerPhysics.Get.Hiding);

		// While it waits its cheeks puff out with a croak; then it hops from its first node toward the next.
		float cheek = 0f;
		Assert.True(RunUntil(() =>
		{
			cheek = Mathf.Max(cheek, frog._cheeks[0].localScale.x);
			return Played("frog_land");
		}, 600));
		Assert.True(cheek > 0.9f && PlayedLike("frog_croak"));
		Assert.Equal(0f, frog._cheeks[0].localScale.x);
		Assert.Equal(4f, frog.transform.position.x, 2);
		Assert.InRange(frog.transform.position.z, -20f, -19f);

		// She leaves the grass to the east of it: it hops off to the east exit and is gone there.
		Do("hold D");
		Assert.True(RunUntil(() => !PlayerPhysics.Get.Hiding, 120));
		Do("release D");
		Vector3 last = RunUntilGone(frog, 600);
		Assert.True(Played("frog_escape"));
		Assert.True(Flat(last, new Vector3(22f, 0f, -16f)) < 1f);
	}

	[Fact]
	public void FrogInMidJumpCannotBeCaughtButOnceLandedItIs()
	{
		Do("load 01_Forest", "run 2");
		Mother.position = new Vector3(-1f, 0.5f, -18.5f);
		Frog frog = Find<Frog>();
		Do("hold S");
		Assert.True(RunUntil(() => frog._active, 60));
		// Turned east at the grass's edge, hidden, facing the frog's first landing.
		Do("release S", "hold D", "run 40", "release D");
		Assert.True(PlayerPhysics.Get.Hiding);

		Transform body = frog.transform;
		Assert.True(RunUntil(() => frog.Jumping && body.position.y > 0.2f && Vector3.Distance(body.position, Mother.position) < 4f, 600));
		Do("click 640 360");
		Assert.False(PlayedLike("mother_attack"));
		Assert.True(PlayedLike("mother_mouse_press"));
		Assert.True(RunUntil(() => Played("frog_land"), 60));
		Do("run 10");
		Assert.False(frog.Jumping);
		Do("click 640 360");
		Assert.True(PlayedLike("mother_attack"));
		Assert.True(RunUntil(() => Played("frog_kill"), 120));
	}

	// The fox walks east from (14, 0, 0), the frog sits at (4, 0, -14) facing its path south; each sees the
	// mother where she is unless she sneaks outside its inner radius or hides; the fox runs only after she
	// has been in sight for 0.8 s outside its inner radius.
	[Theory]
	[InlineData("Fox", 38.5f, 5f, false, 49)]
	[InlineData("Fox", 38.5f, 5f, true, -1)]
	[InlineData("Fox", 25.8f, 2.4f, true, 1)]
	[InlineData("Fox", 14f, -9.5f, false, -1)]
	[InlineData("Frog", 4f, 0f, false, 1)]
	[InlineData("Frog", 4f, 0f, true, -1)]
	[InlineData("Frog", 4f, -9f, true, 1)]
	[InlineData("Frog", -3f, -20.5f, false, -1)]
	public void AnimalsSeeTheMotherUnlessSheSneaksFarEnoughOrHides(string animal, float x, float z, bool sneak, int frames)
	{
		Do("load 01_Forest", "run 2");
		Mother.position = new Vector3(x, 0.5f, z);
		if (sneak)
			Do("hold LeftControl");
		Do("run 1");
		if (animal == "Fox")
			Find<Fox>()._active = true;
		else
			Find<Frog>()._active = true;
		// The frog's first hop would come after 2.5 s at the soonest; a seen one hops at once.
		string flees = animal == "Fox" ? "fox_flee" : "frog_jump";
		int n = 0;
		for (; n < 100 && !PlayedLike(flees); n++)
			Do("run 1");
		Assert.Equal(sneak, PlayerPhysics.Get.IsSneaking());
		Assert.Equal(frames >= 0, PlayedLike(flees));
		if (frames >= 0)
			Assert.InRange(n, frames - 2, frames + 2);
	}

	[Fact]
	public void MusicFadesInAndOutPerTrackAndFollowsTheSettingsTheStreamRisesWithDepthAndTheFoxsLoopFollowsIt()
	{
		// The mother starts in the music trigger: its track fades in over 2 s.
		Do("load 01_Forest", "run 30");
		AudioObject music = Audio("forest_music");
		Assert.InRange(music.Volume, 0.2f, 0.3f);
		Seconds(2f);
		Assert.Equal(1f, music.Volume);
		ShelterPlayerPrefs.Get.SetFloat("musicv", 0.5f);
		AudioManager.UpdateVolumes();
		Do("run 1");
		Assert.Equal(0.5f, music.Source.volume, 3);

		// The empty trigger north of the rock fades it out over 2 s, and it is gone.
		Mother.position = new Vector3(0f, 0.5f, 23f);
		Do("hold W");
		Assert.True(RunUntil(() => Find<MusicTrigger>("MusicStop") == null, 120));
		Do("release W");
		Seconds(1f);
		Assert.InRange(music.Volume, 0.4f, 0.6f);
		Seconds(1.1f);
		Assert.True(music == null);

		// The stream's loop is silent outside its diamond and rises to full 3 units inside its edge.
		Mother.position = new Vector3(6.5f, 0.5f, 31f);
		AudioObject stream = Audio("stream_loop");
		Do("run 1");
		Assert.Equal(0f, stream.Volume);
		Do("hold D");
		for (int i = 0; i < 4; i++)
		{
			Do("run 20");
			Vector3 p = Mother.position;
			float depth = (6f - Mathf.Abs(p.x - 12f) - Mathf.Abs(p.z - 30f)) / Mathf.Sqrt(2f);
			Assert.Equal(Mathf.Clamp01(depth / 3f), stream.Volume, 2);
		}
		Do("release D");
		Assert.True(stream.Volume > 0.5f && stream.Source.isPlaying);

		// The fox, woken as its trigger would, carries its panting with it.
		Fox fox = Find<Fox>();
		fox._active = true;
		Seconds(1f);
		AudioObject pant = Audio("fox_pant_loop");
		Assert.True(Flat(fox.transform.position, new Vector3(14f, 0f, 0f)) > 2f);
		Assert.Equal(fox.transform.position, pant.transform.position);
		Assert.True(pant.Source.loop && pant.Source.isPlaying);
	}

	[Fact]
	public void MusicLayersPlayInStepFadeAtTheirOwnRatesAndFollowTheGlobalFade()
	{
		Do("load Prototype", "run 70");
		AudioManager manager = AudioManager.Get;
		Track slow = new Track { _clip = Scenes.Clip("layer_slow", 60f), _fadeIn = 1f, _fadeOut = 0.5f };
		Track hard = new Track { _clip = Scenes.Clip("layer_hard", 60f) };
		manager.PlayMusic(new[] { slow, hard });
		Seconds(0.5f);
		// The first layer fades in; the second plays silent until turned on, then is there at once.
		Assert.Equal(0.5f, slow._ao.Volume, 1);
		Assert.Equal(0f, hard._ao.Volume);
		Assert.True(hard._ao.Source.isPlaying);
		manager.SetMusicLayerActive(1, true);
		Do("run 1");
		Assert.Equal(1f, hard._ao.Volume);

		// A global fade scales everything down and recovers when lifted.
		manager.FadeOut(0.5f);
		Seconds(0.25f);
		Assert.Equal(0.5f, AudioManager.GlobalVolume, 1);
		Assert.Equal(0.5f, hard._ao.Source.volume, 1);
		manager.FadeOut(-1f);
		Seconds(0.5f);
		Assert.Equal(1f, AudioManager.GlobalVolume, 3);

		// Stopped, a layer without a fade-out is gone at once, the other fades over its 0.5 s.
		manager.StopMusic();
		Do("run 1");
		Assert.True(hard._ao == null);
		Assert.True(slow._ao != null && slow._ao.Volume < 1f);
		Seconds(0.5f);
		Assert.True(slow._ao == null);

		// New music stops what is still fading from the change before.
		Track next = new Track { _clip = Scenes.Clip("layer_next", 60f), _fadeOut = 1f };
		manager.PlayMusic(new[] { next });
		manager.StopMusic();
		Track last = new Track { _clip = Scenes.Clip("layer_last", 60f), _fadeOut = 1f };
		manager.PlayMusic(new[] { last });
		Assert.False(next._ao.Source.isPlaying);

		// So does stopping again: the track still fading is stopped and gone, not left playing.
		manager.StopMusic();
		manager.StopMusic();
		Do("run 1");
		Assert.True(last._ao == null);
	}

	[Fact]
	public void WindSwaysOverTimeATriggerFadesItToItsStormAndThePlantLeansWithIt()
	{
		Do("load 01_Forest", "run 2");
		Wind wind = Wind._instance;
		Transform tip = Find<Transform>("StemTip");
		Vector3 rest = new Vector3(-3f, 2f, 3f);
		Vector3 before = wind.GetWindAtPoint(rest);
		// The plant leans with the wind from the south.
		Do("run 30");
		Assert.NotEqual(before, wind.GetWindAtPoint(rest));
		Assert.InRange(tip.position.z - rest.z, 0.01f, 0.1f);
		Assert.Equal(rest.x, tip.position.x, 2);

		// Into the trigger: the settings fade to its storm from the west over 3 s, and the plant leans east.
		Mother.position = new Vector3(-6.5f, 0.5f, 26f);
		Do("hold A");
		Assert.True(RunUntil(() => wind._settings._masterStrength > 1f, 60));
		Do("release A");
		Seconds(1.5f);
		Assert.InRange(wind._settings._masterStrength, 2f, 3f);
		Seconds(1.6f);
		Assert.Equal(4f, wind._settings._masterStrength);
		Assert.Equal(2f, wind._settings._masterSpeed);
		Assert.True(Vector3.Distance(Vector3.right, wind._settings._direction) < 0.01f);
		Do("run 30");
		Assert.InRange(tip.position.x - rest.x, 0.01f, 0.1f);
		Assert.Equal(rest.z, tip.position.z, 2);

		// That direction is in the world already: turning the wind's own object does not turn it again.
		wind.transform.Rotate(new Vector3(0f, 90f, 0f));
		Do("run 30");
		Assert.InRange(tip.position.x - rest.x, 0.01f, 0.1f);
		Assert.Equal(rest.z, tip.position.z, 2);
	}

	[Fact]
	public void WindSettingsInterpolateClampedTurnTheirDirectionAndClampTheShaderFractions()
	{
		Wind.Settings a = new Wind.Settings();
		Wind.Settings b = new Wind.Settings { _direction = Vector3.right, _masterStrength = 5f, _persistance = 1f };
		Wind.Settings s = new Wind.Settings();
		s.Interpolate(a, b, 0.5f);
		Assert.Equal(3f, s._masterStrength);
		Assert.Equal(0.75f, s._persistance);
		Assert.True(Vector3.Distance(new Vector3(1f, 0f, 1f).normalized, s._direction) < 0.001f);
		s.Interpolate(a, b, 2f);
		Assert.Equal(5f, s._masterStrength);

		s._persistance = 1.5f;
		s._vertexPositionDifference = -0.5f;
		s._masterStrength = 7f;
		s.Clamp();
		Assert.Equal(1f, s._persistance);
		Assert.Equal(0f, s._vertexPositionDifference);
		Assert.Equal(7f, s._masterStrength);
	}

	[Fact]
	public void TutorialAtTheStartIsShownForItsTimeWithItsSoundAndOnlyOnce()
	{
		Do("load 01_Forest", "run 2");
		Assert.Contains(FrameDriver.Draws, d => d.Texture == "tutorial_move");
		Assert.True(Played("tutorial_sound"));
		Seconds(4.8f);
		Assert.Contains(FrameDriver.Draws, d => d.Texture == "tutorial_move");
		Seconds(0.3f);
		Assert.DoesNotContain(FrameDriver.Draws, d => d.Texture == "tutorial_move");
		// Out of its zone and back in: not again.
		Do("hold S", "run 90", "release S", "hold W", "run 90", "release W");
		Assert.DoesNotContain(FrameDriver.Draws, d => d.Texture == "tutorial_move");
		Assert.Single(FrameDriver.Sounds, s => s.Clip == "tutorial_sound");
	}

	[Fact]
	public void ZonesHideThePushAndTheParticlesWhileTheMotherIsInsideAndThePortalClosesBehindHer()
	{
		// The family walks east along z = 18: the safe zone hides her, the push zone drives her east at a
		// sprint, the particle zone stops the camera's particles while any of them is inside (the food by
		// the start is taken out of the cubs' reach).
		Do("load 01_Forest");
		Find<Food>("Food").transform.position = new Vector3(40f, 0.5f, -40f);
		Mother.position = new Vector3(4f, 0.5f, 18f);
		for (int i = 1; i <= 3; i++)
			Find<PlayerChild>("Cub" + i).transform.position = new Vector3(2f, 0.3f, 16.5f + i);
		PlayerPhysics mother = PlayerPhysics.Get;
		ParticleSystem particles = Find<ParticleSystem>("CameraParticles");
		Do("run 2", "hold D");
		Assert.True(RunUntil(() => Mother.position.x > 7f, 120));
		Assert.True(mother.Hiding);
		Assert.True(RunUntil(() => Mother.position.x > 19f, 400));
		Assert.False(mother.Hiding);
		Do("run 5");
		Assert.Equal(GrytMovement.MAX_VELOCITY_SPRINT, mother.Velocity.magnitude, 1);
		Assert.True(RunUntil(() => Mother.position.x > 25f, 200));
		Do("run 5");
		Assert.False(particles.enableEmission);
		// Past it herself, a cub still inside keeps them off; when the last is out they come back.
		Assert.True(RunUntil(() => Mother.position.x > 29.5f, 100));
		Do("run 5");
		Assert.Contains(mother.Children, c => Mathf.Abs(c.transform.position.x - 26f) < 2f);
		Assert.False(particles.enableEmission);
		Assert.True(RunUntil(() => mother.Children.All(c => c.transform.position.x > 28.5f), 400));
		Do("release D", "run 2");
		Assert.True(particles.enableEmission);

		// North through the portal's zone: it closes as she leaves it.
		OcclusionPortal portal = Find<OcclusionPortal>("Portal");
		Mother.position = new Vector3(0f, 0.5f, 18.5f);
		Do("hold W", "run 45");
		Assert.True(portal.open);
		Do("run 45", "release W");
		Assert.False(portal.open);
	}

	[Fact]
	public void CubsLeavingFoodAndIdleZonesStopSeekingFoodAndIdlingTheHomeStopsHungerAndSprintTheHungerZoneSpeedsIt()
	{
		// The family walks west along z = 18 through the food, idle and home zones (the food by the start
		// is taken out of the cubs' reach).
		Do("load 01_Forest");
		Find<Food>("Food").transform.position = new Vector3(40f, 0.5f, -40f);
		Mother.position = new Vector3(-3f, 0.5f, 18f);
		PlayerChild[] cubs = { Find<PlayerChild>("Cub1"), Find<PlayerChild>("Cub2"), Find<PlayerChild>("Cub3") };
		for (int i = 0; i < 3; i++)
			cubs[i].transform.position = new Vector3(-1.5f + 1.5f * i, 0.3f, 16f);
		ParticleSystem particles = Find<ParticleSystem>("CameraParticles");
		Do("run 2", "hold A");

		// In the home she cannot sprint and the camera's particles stop; a cub there does not grow hungrier.
		Assert.True(RunUntil(() => Mother.position.x < -19.5f, 400));
		Do("hold LeftShift", "run 5");
		Assert.Equal(GrytMovement.MovementType.WALKING, PlayerPhysics.Get.CurrentType);
		Assert.False(particles.enableEmission);
		PlayerChild first = cubs.OrderBy(c => c.transform.position.x).First();
		Assert.True(RunUntil(() => first.transform.position.x < -18.5f, 200));
		float fed = first.TimeSinceFed;
		Do("run 10");
		Assert.Equal(fed, first.TimeSinceFed);

		// Out of it she sprints again, and once all are out the particles and the hunger go on.
		Assert.True(RunUntil(() => PlayerPhysics.Get.CurrentType == GrytMovement.MovementType.SPRINTING, 120));
		Do("release LeftShift");
		Assert.True(RunUntil(() => cubs.All(c => c.transform.position.x < -22.5f), 300));
		Do("run 2");
		Assert.True(particles.enableEmission);
		Assert.True(first.TimeSinceFed > fed);
		Do("release A");
		Assert.All(cubs, c => Assert.False(c.CanIdle));
		// Whether a cub goes after food it smells shows only in a private flag.
		FieldInfo searches = typeof(PlayerChild).GetField("_searchesForFood", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.All(cubs, c => Assert.False((bool)searches.GetValue(c)));

		// Cubs that leave the hunger zone grow hungry fifty times as fast.
		Mother.position = new Vector3(-11f, 0.5f, -7f);
		for (int i = 0; i < 3; i++)
			cubs[i].transform.position = new Vector3(-12f + i, 0.3f, -9f);
		Do("run 2");
		fed = cubs[0].TimeSinceFed;
		Do("run 60");
		Assert.Equal(1f, cubs[0].TimeSinceFed - fed, 1);
		Do("hold A");
		Assert.True(RunUntil(() => cubs.All(c => c.transform.position.x < -13.5f), 300));
		Do("release A");
		fed = cubs[0].TimeSinceFed;
		Do("run 60");
		Assert.Equal(50f, cubs[0].TimeSinceFed - fed, 0);
	}

	// The camera's particles are switched by the zones above.
	[Fact]
	public void VisualHelpersFaceTheCameraStartPartWayThroughTheirCyclesSwapTheMaterialAndClearAFinishedEffect()
	{
		Do("load 01_Forest", "run 1");
		Transform billboard = Find<Transform>("Billboard");
		AssertFacesCamera(billboard);
		Vector3 facing = billboard.up;
		Assert.InRange(Find<Animation>("Flowers")["sway"].normalizedTime, 0.5f, 0.52f);
		Assert.InRange(Find<ParticleSystem>("Fireflies").time, 2.5f, 2.55f);
		Assert.Equal("pond_runtime", Find<Renderer>("Pond").sharedMaterial.name);

		// The camera follows the mother east; the billboard turns after it.
		Do("hold D", "run 120", "release D");
		AssertFacesCamera(billboard);
		Assert.True(Vector3.Angle(facing, billboard.up) > 5f);
		// The one-shot sparkle is cleared when its 5 s have run.
		Seconds(2.9f);
		Assert.NotNull(Find<ParticleDestroyer>("Sparkle"));
		Seconds(0.1f);
		Assert.Null(Find<ParticleDestroyer>("Sparkle"));
	}

	// Upright (locked to y), its up toward the camera across the ground.
	static void AssertFacesCamera(Transform billboard)
	{
		Vector3 toCamera = Camera.main.transform.position - billboard.position;
		toCamera.y = 0f;
		Assert.True(Vector3.Angle(Vector3.up, billboard.forward) < 0.1f);
		Assert.True(Vector3.Angle(toCamera, billboard.up) < 0.1f);
	}

	// Job 26: the geometry, by direct calls.
	[Fact]
	public void AreaHoldsPointsWithinItsOutlineAndHeightAndGivesTheirDepthToTheNearestEdge()
	{
		// A dart pointing south, its notch at (10, 9), placed at (10, 0, 10).
		Area area = new GameObject("Dart").AddComponent<Area>();
		area.transform.position = new Vector3(10f, 0f, 10f);
		area._points = new[] { new Vector3(-4f, 0f, 0f), new Vector3(0f, 0f, -4f), new Vector3(4f, 0f, 0f), new Vector3(0f, 0f, -1f) };
		Assert.True(area.IsPointInside(new Vector3(10f, 1f, 8f)));
		Assert.True(area.IsPointInside(new Vector3(12f, 0f, 9f)));
		Assert.False(area.IsPointInside(new Vector3(10f, 0f, 9.5f)));
		Assert.False(area.IsPointInside(new Vector3(10f, 8f, 8f)));
		Assert.False(area.IsPointInside(new Vector3(15f, 0f, 8f)));
		// Nearest is the notch's east edge; outside there is no depth.
		Assert.Equal(2f / Mathf.Sqrt(17f), area.GetDepth(new Vector3(12f, 3f, 9f)), 4);
		Assert.Equal(0f, area.GetDepth(new Vector3(10f, 0f, 9.5f)));
		Assert.Equal(new Vector3(14f, 2f, 10f), area.GetClosestPoint(new Vector3(15f, 2f, 11f)));
		// A square: the ray from its bounding box's corner must not count the corner twice.
		area = new GameObject("Square").AddComponent<Area>();
		area.transform.position = new Vector3(10f, 0f, 10f);
		area._points = new[] { new Vector3(-2f, 0f, -2f), new Vector3(2f, 0f, -2f), new Vector3(2f, 0f, 2f), new Vector3(-2f, 0f, 2f) };
		Assert.True(area.IsPointInside(new Vector3(11f, 0f, 11f)));
	}

	[Fact]
	public void SegmentsIntersectWhenTheyCrossTouchOrOverlapAndTheClosestPointStaysOnTheSegment()
	{
		Assert.True(Line2D.Intersect(0f, 0f, 2f, 2f, 0f, 2f, 2f, 0f));
		Assert.True(Line2D.Intersect(0f, 0f, 1f, 1f, 1f, 1f, 2f, 0f));
		Assert.True(Line2D.Intersect(0f, 0f, 2f, 0f, 1f, 0f, 3f, 0f));
		Assert.False(Line2D.Intersect(0f, 0f, 2f, 0f, 0f, 1f, 2f, 1f));
		Assert.False(Line2D.Intersect(0f, 0f, 1f, 1f, 2f, 0f, 3f, -1f));
		Assert.False(Line2D.Intersect(0f, 0f, 1f, 0f, 2f, 0f, 3f, 0f));

		Vector3 end = new Vector3(2f, 0f, 0f);
		Assert.Equal(new Vector3(1f, 0f, 0f), Line2D.ClosestPoint(Vector3.zero, end, new Vector3(1f, 0f, 3f)));
		Assert.Equal(Vector3.zero, Line2D.ClosestPoint(Vector3.zero, end, new Vector3(-1f, 0f, 1f)));
		Assert.Equal(end, Line2D.ClosestPoint(Vector3.zero, end, new Vector3(5f, 0f, -1f)));
	}

	[Fact]
	public void TrianglesAndQuadsGiveWhereASegmentCrossesThemAndMissItOutsideOrShort()
	{
		Vector3 p0 = Vector3.zero, p1 = new Vector3(0f, 0f, 4f), p2 = new Vector3(4f, 0f, 4f), p3 = new Vector3(4f, 0f, 0f);
		Vector3 hit;
		Assert.True(Triangle.IntersectLineSegment(p0, p1, p3, new Vector3(1f, 2f, 1f), new Vector3(1f, -2f, 1f), out hit));
		Assert.Equal(new Vector3(1f, 0f, 1f), hit);
		Assert.False(Triangle.IntersectLineSegment(p0, p1, p3, new Vector3(3f, 2f, 3f), new Vector3(3f, -2f, 3f), out hit));
		Assert.False(Triangle.IntersectLineSegment(p0, p1, p3, new Vector3(1f, 2f, 1f), new Vector3(1f, 0.5f, 1f), out hit));

		// A quad is its two triangles: rays down through either half hit it, one that stops short does not.
		Assert.True(Quad.IntersectsLineSegment(new Ray(new Vector3(1f, 3f, 1f), Vector3.down), 5f, p0, p1, p2, p3, out hit));
		Assert.Equal(new Vector3(1f, 0f, 1f), hit);
		Assert.True(Quad.IntersectsLineSegment(new Ray(new Vector3(3f, 3f, 3f), Vector3.down), 5f, p0, p1, p2, p3, out hit));
		Assert.Equal(new Vector3(3f, 0f, 3f), hit);
		Assert.False(Quad.IntersectsLineSegment(new Ray(new Vector3(3f, 3f, 3f), Vector3.down), 2f, p0, p1, p2, p3, out hit));
		Assert.False(Quad.IntersectsLineSegment(new Ray(new Vector3(5f, 3f, 3f), Vector3.down), 5f, p0, p1, p2, p3, out hit));
	}

	[Fact]
	public void CatmullRomSplineRunsThroughItsPointsByArcLengthOpenOrLoopedAndFollowsItsParent()
	{
		// Evenly spaced points on a line: the open spline is that line, 3 long.
		CatmullRomSpline line = new CatmullRomSpline();
		for (int i = 0; i < 4; i++)
			line.Add(new Vector3(i, 0f, 0f));
		line.Build(false);
		Assert.Equal(3f, line.GetLength(), 3);
		Vector3 p, t;
		line.Evaluate(0.5f, out p, out t);
		Assert.True(Vector3.Distance(new Vector3(1.5f, 0f, 0f), p) < 0.001f);
		Assert.True(Vector3.Distance(Vector3.right, t) < 0.001f);
		// Its ends run on straight: the start along the first span, the end at the last point.
		line.Evaluate(0f, out p, out t);
		Assert.True(Vector3.Distance(Vector3.right, t) < 0.001f);
		line.Evaluate(1f, out p, out t);
		Assert.True(Vector3.Distance(new Vector3(3f, 0f, 0f), p) < 0.001f);

		// Looped round a square's corners, kept relative to a turned parent: each corner a quarter of
		// the way round, and the parent carries the curve when it moves.
		Transform parent = new GameObject("Spline").transform;
		parent.position = new Vector3(10f, 0f, 0f);
		parent.rotation = Quaternion.Euler(0f, 90f, 0f);
		CatmullRomSpline loop = new CatmullRomSpline { _parent = parent };
		Vector3[] corners = { new Vector3(12f, 0f, 2f), new Vector3(12f, 0f, -2f), new Vector3(8f, 0f, -2f), new Vector3(8f, 0f, 2f) };
		foreach (Vector3 c in corners)
			loop.Add(c);
		loop.Build(true);
		Assert.True(loop.IsLooping());
		Assert.InRange(loop.GetLength(), 16f, 17.8f);
		Assert.Equal(loop.GetLength() / 4f, loop.GetSegmentLength(2), 3);
		for (int i = 0; i < 4; i++)
		{
			loop.Evaluate(i / 4f, out p, out t);
			Assert.True(Vector3.Distance(corners[i], p) < 0.01f);
		}
		parent.position += Vector3.up;
		loop.Evaluate(0.5f, out p, out t);
		Assert.True(Vector3.Distance(corners[2] + Vector3.up, p) < 0.01f);
	}

	[Fact]
	public void QuadraticBezierCurveMeasuresItsSegmentsAndEvaluatesByArcLength()
	{
		// A straight segment 4 long, then an arch of the parabola through (4, 0), (5, 1) and (6, 0).
		QuadraticBezierCurve curve = new QuadraticBezierCurve();
		curve.AddSegment(Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(4f, 0f, 0f));
		curve.AddSegment(new Vector3(4f, 0f, 0f), new Vector3(5f, 2f, 0f), new Vector3(6f, 0f, 0f));
		Assert.Equal(4f, curve.GetSegmentLength(0), 4);
		// The arch's length in closed form: (sqrt 20 + ln(2 + sqrt 5)) / 2.
		Assert.Equal((Mathf.Sqrt(20f) + Mathf.Log(2f + Mathf.Sqrt(5f))) / 2f, curve.GetSegmentLength(1), 3);
		Assert.Equal(curve.GetSegmentLength(0) + curve.GetSegmentLength(1), curve.GetLength(), 4);

		Vector3 p, t;
		curve.Evaluate(2f / curve.GetLength(), out p, out t);
		Assert.True(Vector3.Distance(new Vector3(2f, 0f, 0f), p) < 0.001f);
		Assert.True(Vector3.Distance(Vector3.right, t) < 0.001f);
		curve.Evaluate((4f + curve.GetSegmentLength(1) / 2f) / curve.GetLength(), out p, out t);
		Assert.True(Vector3.Distance(new Vector3(5f, 1f, 0f), p) < 0.001f);
		Assert.True(Vector3.Distance(Vector3.right, t) < 0.001f);
		curve.Evaluate(1f, out p, out t);
		Assert.True(Vector3.Distance(new Vector3(6f, 0f, 0f), p) < 0.001f);

		// A curve with no segments gives the origin and reports it.
		new QuadraticBezierCurve().Evaluate(0.5f, out p, out t);
		Assert.Equal(Vector3.zero, p);
	}

	[Fact]
	public void RollingCharacterWalksSwingingItsLegsJumpsRollsDownhillAndF5PutsItBack()
	{
		Do("load Prototype", "run 30");
		Transform player = Find<Player>().transform, leg = Find<Transform>("Leg1");
		Vector3 start = player.position;
		Quaternion still = leg.localRotation;
		Do("run 10");
		Assert.Equal(still, leg.localRotation);

		Do("hold D", "run 30", "release D");
		Assert.True(player.position.x > start.x + 1f);
		Do("hold W", "run 30");
		Quaternion swing = leg.localRotation;
		Do("run 10");
		Assert.NotEqual(swing, leg.localRotation);
		Do("run 20", "release W");
		Assert.True(player.position.z > start.z + 3f);

		Do("run 30");
		float y = player.position.y;
		Do("press Space", "run 5");
		Assert.True(player.position.y > y + 1f);
		Do("run 60");

		// Rolling, legs tucked away, it gathers speed down the slope.
		float z = player.position.z;
		Do("hold LeftShift", "run 60");
		Assert.False(leg.gameObject.active);
		Assert.True(player.position.z > z + 15f);
		Do("release LeftShift", "press F5");
		Assert.True(Vector3.Distance(start, player.position) < 0.5f);
	}
}
