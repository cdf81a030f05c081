// Placeholder scenes: 02_Fire_01, 03_Water, 04_Night and 05_Forest. The start is at the origin, the mother
// faces +z (W walks north, A west, D east, S south).
using UnityEngine;

public static partial class Scenes
{
	// North: the bird's ACTIVATE zone, then cover, with the DEACTIVATE zone west of the cover; south a push
	// zone (pushes back north); east the log-crash exit.
	static void Fire()
	{
		Level(Vector3.zero);
		Zone("PushZone", new Vector3(0f, 1f, -7f), new Vector3(8f, 2f, 4f)).AddComponent<PushTrigger>().transform.forward = Vector3.forward;
		Transform route = Route("BirdRoute", new Vector3(0f, 1f, 25f), 15f);
		MakeBird(route.position, route);
		BirdZone("BirdActivate", new Vector3(0f, 1f, 7f), new Vector3(10f, 2f, 4f), BirdTrigger.TriggerType.ACTIVATE)._activateSpline = route;
		Cover("Cover", new Vector3(0f, 1f, 13f), new Vector3(16f, 2f, 14f));
		BirdZone("BirdDeactivate", new Vector3(-10f, 1f, 13f), new Vector3(4f, 2f, 14f), BirdTrigger.TriggerType.DEACTIVATE);

		LevelTrigger exit = Exit("LogCrashExit", new Vector3(12f, 1f, 0f), "03_Water");
		exit._type = LevelTrigger.Type.LOG_CRASH;
		Transform log = Obj("Log", new Vector3(16f, 0f, 0f)).transform;
		exit._animation = Anims(log.gameObject, Anim("log_fall", 3f));
		exit._animationSound = Clip("log_crash", 6f);
		ParticleSystem dust = Obj("LogDust", log.position, log).AddComponent<ParticleSystem>();
		dust.loop = false;
		exit._particles = new[] { dust };
		exit._logCamPos = Mark("LogCamera", new Vector3(8f, 3f, -8f), log.position);
		exit._logKidsPos = new[] {
			Mark("LogCub1", new Vector3(11f, 0f, -2f), log.position), Mark("LogCub2", new Vector3(11f, 0f, 0f), log.position),
			Mark("LogCub3", new Vector3(11f, 0f, 2f), log.position) };
	}

	// The river runs west to east at z = 21 (its waves sweep z 6..36); the wave trigger south, the exit west.
	static void Water()
	{
		Level(Vector3.zero);
		Transform river = Obj("River", new Vector3(0f, 0f, 21f)).transform;
		Transform spline = Obj("RiverSpline", river.position, river).transform;
		spline.gameObject.AddComponent<WaveSplineDebug>();
		for (int i = 0; i < 4; i++)
			Obj("P" + i, new Vector3(-50f + 100f * i / 3f, 0f, 21f), spline);
		RiverWave wave = Obj("Wave", river.position, river).AddComponent<RiverWave>();
		wave._splineHolder = spline;
		wave._hitBox = Obj("WaveHitBox", river.position, wave.transform).transform;
		wave._waves = new[] { Obj("WaveCrest1", river.position, river).transform, Obj("WaveCrest2", river.position, river).transform };
		wave._sound = Clip("wave_loop", 4f);
		wave._kill = Clip("wave_kill");
		Zone("WaveTrigger", new Vector3(0f, 1f, -5f), new Vector3(30f, 2f, 3f)).AddComponent<WaveTrigger>()._wavesParent = river;

		// The surface takes its noise map through the material (shader level 30).
		GameObject water = Obj("Water", river.position, river);
		water.AddComponent<Renderer>().sharedMaterial = new Material();
		water.AddComponent<WaterGeneration>();

		Exit("Exit", new Vector3(-12f, 1f, 0f), "04_Night");
	}

	// Night: the light follows the mother; the exit east.
	static void Night()
	{
		PlayerPhysics mother = Level(Vector3.zero);
		mother._nightLevel = true;
		GameObject light = Obj("PlayerLight", mother.transform.position + Vector3.up);
		light.AddComponent<Light>().range = 5f;
		light.AddComponent<PlayerLight>()._player = mother;
		Exit("Exit", new Vector3(8f, 1f, 0f), "05_Forest");
	}

	// The bird hunts the mother from the HUNT_PLAYER zone north; then the credits scene and the ending
	// scene (the bird flies off with her) lead back to Menu_00.
	static void Ending()
	{
		Level(Vector3.zero);
		Transform route = Route("BirdRoute", new Vector3(0f, 1f, 25f), 15f);
		Bird bird = MakeBird(route.position, route);
		bird._endDiveTowards = Obj("BirdDiveFrom", new Vector3(0f, 0f, 40f)).transform;
		bird._endingSpline = Route("BirdEndingRoute", new Vector3(0f, 20f, 40f), 30f);
		bird._kidPositions = new[] { Mark("KidMark1", new Vector3(-3f, 0f, -6f)), Mark("KidMark2", new Vector3(0f, 0f, -7f)),
			Mark("KidMark3", new Vector3(3f, 0f, -6f)) };
		BirdZone("BirdHunt", new Vector3(0f, 1f, 7f), new Vector3(10f, 2f, 4f), BirdTrigger.TriggerType.HUNT_PLAYER);

		CameraScene credits = new CameraScene();
		credits._point1 = Mark("CreditsCam1", new Vector3(-10f, 4f, -10f), Vector3.zero);
		credits._point2 = Mark("CreditsCam2", new Vector3(10f, 4f, -10f), Vector3.zero);
		credits._cubStarts = new[] { Mark("CubStart1", new Vector3(-4f, 0f, -3f)), Mark("CubStart2", new Vector3(-4f, 0f, -1f)),
			Mark("CubStart3", new Vector3(-4f, 0f, 1f)) };
		credits._cubEnds = new[] { Mark("CubEnd1", new Vector3(4f, 0f, -3f)), Mark("CubEnd2", new Vector3(4f, 0f, -1f)),
			Mark("CubEnd3", new Vector3(4f, 0f, 1f)) };
		credits._font = new Font();
		credits._time = 6f;
		credits._containers = new[] { new CreditsContainer { _bg = Tex("credits_bg", 64, 64), _words = "A Placeholder Game Team", _wordColors = Colors(4) } };
		credits._musicClip = Clip("credits_music", 30f);
		CameraScene end = new CameraScene();
		end._point1 = Mark("EndCam1", new Vector3(0f, 10f, 0f), bird._endingSpline.position);
		end._point2 = Mark("EndCam2", new Vector3(0f, 20f, 0f), bird._endingSpline.position);
		end._font = credits._font;
		end._time = 8f;
		end._containers = new CreditsContainer[0];
		end._endGame = true;
		bird._scenes = new[] { credits, end };
	}

	// A trigger zone on Ignore Raycast, so that the ground and sight rays pass through it.
	static GameObject Zone(string name, Vector3 position, Vector3 size)
	{
		GameObject go = Obj(name, position, null, null, "Ignore Raycast");
		Box(go, size, true);
		return go;
	}

	static BirdTrigger BirdZone(string name, Vector3 position, Vector3 size, BirdTrigger.TriggerType type)
	{
		BirdTrigger t = Zone(name, position, size).AddComponent<BirdTrigger>();
		t._type = type;
		return t;
	}

	// Hide cover: a trigger volume on layer Hide.
	static GameObject Cover(string name, Vector3 position, Vector3 size)
	{
		GameObject go = Obj(name, position, null, null, "Hide");
		Box(go, size, true);
		return go;
	}

	// A level exit (NORMAL) to the next level.
	static LevelTrigger Exit(string name, Vector3 position, string level)
	{
		LevelTrigger t = Zone(name, position, new Vector3(10f, 4f, 10f)).AddComponent<LevelTrigger>();
		t._loadLevel = level;
		return t;
	}

	// A marker transform, optionally looking at a point.
	static Transform Mark(string name, Vector3 position)
	{
		return Obj(name, position).transform;
	}

	static Transform Mark(string name, Vector3 position, Vector3 lookAt)
	{
		Transform t = Mark(name, position);
		t.LookAt(lookAt);
		return t;
	}

	// A spline holder (BirdSplineDebug) with four points on a circle around it, in flight order.
	static Transform Route(string name, Vector3 center, float radius)
	{
		Transform t = Obj(name, center).transform;
		t.gameObject.AddComponent<BirdSplineDebug>();
		for (int i = 0; i < 4; i++)
			Obj("P" + i, center + Quaternion.Euler(0f, 90f * i, 0f) * Vector3.forward * radius, t);
		return t;
	}

	// The bird, inactive until a trigger wakes it: shadow projector, feathers, the rig with the claw, its
	// clips (GrabPrey on pick_up) and the relay of their events, and its sounds.
	static Bird MakeBird(Vector3 position, Transform route)
	{
		GameObject go = Obj("Bird", position);
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.isKinematic = true;
		body.useGravity = false;
		Bird bird = go.AddComponent<Bird>();
		bird._active = false;
		bird._startSpline = route;
		bird._groundParticlePrefab = Effect("bird_dust");
		Obj("BirdShadow", position + Vector3.up * 20f, go.transform).AddComponent<Projector>().farClipPlane = 40f;
		Obj("Feathers", position, go.transform).AddComponent<ParticleSystem>();
		GameObject graphics = Obj("_graphics", position, go.transform);
		Anims(graphics, Anim("fall", 2.5f), Anim("pick_up", 2f, 0.19f, "GrabPrey"), Anim("miss", 1.5f), Anim("fall_loop", 1f));
		graphics.AddComponent<BirdAnimationCallbackRelay>()._bird = bird;
		Transform bone = Bone("root_Bird", graphics.transform, Vector3.zero);
		foreach (string b in new[] { "Bird_Hips", "Bird_Spine", "Bird_LeftUpLeg", "Bird_LeftLeg", "Bird_LeftFoot", "Bird_LeftToeBase" })
			bone = Bone(b, bone, new Vector3(0f, -0.2f, 0f));
		bird._flyingSound = Clip("bird_flying", 4f);
		bird._diveSound = Clip("bird_dive");
		bird._catchSound = Clip("bird_catch");
		bird._endingSound = Clip("bird_ending");
		bird._missSound = Clip("bird_miss");
		bird._deathAmbianceSound = Clip("bird_death_ambiance");
		bird._filterSound = Clip("bird_filter", 4f);
		bird._shriekSounds = Clips("bird_shriek", 2);
		return bird;
	}
}
