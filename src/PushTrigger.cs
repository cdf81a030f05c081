using UnityEngine;

// Tests for objects in the target area
public class PushTrigger : MonoBehaviour {

	void OnTriggerStay(Collider c) {
		// just check for the player character
		if (c.tag != "Player") return;

		// verify it has an associated physics component
		PlayerPhysics pp = c.GetComponent<PlayerPhysics>();
		if (pp == null) return;

		// Runs every physics step while the player stays inside, so the push is reapplied each
		// frame along this trigger's forward axis.
		pp.SetBurning(transform.forward, false);
	}
}
