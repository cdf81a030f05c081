// Placeholder scenes: 01_Forest and the Prototype.
using UnityEngine;

public static partial class Scenes
{
	// 01_Forest: the family at the origin facing north (+z, W). Food lies by the cubs; the fruit tree and
	// the buried food are west, far enough that the cubs, grazing round her, do not smell them (12). The fox
	// walks east, the mole south and the frog south-east, each woken by a trigger inside cover (the Bush
	// east, the Grass south). The zones of job 24 line z = 18; the path north goes round a rock to the exit.
	static void Forest()
	{
		PlayerPhysics mother = Level(Vector3.zero);
		Transform eat = Effect("eat_crumbs"), finish = Effect("eat_finish");

		// Food: on the ground (the cubs find it at once), hanging from a tree, buried.
		FoodItem("Food", new Vector3(3f, 0.5f, -3f), Food.FoodType.FOREST_LARGE, null, eat, finish);
		GameObject tree = Obj("Tree", new Vector3(-18f, 2f, 0f));
		Box(tree, new Vector3(1f, 4f, 1f), false);
		tree.AddComponent<TreeHangingFruit>();
		for (int i = 0; i < 2; i++)
		{
			Food fruit = FoodItem("Fruit" + (i + 1), new Vector3(-18f, 2.6f, i == 0 ? 1.2f : -1.2f), Food.FoodType.HANGING, tree.transform, eat, finish);
			fruit._releaseSound = Clip("fruit_release");
			fruit._collisionSound = Clip("fruit_land");
			fruit._fallPrefab = Effect("fruit_fall");
		}
		FoodItem("BuriedFood", new Vector3(-18f, 0.1f, -8f), Food.FoodType.BURRIED, null, eat, finish)._pullParticlePrefab = Effect("dirt");
		// The way to the buried food makes the cubs hungry fifty times as fast, for the starving of job 10.
		Zone<HungerTrigger>("HungerTrigger", new Vector3(-11f, 1.5f, -8f), new Vector3(4f, 3f, 4f))._hungerMod = 50f;

		// A rock across the path north, for the cubs to find their way round by the nav nodes.
		Box(Obj("Rock", new Vector3(0f, 1.5f, 14f)), new Vector3(6f, 3f, 1f), false);

		// Cover and safety.
		Volume("Bush", new Vector3(14f, 1f, -9.5f), new Vector3(4f, 2f, 3f), "Hide");
		Volume("Grass", new Vector3(-3f, 1f, -20.5f), new Vector3(8f, 2f, 3f), "HideSlow");
		Volume("SafeZone", new Vector3(14f, 1.5f, 18f), new Vector3(4f, 3f, 4f), "Safe");

		// The animals, each woken by a trigger in the cover beside its path.
		Fox fox = Creature<Fox>("Fox", Path("FoxPath", 0f, new Vector3(14f, 0f, 0f), new Vector3(19f, 0f, 1f), new Vector3(22f, 0f, -3f), new Vector3(20f, 0f, -7f), new Vector3(15f, 0f, -7f), new Vector3(12f, 0f, -4f)),
			Exits("FoxExit", new Vector3(32f, 1f, -2f), new Vector3(22f, 1f, 20f)), "fox_idle", "killed", "turn90_left", "turn90_right", "turn180_left", "turn180_right", "sneak", "sneak_left", "sneak_right");
		fox._path._values[1] = new NodeValue { _delay = 2f, _behaviour = Animal.WaitBehaviour.LOOK_LEFT };
		fox._path._values[3] = new NodeValue { _delay = 5f, _behaviour = Animal.WaitBehaviour.RIGHT_CIRCLE };
		fox.GetComponent<Food>()._type = Food.FoodType.ALIVE_LARGE;
		fox.gameObject.AddComponent<PlayLoopingSound>()._clip = Clip("fox_pant_loop", 2f);
		Zone<AnimalTrigger>("FoxTrigger", new Vector3(14f, 1f, -9.5f), new Vector3(1f, 2f, 1f))._animal = fox;
		Mole mole = Creature<Mole>("Mole", Path("MolePath", 1.5f, new Vector3(0f, 0f, -11f), new Vector3(-5f, 0f, -10f), new Vector3(-8f, 0f, -14f), new Vector3(-6f, 0f, -18f), new Vector3(-1f, 0f, -18f), new Vector3(2f, 0f, -15f)),
			Exits("MoleExit", new Vector3(-18f, 1f, -24f), new Vector3(18f, 1f, -24f)), "idle_01");
		// Carried crosswise, so that dropped it lies flat (the box Mole.Kill gives it is 2.25 long).
		mole.GetComponent<Food>()._rotation = new Vector3(0f, 90f, 0f);
		Zone<AnimalTrigger>("MoleTrigger", new Vector3(-5f, 1f, -20.5f), new Vector3(1f, 2f, 1f))._animal = mole;
		Zone<AnimalTrigger>("FrogTrigger", new Vector3(-1f, 1f, -20.5f), new Vector3(1f, 2f, 1f))._frog = FrogOnPath();
		foreach (Vector3 p in new[] { new Vector3(30f, 1f, 0f), new Vector3(20f, 1f, 20f), new Vector3(20f, 1f, -20f), new Vector3(0f, 1f, -25f), new Vector3(-20f, 1f, -10f), new Vector3(0f, 1f, 20f), new Vector3(0f, 1f, 30f) })
			Node(p);

		// The zones of job 24 along z = 18, west and east of the path north.
		Zone<FoodTrigger>("FoodTrigger", new Vector3(-8f, 1.5f, 18f), new Vector3(4f, 3f, 4f))._search = false;
		Zone<IdleTrigger>("IdleTrigger", new Vector3(-14f, 1.5f, 18f), new Vector3(4f, 3f, 4f))._canIdle = false;
		Zone<HomeTrigger>("HomeTrigger", new Vector3(-20f, 1.5f, 18f), new Vector3(4f, 3f, 4f));
		Zone<SafeTrigger>("SafeTrigger", new Vector3(8f, 1.5f, 18f), new Vector3(4f, 3f, 4f));
		Zone<PushTrigger>("PushTrigger", new Vector3(20f, 1.5f, 18f), new Vector3(4f, 3f, 4f)).transform.forward = Vector3.right;
		Zone<ParticleTrigger>("ParticleTrigger", new Vector3(26f, 1.5f, 18f), new Vector3(4f, 3f, 4f));
		TutorialTrigger tutorial = Zone<TutorialTrigger>("TutorialTrigger", new Vector3(0f, 1.5f, 0f), new Vector3(6f, 3f, 6f));
		tutorial._tutorial = new Tutorial { _texture = Tex("tutorial_move", 256, 128), _time = 5f };
		tutorial._sound = Clip("tutorial_sound");
		PortalTrigger portal = Zone<PortalTrigger>("PortalTrigger", new Vector3(0f, 1.5f, 21f), new Vector3(6f, 3f, 2f));
		portal._portal = Obj("Portal", new Vector3(0f, 2f, 23f)).AddComponent<OcclusionPortal>();
		portal._open = false;

		// Music starts at the start and stops on the way out; the stream's sound rises inside its area (the
		// fox carries a looping sound).
		Zone<MusicTrigger>("MusicTrigger", new Vector3(0f, 1.5f, 0f), new Vector3(6f, 3f, 6f))._tracks = new[] { new Track { _clip = Clip("forest_music", 120f), _fadeIn = 2f, _fadeOut = 2f } };
		Zone<MusicTrigger>("MusicStop", new Vector3(0f, 1.5f, 26f), new Vector3(6f, 3f, 2f))._tracks = new Track[0];
		// A diamond: Area counts edge crossings from its bounding box corner, which must not be a corner of it.
		GameObject stream = Obj("Stream", new Vector3(12f, 0f, 30f));
		stream.AddComponent<Area>()._points = new[] { new Vector3(6f, 0f, 0f), new Vector3(0f, 0f, 6f), new Vector3(-6f, 0f, 0f), new Vector3(0f, 0f, -6f) };
		AudioAdditive additive = stream.AddComponent<AudioAdditive>();
		additive._clip = Clip("stream_loop", 10f);
		additive._fadeDistance = 3f;

		// Wind: a trigger that fades to a storm, and a plant of two joints beside the start.
		WindTrigger wind = Zone<WindTrigger>("WindTrigger", new Vector3(-10f, 1.5f, 26f), new Vector3(4f, 3f, 4f));
		wind.transform.forward = Vector3.right;
		wind._settings = new Wind.Settings { _masterStrength = 4f, _masterSpeed = 2f };
		GameObject plant = Obj("Plant", new Vector3(-3f, 0f, 3f));
		Transform stem = Bone("Stem", plant.transform, Vector3.zero), top = Bone("StemTop", stem, Vector3.up), tip = Bone("StemTip", top, Vector3.up);
		WindAffected bend = plant.AddComponent<WindAffected>();
		bend._joints = new[] { new WindAffected.WindAffectedJoint { _transform0 = stem, _transform1 = top }, new WindAffected.WindAffectedJoint { _transform0 = top, _transform1 = tip } };
		bend._masterFlexibility = 100f;

		// Visual helpers beside the start.
		GameObject billboard = Obj("Billboard", new Vector3(3f, 1f, 3f));
		billboard.AddComponent<Renderer>().sharedMaterial = new Material();
		billboard.AddComponent<Billboard>()._lockY = true;
		GameObject flowers = Obj("Flowers", new Vector3(-3f, 0f, -5f));
		Anims(flowers, "sway");
		flowers.AddComponent<AnimationOffset>()._animationOffset = 0.5f;
		GameObject fireflies = Obj("Fireflies", new Vector3(5f, 1f, -6f));
		fireflies.AddComponent<ParticleSystem>();
		fireflies.AddComponent<ParticleSystemOffset>()._particleSystemOffset = 0.5f;
		GameObject sparkle = Obj("Sparkle", new Vector3(-5f, 1f, -2f));
		sparkle.AddComponent<ParticleSystem>().loop = false;
		sparkle.AddComponent<ParticleDestroyer>();
		GameObject pond = Obj("Pond", new Vector3(6f, 0f, 4f));
		pond.AddComponent<Renderer>().sharedMaterial = new Material { name = "pond_editor" };
		pond.AddComponent<RuntimeShaderReplacement>()._runTimeMaterial = new Material { name = "pond_runtime" };

		// The exit north: the mother with every cub that is not starving inside loads the next level.
		LevelTrigger exit = Zone<LevelTrigger>("Exit", new Vector3(0f, 1.5f, 32f), new Vector3(10f, 3f, 6f));
		exit._loadLevel = "02_Fire_01";
		exit._type = LevelTrigger.Type.NORMAL;
		LinkNodes();
	}

	// A trigger volume with its behaviour, on Ignore Raycast so that the scripts' rays pass through it.
	static T Zone<T>(string name, Vector3 position, Vector3 size) where T : Component
	{
		GameObject go = Obj(name, position, null, null, "Ignore Raycast");
		Box(go, size, true);
		return go.AddComponent<T>();
	}

	// Cover or a safe zone: a trigger volume on the layer the scripts look for from above.
	static GameObject Volume(string name, Vector3 position, Vector3 size, string layer)
	{
		GameObject go = Obj(name, position, null, null, layer);
		Box(go, size, true);
		return go;
	}

	// Food on Ignore Raycast (the food masks), tagged Food, with a rigid body (kinematic while it hangs or
	// is buried) and its sounds and effects.
	static Food FoodItem(string name, Vector3 position, Food.FoodType type, Transform parent, Transform eat, Transform finish)
	{
		GameObject go = Obj(name, position, parent, "Food", "Ignore Raycast");
		Sphere(go, 0.25f, false);
		go.AddComponent<Rigidbody>().isKinematic = type == Food.FoodType.HANGING || type == Food.FoodType.BURRIED;
		Food food = go.AddComponent<Food>();
		food._type = type;
		food._biteClips = Clips("food_bite", 2);
		food._eatSound = Clip("food_eat", 3f);
		food._eatParticlePrefab = eat;
		food._finishParticlePrefab = finish;
		return food;
	}

	// A looping path of nodes with the given wait (seconds) at each. Animal counts a node as reached once it
	// is passed along the heading, so corners must turn by well under 90 degrees.
	static AnimalPath Path(string name, float delay, params Vector3[] positions)
	{
		AnimalPath path = Obj(name, positions[0]).AddComponent<AnimalPath>();
		path._positions = positions;
		path._values = System.Array.ConvertAll(positions, p => new NodeValue { _delay = delay });
		return path;
	}

	static Transform[] Exits(string name, params Vector3[] positions)
	{
		return System.Array.ConvertAll(positions, p => Obj(name, p).transform);
	}

	// A wild animal (tag Animal, Ignore Raycast, sphere body) asleep until its trigger: _graphics/_animation
	// with walk and run groups and the given clips, the sight transform turned with it, sounds, and the
	// Food it becomes when caught.
	static T Creature<T>(string name, AnimalPath path, Transform[] exits, params string[] clips) where T : Animal
	{
		GameObject go = Obj(name, path._positions[0], null, "Animal", "Ignore Raycast");
		Sphere(go, 0.5f, false);
		T animal = go.AddComponent<T>();
		Transform anim = Bone("_animation", Bone("_graphics", go.transform, Vector3.zero), Vector3.zero);
		anim.localEulerAngles = new Vector3(-90f, 0f, 0f);
		Animation a = Anims(anim.gameObject, clips);
		foreach (string s in new[] { "walk", "walk_left", "walk_right", "run", "run_left", "run_right" })
			a.AddClip(Anim(s, 1f), s);
		animal._playerCollision = Bone("_playerCollision", anim, Vector3.zero);
		animal._path = path;
		animal._exitPoints = exits;
		animal._active = false;
		animal._soundFamilies = new SoundFamily[0];
		animal._feetTransforms = new Transform[0];
		animal._fleeClips = Clips(name.ToLower() + "_flee", 2);
		animal._scaredSound = Clip(name.ToLower() + "_scared");
		animal._caughtSound = Clip(name.ToLower() + "_caught");
		Food food = go.AddComponent<Food>();
		food._type = Food.FoodType.ALIVE;
		food._eatSound = Clip("food_eat", 3f);
		return animal;
	}

	// The frog: a trigger body, _graphics with idle and jump, the sight transform and two cheeks; it hops
	// a loop south-east of the start.
	static Frog FrogOnPath()
	{
		AnimalPath path = Path("FrogPath", 0f, new Vector3(4f, 0f, -14f), new Vector3(4f, 0f, -20f), new Vector3(10f, 0f, -20f), new Vector3(10f, 0f, -14f));
		GameObject go = Obj("Frog", path._positions[0], null, "Animal", "Ignore Raycast");
		Sphere(go, 0.3f, true);
		Frog frog = go.AddComponent<Frog>();
		Transform graphics = Bone("_graphics", go.transform, Vector3.zero);
		Anims(graphics.gameObject, Anim("idle", 2f), Anim("jump", 1.7f));
		Bone("_playerCollision", graphics, Vector3.zero);
		frog._cheeks = new[] { Bone("CheekLeft", graphics, new Vector3(-0.1f, 0.1f, 0.1f)), Bone("CheekRight", graphics, new Vector3(0.1f, 0.1f, 0.1f)) };
		frog._path = path;
		frog._exitPoints = Exits("FrogExit", new Vector3(22f, 0f, -16f), new Vector3(6f, 0f, -30f));
		frog._active = false;
		frog._jumpClip = Clip("frog_jump");
		frog._landClip = Clip("frog_land");
		frog._killClip = Clip("frog_kill");
		frog._escapeClip = Clip("frog_escape");
		frog._cheekClips = Clips("frog_croak", 2);
		go.AddComponent<Food>()._type = Food.FoodType.ALIVE;
		return frog;
	}

	// Prototype: a slope falling north (+z) onto flat ground, a fixed camera looking north and the rolling
	// character on the slope's top.
	static void Prototype()
	{
		Managers();
		Ground(Vector3.zero);
		GameObject slope = Obj("Slope", new Vector3(0f, 2.5f, 0f), null, null, "Terrain");
		slope.transform.rotation = Quaternion.Euler(15f, 0f, 0f);
		Box(slope, new Vector3(20f, 1f, 30f), false);
		GameObject cam = Obj("Main Camera", new Vector3(0f, 12f, -24f), null, "MainCamera");
		cam.AddComponent<Camera>();
		cam.transform.rotation = Quaternion.Euler(20f, 0f, 0f);

		GameObject go = Obj("Player", new Vector3(0f, 6.5f, -10f));
		CharacterController controller = go.AddComponent<CharacterController>();
		controller.radius = 0.5f;
		controller.height = 1f;
		Player player = go.AddComponent<Player>();
		Transform graphics = Bone("_graphics", go.transform, Vector3.zero);
		// Four legs under _graphics, which Player turns to look down with its up ahead (x to the side, y front
		// or back, z down).
		player._legs = new Transform[4];
		for (int i = 0; i < 4; i++)
			player._legs[i] = Bone("Leg" + (i + 1), graphics, new Vector3(i % 2 == 0 ? -0.25f : 0.25f, i < 2 ? 0.3f : -0.3f, 0.3f));
	}
}
