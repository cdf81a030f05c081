// Placeholder scenes: 02_Fire_01, 03_Water, 04_Night and 05_Forest.
using UnityEngine;

public static partial class Scenes
{
	static void Fire()
	{
		Level(Vector3.zero);
	}

	static void Water()
	{
		Level(Vector3.zero);
	}

	static void Night()
	{
		Level(Vector3.zero);
	}

	static void Ending()
	{
		Level(Vector3.zero);
	}
}
