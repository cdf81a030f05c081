using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Jobs 7 to 13 in 01_Forest: the mother, calling the cubs, following and grazing, feeding, hunting, the fruit
// tree, footsteps and the family's sounds; then the rules they rest on (movement, hunger, darkness, food, nav).
public class FamilyTests : GameTest
{
	static PlayerPhysics Mother
	{
		get { return PlayerPhysics.Get; }
	}

	static List<PlayerChild> Cubs
	{
		get { return PlayerPhysics.Get.Children; }
	}

	static PlayerChild Cub(int n)
	{
		return Find<PlayerChild>("Cub" + n);
	}

	static Transform Mouth(Component badger)
	{
		return badger.transform.Find("_graphics/_animation/badger_Root/badger_Hips/badger_Spine/badger_Spine1/badger_Spine2/badger_Neck/badger_Head/badger_Jaw/_mouth");
	}

	// Sounds played whose clip name starts with the given one (each family has clips _1 and _2).
	static int Count(string clip)
	{
		return FrameDriver.Sounds.Count(s => s.Clip.StartsWith(clip));
	}

	// Runs frames until done holds, at most max of them; true if it came.
	static bool RunUntil(Func<bool> done, int max)
	{
		for (int i = 0; i < max && !done(); i++)
			Do("run 1");
		return done();
	}

	// Puts the mother where a walk would only have cost time.
	static void Place(float x, float z)
	{
		Mother.transform.position = new Vector3(x, 0.5f, z);
	}

	static void AssertMoving(Vector3 velocity, GrytMovement.MovementType type)
	{
		Assert.Equal(type, Mother.CurrentType);
		Assert.True(Vector3.Distance(velocity, Mother.Velocity) < 0.02f, "velocity " + Mother.Velocity + ", not " + velocity);
		Assert.Equal(0.5f, Mother.transform.position.y, 3);
	}

	[Fact]
	public void MotherMovesAlongTheCameraAtWalkSprintAndSneakSpeedsOnTheGroundHidesInCoverSlowedInTallGrassAndIsSafeInSafeZones()
	{
		// Cover and safety, with the camera behind her (S is south): she is put a few steps short of each.
		Do("load 01_Forest", "run 30");
		Assert.False(Mother.Hiding || Mother.Safe);
		Place(-3f, -17f);
		Do("hold S", "run 90");
		Assert.True(Mother.Hiding);
		AssertMoving(new Vector3(0f, 0f, -2.8f * 0.75f), GrytMovement.MovementType.WALKING);
		Place(14f, -6f);
		Do("run 90");
		Assert.True(Mother.Hiding);
		AssertMoving(new Vector3(0f, 0f, -2.8f), GrytMovement.MovementType.WALKING);
		Place(14f, 14f);
		Do("release S", "hold W", "run 90");
		Assert.True(Mother.Safe);
		Assert.False(Mother.Hiding);
		Do("release W", "run 31");

		// The mouse turns the camera (read in its fixed step: the input falls on a frame that has one); W then
		// walks her along its flattened forward, turning her, Shift sprints and Control sneaks that way.
		Do("mouse 0.8 0", "run 30");
		Vector3 forward = Mother.Cam.transform.forward;
		forward.y = 0f;
		forward.Normalize();
		Assert.True(Vector3.Angle(forward, Mother.GetDirection()) > 30f);
		Do("hold W", "run 60");
		AssertMoving(forward * 2.8f, GrytMovement.MovementType.WALKING);
		Assert.True(Vector3.Angle(forward, Mother.GetDirection()) < 5f);
		Do("hold LeftShift", "run 20");
		AssertMoving(forward * 7.5f, GrytMovement.MovementType.SPRINTING);
		Do("release LeftShift", "hold LeftControl", "run 20");
		AssertMoving(forward * 1f, GrytMovement.MovementType.SNEAKING);
	}

	[Fact]
	public void AClickWithNothingToBiteBarksAndTheCubsBarkBackOrCallsThemWhenOneIsFarAndTheyYelp()
	{
		// Cub3 has eaten the food by her first.
		Do("load 01_Forest", "run 270", "click 640 360");
		Assert.Equal(1, Count("mother_mouse_press"));
		Seconds(1.3f);
		Assert.Equal(3, Count("cub_bark"));

		// Put more than 40 from her cubs, she calls them and they yelp.
		Place(60f, 0f);
		Do("run 5", "click 640 360");
		Assert.Equal(1, Count("mother_mouse_press"));
		Assert.Equal(1, Count("mother_mouse_call"));
		Seconds(1.3f);
		Assert.Equal(3, Count("cub_yelp"));
		Assert.Equal(3, Count("cub_bark"));
	}

	[Fact]
	public void CubsTrailBehindTheWalkingMotherGrazeAndTurnRoundWhenSheStandsRunRoundTheRockByNavNodesAndFanOutAheadWhenSheCarriesFood()
	{
		// Once Cub3 has eaten the food by the start, she walks north: their places are behind her.
		Do("load 01_Forest");
		Assert.True(RunUntil(() => Cub(3).Size > 4.5f, 300));
		Do("hold W", "run 60");
		Assert.All(Cubs, c => Assert.True(c.AnchorPosition.z < 0f && c.transform.position.z < Mother.transform.position.z));

		// She stands: a cub grazes, its place turning round her, and one turns round.
		Do("release W");
		Vector3[] anchors = Cubs.Select(c => c.AnchorPosition).ToArray();
		Assert.True(RunUntil(() => Cubs.Any(c => c.IsGrazing() && Vector3.Angle(anchors[Cubs.IndexOf(c)], c.AnchorPosition) > 30f), 300));
		Assert.True(RunUntil(() => Count("cub_turn") > 0, 900));

		// North of the rock (put there): the straight way is blocked and they run round its ends by the nodes.
		Place(0f, 20f);
		float[] round = new float[3];
		float step = 0f;
		Vector3[] last = Cubs.Select(c => c.transform.position).ToArray();
		Assert.True(RunUntil(() =>
		{
			for (int i = 0; i < 3; i++)
			{
				Vector3 p = Cubs[i].transform.position;
				step = Mathf.Max(step, Vector3.Distance(p, last[i]));
				if (Mathf.Abs(p.z - 14f) < 0.6f)
					round[i] = Mathf.Max(round[i], Mathf.Abs(p.x));
				last[i] = p;
			}
			return Cubs.All(c => c.transform.position.z > 15f);
		}, 600));
		Assert.All(round, x => Assert.True(x > 3f));
		Assert.True(step < 0.2f);

		// With food in her mouth (dug up in front of her) their places are ahead, twice as far out, once she has
		// gone 8 from where she took it.
		Transform food = Find<Transform>("BuriedFood");
		food.position = Mother.transform.position + new Vector3(0f, -0.4f, 0.9f);
		Do("click 640 360", "run 70");
		Assert.True(Mother.HasFood);
		Do("hold D", "run 200");
		Assert.All(Cubs, c => Assert.True(c.AnchorPosition.x > 0f && c.AnchorPosition.magnitude > 4.5f));
	}

	[Fact]
	public void ACubWalksToFoodEatsItInThreeSecondsAndGrowsAStarvingOneSleepsUntilTheMotherDropsFoodAtItsMouth()
	{
		// Cub1 and Cub2 go past their hunger limit at once: fully desaturated, they sleep where they are.
		Do("load 01_Forest", "run 2");
		PlayerChild first = Cub(1), second = Cub(2), third = Cub(3);
		first.SetChildValues(first.Size, 2000f);
		second.SetChildValues(second.Size, 2000f);
		Do("run 2");
		Vector3 sleeps = second.transform.position;
		Assert.All(new[] { first, second }, c => Assert.Equal(PlayerChild.ChildState.STARVING, c.CurrentState));
		Assert.Equal(1f, Desaturation(second));
		Assert.True(Desaturation(third) < 0.01f);

		// Cub3 walks to the food beside them, picks it up and eats it over 3 s: it grows, its hunger resets.
		Transform food = Find<Transform>("Food");
		Assert.True(RunUntil(() => third.CurrentState == PlayerChild.ChildState.BITING, 60));
		Assert.True(Vector3.Distance(Mouth(third).position, food.position) < 1f);
		Assert.True(RunUntil(() => third.CurrentState == PlayerChild.ChildState.EATING, 90));
		Assert.Same(Mouth(third), food.parent);
		float scale = third.transform.localScale.x, start = Time.time;
		Assert.True(RunUntil(() => third.CurrentState == PlayerChild.ChildState.NORMAL, 240));
		Assert.Equal(3f, Time.time - start, 1);
		Assert.Null(Find<Food>("Food"));
		Assert.Equal(5f, third.Size, 3);
		Assert.True(third.transform.localScale.x > scale);
		Assert.True(third.TimeSinceFed < 0.1f);
		Assert.True(Count("mother_cub_fed") > 0);
		Assert.All(new[] { first, second }, c => Assert.Equal(PlayerChild.ChildState.STARVING, c.CurrentState));
		Assert.True(Vector3.Distance(sleeps, second.transform.position) < 0.01f);
		Assert.Contains(new[] { "sleep_01", "sleep_02", "sleep_03" }, second.transform.Find("_graphics/_animation").animation.IsPlaying);

		// She digs up food (put in front of her) and walks back past the sleepers. Dropped short of a mouth it lies
		// there: a starving cub does not take it, nor another cub while a starving one is nearest.
		Transform buried = Find<Transform>("BuriedFood");
		buried.position = Mother.transform.position + new Vector3(0f, -0.4f, 0.9f);
		Do("click 640 360", "run 70", "hold S");
		Assert.True(RunUntil(() => Vector3.Distance(buried.position, Mouth(first).position) < 1.5f, 60));
		Do("release S", "click 640 360", "run 60");
		Assert.Null(buried.parent);
		Assert.DoesNotContain(Cubs, c => c.CurrentFood == buried.GetComponent<Food>());

		// She takes it up again and drops it at Cub1's mouth: Cub1 eats it, Cub2 sleeps on.
		Do("click 640 360", "run 70", "hold S");
		Assert.True(RunUntil(() => Vector3.Distance(buried.position, Mouth(first).position) < 0.9f, 60));
		Do("release S", "click 640 360");
		Assert.Equal(PlayerChild.ChildState.BITING, first.CurrentState);
		Assert.True(RunUntil(() => first.CurrentState == PlayerChild.ChildState.NORMAL, 300));
		Assert.Equal(13f, first.Size, 3);
		Assert.Equal(PlayerChild.ChildState.STARVING, second.CurrentState);
	}

	static float Desaturation(PlayerChild cub)
	{
		return cub.transform.Find("_graphics/_animation/badger_Root/badger").renderer.material.GetFloat("_Lerp");
	}

	[Fact]
	public void AClickWithPreyInFrontPouncesTheMoleGoesIntoHerMouthTheFoxStaysAndAllTheCubsEatItTogether()
	{
		// The mole, asleep south of the start, a few steps ahead of her.
		Do("load 01_Forest", "run 30", "hold S", "run 160", "release S", "run 10", "click 640 360");
		Transform mole = Find<Transform>("Mole");
		Assert.Equal(1, Count("mother_attack"));
		Assert.True(RunUntil(() => mole.parent == Mouth(Mother), 60));
		Assert.Equal("Food", mole.tag);
		Assert.True(Played("mole_caught"));
		Assert.True(Mother.HasFood);

		// The fox, asleep east of the start: she sprints up to it and pounces along a curve.
		Do("load 01_Forest", "run 30", "hold LeftShift", "hold D", "run 100", "release D", "release LeftShift", "run 10", "click 640 360");
		Transform fox = Find<Transform>("Fox");
		float top = 0f;
		Assert.True(RunUntil(() =>
		{
			top = Mathf.Max(top, Mother.transform.position.y);
			return fox.tag == "Food";
		}, 60));
		Assert.True(top > 1.2f);
		Assert.True(Played("fox_caught"));
		Vector3 lies = fox.position;
		Assert.True(RunUntil(() => Cubs.All(c => c.CurrentState == PlayerChild.ChildState.EATING), 300));
		float[] sizes = Cubs.Select(c => c.Size).ToArray();
		Assert.True(Vector3.Distance(lies, fox.position) < 0.1f);
		Assert.True(RunUntil(() => Find<Fox>() == null && Find<Transform>("Fox") == null, 400));
		for (int i = 0; i < 3; i++)
			Assert.Equal(sizes[i] + 1f / 3f, Cubs[i].Size, 3);
	}

	[Fact]
	public void SprintingIntoTheFruitTreeBashesItItsFruitFallsLandsWithASoundAndIsEaten()
	{
		Do("load 01_Forest", "run 30", "hold A", "hold LeftShift");
		Assert.True(RunUntil(() => Count("mother_bash") > 0, 200));
		Do("release LeftShift", "release A");
		Assert.NotNull(Find<Transform>("bash_effect"));
		Transform[] fruit = { Find<Transform>("Fruit1"), Find<Transform>("Fruit2") };
		Assert.Equal(2, Count("fruit_release"));
		Assert.All(fruit, f => Assert.Null(f.parent));
		Assert.True(RunUntil(() => Count("fruit_land") == 2, 90));
		Assert.All(fruit, f => Assert.True(f.position.y < 0.5f));
		Assert.NotNull(Find<Transform>("fruit_fall"));

		// A cub comes after her, picks one up and eats it.
		PlayerChild eater = null;
		Assert.True(RunUntil(() => (eater = Cubs.FirstOrDefault(c => fruit.Any(f => f.parent == Mouth(c)))) != null, 300));
		float size = eater.Size;
		Assert.True(RunUntil(() => eater.CurrentState == PlayerChild.ChildState.NORMAL, 300));
		Assert.Equal(size + 1f, eater.Size, 3);
	}

	[Fact]
	public void FootstepsOfEachGaitNeverRepeatAClipRunningKicksUpDustAndTheCubsYelpAndWhimperAsTheirStateSays()
	{
		// Cub3 yelps while it goes for the food by the start.
		Do("load 01_Forest", "run 30");
		Assert.True(Count("cub_food_yelping") > 0);

		// Her running step (front left foot) kicks up dust there.
		Do("hold W", "run 120", "hold LeftShift");
		Transform foot = Mother.transform.Find("_graphics/_animation/badger_Root/foot_fl");
		Assert.True(RunUntil(() => Count("mother_runfront") > 0, 60));
		Assert.Contains(FrameDriver.Objects, o => o.name == "foot_dust" && Vector3.Distance(o.transform.position, foot.position) < 0.01f);
		Do("run 60", "release LeftShift", "hold LeftControl", "run 60", "release LeftControl", "release W", "run 30");
		foreach (string family in new[] { "walkfront", "walkback", "runfront", "runback", "sneak", "stop" })
		{
			Assert.True(Count("mother_" + family + "_") > 0);
			foreach (string badger in new[] { "mother", "cub1", "cub2", "cub3" })
				AssertNoRepeat(badger + "_" + family + "_");
		}

		// Fed, Cub3 stops yelping; a starving cub whimpers for food, and cubs far from her whimper.
		int yelps = Count("cub_food_yelping");
		Cub(1).SetChildValues(Cub(1).Size, 2000f);
		Seconds(2f);
		Assert.Equal(yelps, Count("cub_food_yelping"));
		Assert.InRange(Count("cub_food_whimper"), 2, 3);
		AssertNoRepeat("cub_food_yelping");
		AssertNoRepeat("cub_food_whimper");
		Assert.Equal(0, Count("cub_distance_whimper"));
		Place(60f, 0f);
		Seconds(1f);
		Assert.True(Count("cub_distance_whimper") >= 2);
	}

	static void AssertNoRepeat(string clip)
	{
		string[] clips = FrameDriver.Sounds.Select(s => s.Clip).Where(c => c.StartsWith(clip)).ToArray();
		for (int i = 1; i < clips.Length; i++)
			Assert.NotEqual(clips[i - 1], clips[i]);
	}

	[Fact]
	public void ABadgerSnapsDownToGroundWithinReachAndFromHigherFallsAtThreeTimesGravityAfterAMomentStillCountedGrounded()
	{
		Do("load 01_Forest", "run 30");
		Transform mother = Mother.transform;
		mother.position = new Vector3(0f, 1.2f, 0f);
		Do("run 2");
		Assert.Equal(0.5f, mother.position.y, 3);

		mother.position = new Vector3(0f, 4f, 0f);
		Seconds(0.25f);
		Assert.Equal(4f, mother.position.y, 3);
		Seconds(0.25f);
		Assert.InRange(mother.position.y, 3f, 3.6f);
		Seconds(0.5f);
		Assert.Equal(0.5f, mother.position.y, 3);
		Assert.True(Mother.OnGround());
	}

	[Fact]
	public void CubsSprintAtHalfToFullSpeedByTheirSizeNearTheMotherAndAtFullSpeedWhenFarFromHer()
	{
		// At the start they run to their places.
		Do("load 01_Forest");
		float[] top = new float[3];
		Func<bool> fastest = () =>
		{
			for (int i = 0; i < Cubs.Count; i++)
				top[i] = Mathf.Max(top[i], Cubs[i].Velocity.magnitude);
			return false;
		};
		RunUntil(fastest, 30);
		for (int i = 0; i < 3; i++)
			Assert.Equal(7.5 * (0.5 + Cubs[i].Size / 80.0), top[i], 0.01);

		Place(60f, 0f);
		top = new float[3];
		RunUntil(fastest, 60);
		Assert.All(Cubs, c => Assert.True(c.FarFromMother));
		Assert.All(top, v => Assert.Equal(7.5, v, 0.01));
	}

	[Fact]
	public void TheHungerLimitGrowsWithSizeFrom900To1800SecondsAndACubThatRunsOutWhileEatingFinishesAndIsFed()
	{
		// Cub3 is picking up the food by then.
		Do("load 01_Forest", "run 30");
		PlayerChild small = Cub(1), big = Cub(2), eating = Cub(3);
		small.SetChildValues(0f, 899.9f);
		big.SetChildValues(40f, 1799.9f);
		eating.SetChildValues(eating.Size, 2000f);
		Do("run 2");
		Assert.All(new[] { small, big }, c => Assert.Equal(PlayerChild.ChildState.NORMAL, c.CurrentState));
		Seconds(0.2f);
		Assert.All(new[] { small, big }, c => Assert.Equal(PlayerChild.ChildState.STARVING, c.CurrentState));
		Assert.Equal(2, Mother.StarvingChildren.Count);

		Assert.True(RunUntil(() => eating.CurrentState != PlayerChild.ChildState.BITING && eating.CurrentState != PlayerChild.ChildState.EATING, 300));
		Assert.Equal(PlayerChild.ChildState.NORMAL, eating.CurrentState);
		Assert.True(eating.TimeSinceFed < 0.1f);
	}

	[Fact]
	public void ACubInTheDarkFadesButAfterTwoDeathsInTheLevelTheLastOneNeitherFadesNorDies()
	{
		Do("load 01_Forest", "run 2");
		PlayerChild last = Cub(3);
		Material material = last.transform.Find("_graphics/_animation/badger_Root/badger").renderer.material;
		Cub(1).Kill();
		last.SetInLight(false);
		Seconds(1.6f);
		Assert.Equal(0f, material.color.a, 2);

		Cub(2).Kill();
		Seconds(10.5f);
		Assert.Equal(2, Mother.LevelDeaths);
		Assert.NotNull(Find<PlayerChild>("Cub3"));
		Assert.Equal(1f, material.color.a, 2);
	}

	[Fact]
	public void BerpStartsAndEndsOnItsValuesClampsOutsideAndOvershootsBetween()
	{
		Assert.Equal(2f, PlayerChild.Berp(2f, 6f, 0f), 4);
		Assert.Equal(6f, PlayerChild.Berp(2f, 6f, 1f), 4);
		Assert.Equal(6f, PlayerChild.Berp(2f, 6f, 3f), 4);
		Assert.Equal(2f, PlayerChild.Berp(2f, 6f, -1f), 4);
		Assert.True(PlayerChild.Berp(2f, 6f, 0.6f) > 6f);
	}

	[Fact]
	public void FoodInAMouthIsEatenInThreeSecondsShrinkingOverTheLastThreeQuartersAndCannotBeTakenWhileShrinking()
	{
		Do("load 01_Forest", "run 2");
		Food food = Find<Food>("BuriedFood");
		Transform mouth = Mouth(Cub(1));
		// Picked up it is a quarter smaller.
		float world = food.transform.lossyScale.x, size = 12f;
		food.Pickup(true, mouth);
		Assert.Same(mouth, food.transform.parent);
		Assert.Equal(world * 0.75f, food.transform.lossyScale.x, 4);
		float scale = food.transform.localScale.x;
		Assert.False(food.Eat(2f, ref size));
		Assert.False(food.IsScaling());
		Assert.Equal(scale, food.transform.localScale.x, 4);
		Assert.False(food.Eat(0.5f, ref size));
		Assert.True(food.IsScaling());
		Assert.Equal(scale * 0.5f / 0.75f, food.transform.localScale.x, 4);
		food.Pickup(false, Mouth(Mother));
		Assert.Same(mouth, food.transform.parent);
		Assert.Equal(12f, size);
		Assert.True(food.Eat(0.5f, ref size));
		Assert.Equal(13f, size);
		Do("run 1");
		Assert.Null(Find<Food>("BuriedFood"));
	}

	[Fact]
	public void LargePreyWaitsForAllItsEatersSinksOverItsLastThreeSecondsAndSplitsItsAmountAmongThem()
	{
		// Each call eats one frame (1/60 s) of its 15 s.
		Do("load 01_Forest", "run 2");
		Food fox = Find<Food>("Fox");
		PlayerChild a = Cub(1), b = Cub(2);
		float sizeA = a.Size, sizeB = b.Size;
		Vector3 lies = fox.transform.position;
		fox.AddChild(a);
		for (int i = 0; i < 900; i++)
			Assert.False(fox.EatLarge(2));
		Assert.Equal(lies, fox.transform.position);
		fox.AddChild(b);
		for (int i = 0; i < 810; i++)
			Assert.False(fox.EatLarge(2));
		Assert.Equal(lies.y - 0.25f, fox.transform.position.y, 2);

		// When its eaters leave it rises again and starts over.
		fox.RemoveChild(a);
		fox.RemoveChild(b);
		Assert.Equal(lies, fox.transform.position);
		fox.AddChild(a);
		fox.AddChild(b);
		for (int i = 0; i < 720; i++)
			Assert.False(fox.EatLarge(2));
		Assert.Equal(lies, fox.transform.position);
		int calls = 0;
		while (!fox.EatLarge(2))
			calls++;
		Assert.InRange(calls, 178, 181);
		Assert.Equal(sizeA + 0.5f, a.Size, 3);
		Assert.Equal(sizeB + 0.5f, b.Size, 3);
	}

	static Vector3 Node(NavNode node)
	{
		return node.transform.position;
	}

	[Fact]
	public void ClosestNodeSearchesTheFourNearestFiftyUnitCellsAndSkipsNodesBehindGeometryUnlessToldNot()
	{
		Do("load 01_Forest", "run 1");
		NavManager nav = NavManager.Get;
		// Just north of the rock the node south of it is nearer but hidden.
		Vector3 p = new Vector3(0f, 1f, 14.8f);
		Assert.Equal(new Vector3(0f, 1f, 20f), Node(nav.GetClosestNode(p)));
		Assert.Equal(new Vector3(0f, 1f, 10f), Node(nav.GetClosestNode(p, false)));
		// Cells are centred on multiples of 50: from x = 80 the cell toward the nodes is searched, from x = 120 not.
		Assert.Equal(new Vector3(30f, 1f, 0f), Node(nav.GetClosestNode(new Vector3(80f, 1f, 0f))));
		Assert.Null(nav.GetClosestNode(new Vector3(120f, 1f, 0f)));
	}

	[Fact]
	public void PathSearchGoesRoundTheRockByTheFewestNodesAndAPointOnItIsTheGoalWhenInSightElseTheFarthestVisible()
	{
		Do("load 01_Forest", "run 1");
		NavManager nav = NavManager.Get;
		NavNode south = nav.GetClosestNode(new Vector3(0f, 1f, 10f)), north = nav.GetClosestNode(new Vector3(0f, 1f, 20f));
		Assert.DoesNotContain(north, south.ConnectedNodes);
		List<NavNode> path = nav.GetPath(south, north);
		Assert.Equal(3, path.Count);
		Assert.Same(south, path[0]);
		Assert.Same(north, path[2]);
		Assert.Contains(path[1], south.ConnectedNodes);
		Assert.Contains(north, path[1].ConnectedNodes);
		// A goal that no link reaches gives no path once every path has run out of new nodes.
		NavNode a = new GameObject("A").AddComponent<NavNode>(), b = new GameObject("B").AddComponent<NavNode>(), lone = new GameObject("Lone").AddComponent<NavNode>();
		a.AddNeighbour(b);
		b.AddNeighbour(a);
		Task<List<NavNode>> search = Task.Run(() => nav.GetPath(a, lone));
		Assert.True(search.Wait(5000));
		Assert.Null(search.Result);

		// From just north of the rock the path starts at the nearest node in sight, not the nearer hidden one.
		List<NavNode> back = nav.GetNextPath(new Vector3(0f, 1f, 14.8f), south);
		Assert.Equal(3, back.Count);
		Assert.Same(north, back[0]);
		Assert.Equal(new[] { north }, nav.GetNextPath(new Vector3(0f, 1f, 19f), north));
		Vector3 from = new Vector3(0f, 1f, 12.5f), goal = new Vector3(0f, 1f, 16f);
		Assert.Null(nav.GetNextPath(from, null));
		Assert.Equal(goal, NavManager.GetPointOnPath(path, new Vector3(0f, 1f, 19f), goal));
		Vector3 point = NavManager.GetPointOnPath(path, from, goal);
		Assert.NotEqual(goal, point);
		Assert.False(NavManager.RayPositions(from, point));
	}
}
