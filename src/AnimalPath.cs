using UnityEngine;

[System.Serializable]
public class NodeValue
{
	public float _delay;
	public float _speedMod;
	public Animal.WaitBehaviour _behaviour;
	public bool _returnNode; // IS THIS NODE THE NODE TO RETURN TO?
}

/// <summary>
/// Node positions and per-node settings are matched by index, so both arrays need the same length.
/// </summary>
public class AnimalPath : MonoBehaviour
{	
	public Vector3[] _positions; // the point on the path
	public NodeValue[] _values;
	public bool _loop = true; // if this animal will return to the first path node after reaching the end

	void OnDrawGizmos()
	{
		if (_positions == null || _positions.Length < 2)
		{
			return;
		}

		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(_positions[0], 1);
		// A non-looping path leaves out the closing segment.
		for (int i = 0; i < _positions.Length - (_loop ? 0 : 1); i++)
		{
			Gizmos.DrawLine(_positions[i], _positions[(i + 1) % _positions.Length]);
		}
	}
}
