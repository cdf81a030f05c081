// Placeholder scenes: the parts every level holds (ground, managers, the family, nav nodes, the camera).
using UnityEngine;

public static partial class Scenes
{
	// Builds the common level and returns the mother.
	public static PlayerPhysics Level(Vector3 start)
	{
		throw new System.NotImplementedException();
	}
}
