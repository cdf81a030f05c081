using UnityEngine;

public class RuntimeShaderReplacement : MonoBehaviour {

	public Material _runTimeMaterial;
	
	// Use this for initialization
	void Start () {
		// Assigning renderer.material makes an instance for this renderer rather than changing the
		// shared material.
		renderer.material = _runTimeMaterial;
	}
}
