/*
 * Holds the effect prefab that animals spawn at their feet on this terrain.
 */
using UnityEngine;

public class GroundTheme : MonoBehaviour {
	
	public Transform _effectPrefab;
	
}
