/*
 * Moves its game object onto the layer named Hide when it starts.
 */
using UnityEngine;

public class SafeTrigger : MonoBehaviour {

	public bool _slow = true;

	void Start() {
		gameObject.layer = LayerMask.NameToLayer("Hide");
	}
}
