// Placeholder scenes: the parts every level holds (ground, managers, the family, nav nodes, the camera).
using UnityEngine;

public static partial class Scenes
{
	// The badger rig's animations; locomotion clips carry the footstep events, pick-up and bash theirs.
	static readonly string[] BadgerClips = {
		"idle_01", "idle_02", "idle_03", "idle_04", "idle_05", "idle_06", "idle_07", "idle_08",
		"sneak_idle", "bark", "limp", "apple_picked", "eat_apple", "eat_fox", "kid_jump",
		"sleep_01", "sleep_02", "sleep_03", "turn180_left", "turn180_right", "birdy_nam_nam",
		"water_shake", "water_shake_head", "knocked_down", "kill_frog", "kill_fox",
		"look_r_01", "look_r_02", "look_r_03", "look_r_04", "look_l_01", "look_l_02", "look_l_03", "look_l_04",
		"look_up_01", "look_up_02" };

	// Builds the common level and returns the mother.
	public static PlayerPhysics Level(Vector3 start)
	{
		Managers();
		Ground(start);
		PlayerPhysics mother = Mother(start);
		for (int i = 0; i < 3; i++)
			Cub(mother, i + 1, start + new Vector3(1.5f * (i - 1), 0f, -2f + Mathf.Abs(i - 1) * 0.5f), 0.3f - 0.1f * i);
		for (int x = -1; x <= 1; x++)
			for (int z = -1; z <= 1; z++)
				Node(start + new Vector3(x * 10f, 1f, z * 10f));
		LinkNodes();
		LevelCamera(mother);
		return mother;
	}

	// A large flat box on layer Terrain with its top at y = 0, themed for foot effects.
	public static GameObject Ground(Vector3 center)
	{
		GameObject go = Obj("Ground", new Vector3(center.x, -1f, center.z), null, null, "Terrain");
		Box(go, new Vector3(400f, 2f, 400f), false);
		go.AddComponent<GroundTheme>()._effectPrefab = Effect("foot_dust");
		return go;
	}

	// A child transform at a local position, unrotated and unscaled against its parent.
	public static Transform Bone(string name, Transform parent, Vector3 local)
	{
		Transform t = Obj(name, parent.position, parent).transform;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		t.localPosition = local;
		return t;
	}

	// A badger of the family: sphere body on Ignore Raycast, tagged Player, with the rig the scripts find
	// (_graphics/_animation/badger_Root/... down to _mouth, the badger renderer, four feet), its clips and
	// the relay of their events, and footstep sound families.
	public static T Badger<T>(string name, Vector3 position, float scale) where T : GrytMovement
	{
		GameObject go = Obj(name, position, null, "Player", "Ignore Raycast");
		go.transform.localScale = Vector3.one * scale;
		Sphere(go, 0.5f, false);
		T badger = go.AddComponent<T>();
		Transform graphics = Bone("_graphics", go.transform, Vector3.zero);
		// GrytMovement turns _graphics to look down the ground normal with its up along the heading;
		// the rig under it stands upright with z ahead.
		Transform anim = Bone("_animation", graphics, Vector3.zero);
		anim.localEulerAngles = new Vector3(-90f, 0f, 0f);
		BadgerAnims(anim.gameObject);
		anim.gameObject.AddComponent<BadgerAnimationCallbackRelay>()._soundSource = badger;
		Transform root = Bone("badger_Root", anim, Vector3.zero);
		Bone("badger", root, Vector3.zero).gameObject.AddComponent<Renderer>().sharedMaterial = new Material();
		Transform bone = Bone("badger_Hips", root, new Vector3(0f, 0f, -0.2f));
		foreach (string b in new[] { "badger_Spine", "badger_Spine1", "badger_Spine2", "badger_Neck", "badger_Head", "badger_Jaw", "_mouth" })
			bone = Bone(b, bone, new Vector3(0f, 0f, 0.15f));
		badger._feetTransforms = new[] {
			Bone("foot_fl", root, new Vector3(-0.2f, -0.45f, 0.3f)), Bone("foot_fr", root, new Vector3(0.2f, -0.45f, 0.3f)),
			Bone("foot_bl", root, new Vector3(-0.2f, -0.45f, -0.3f)), Bone("foot_br", root, new Vector3(0.2f, -0.45f, -0.3f)) };
		badger._soundFamilies = System.Array.ConvertAll((SoundFamily.FamilyType[])System.Enum.GetValues(typeof(SoundFamily.FamilyType)),
			t => new SoundFamily { _type = t, _clips = Clips(name.ToLower() + "_" + t.ToString().ToLower(), 2) });
		return badger;
	}

	// Every clip the badger scripts ask for; the first (idle_01) is the default.
	static Animation BadgerAnims(GameObject go)
	{
		Animation a = Anims(go, BadgerClips);
		foreach (string side in new[] { "", "_left", "_right" })
		{
			a.AddClip(Anim("walk" + side, 1f, 0.25f, "WalkFront", 0.75f, "WalkBack"), "walk" + side);
			a.AddClip(Anim("run" + side, 1f, 0.25f, "RunFront", 0.75f, "RunBack"), "run" + side);
			a.AddClip(Anim("sneak" + side, 1f, 0.5f, "Sneak"), "sneak" + side);
		}
		a.AddClip(Anim("pick_up_apple", 1f, 0.5f, "PickUp"), "pick_up_apple");
		a.AddClip(Anim("bash", 1f, 0.3f, "Bash"), "bash");
		return a;
	}

	// The mother: a badger with her sounds (one container per type), effects and the cubs' materials.
	public static PlayerPhysics Mother(Vector3 position)
	{
		PlayerPhysics mother = Badger<PlayerPhysics>("Mother", position + Vector3.up * 0.5f, 1f);
		mother._playerSounds = System.Array.ConvertAll((PlayerSoundContainer.PlayerSoundType[])System.Enum.GetValues(typeof(PlayerSoundContainer.PlayerSoundType)),
			t => new PlayerSoundContainer { _type = t, _clips = Clips("mother_" + t.ToString().ToLower(), 2) });
		mother._bashEffect = Effect("bash_effect");
		mother._waveEffect = Effect("wave_effect");
		mother._fireEffect = Effect("fire_effect");
		mother._limpCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0.3f), new Keyframe(1f, 1f));
		mother._childMaterials = new[] { new Material(), new Material(), new Material() };
		mother._deactivateOnDeaths = new GameObject[0];
		// The body the cubs and animals bump into.
		Sphere(Obj("_collision", mother.transform.position, mother.transform, "Player", "Ignore Raycast"), 0.5f, false);
		return mother;
	}

	// A cub that follows the mother; it registers with her in its Start. sizeMod is its start size (0..1).
	public static PlayerChild Cub(PlayerPhysics mother, int number, Vector3 position, float sizeMod)
	{
		PlayerChild cub = Badger<PlayerChild>("Cub" + number, position + Vector3.up * 0.5f, 0.5f);
		cub._player = mother;
		cub._sizeMod = sizeMod;
		cub._childSounds = System.Array.ConvertAll((ChildSoundContainer.ChildSoundType[])System.Enum.GetValues(typeof(ChildSoundContainer.ChildSoundType)),
			t => new ChildSoundContainer { _type = t, _clips = Clips("cub_" + t.ToString().ToLower(), 2) });
		cub._waveEffect = mother._waveEffect;
		cub._fireEffect = mother._fireEffect;
		return cub;
	}

	// A nav node (tag Node); LinkNodes gives it its neighbours.
	public static NavNode Node(Vector3 position)
	{
		return Obj("Node", position, null, "Node").AddComponent<NavNode>();
	}

	// Links the scene's nodes as the editor does: pairs within their radii with a clear line between them.
	// Call again after adding nodes or obstacles.
	public static void LinkNodes()
	{
		int mask = ~(1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("Foliage") | 1 << LayerMask.NameToLayer("Safe")
			| 1 << LayerMask.NameToLayer("Hide") | 1 << LayerMask.NameToLayer("HideSlow"));
		GameObject[] nodes = GameObject.FindGameObjectsWithTag("Node");
		foreach (GameObject a in nodes)
			foreach (GameObject b in nodes)
			{
				NavNode n = a.GetComponent<NavNode>(), m = b.GetComponent<NavNode>();
				if (n == m)
					continue;
				if (!n.IsException(m) && !m.IsException(n) && Vector3.Distance(a.transform.position, b.transform.position) <= n.GetRadius + m.GetRadius
					&& !Physics.Linecast(a.transform.position, b.transform.position, mask))
					n.AddNeighbour(m);
				else
					n.RemoveNeighbour(m);
			}
	}

	// The level camera: orbits the mother, holds the pause menu and the settings menus (all pausing the
	// game, so the pause count stays paired when they hand over) and the camera particles.
	public static GameObject LevelCamera(PlayerPhysics mother)
	{
		GameObject go = Obj("Main Camera", mother.transform.position + new Vector3(0f, 2f, -6f), null, "MainCamera");
		go.AddComponent<Camera>();
		go.AddComponent<MouseCamera>();
		Menu<PauseMenu>(go, false);
		SettingsMenus(go);
		foreach (MenuBase menu in go.GetComponents<MenuBase>())
			menu._pauseGame = true;
		GameObject particles = Obj("CameraParticles", go.transform.position, go.transform);
		particles.AddComponent<ParticleSystem>();
		particles.AddComponent<CameraParticles>();
		return go;
	}
}
