// Placeholder scenes: 01_Forest and the Prototype.
using UnityEngine;

public static partial class Scenes
{
	static void Forest()
	{
		Level(Vector3.zero);
	}

	static void Prototype()
	{
		Managers();
	}
}
