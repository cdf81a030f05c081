/*
 * Holds serialized vegetation settings only; the class has no methods of its own.
 */
using UnityEngine;

public class Vegetation : MonoBehaviour
{
	public Transform[] _prefabs;
	public bool _isCombined = false;
	public float _opacity = 0.02f;
	public float _editingRadius = 5f;
	public int _combineMeshes = 25;
	public float _minSize = 1;
	public float _maxSize = 1;
}
