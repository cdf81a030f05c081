// Sets the portal's open state when the player leaves the trigger
using UnityEngine;

public class PortalTrigger : MonoBehaviour {
	public OcclusionPortal _portal;
	public bool _open = true;

	void OnTriggerExit(Collider c) {
		if (c.tag != "Player") return;

		PlayerPhysics pp = c.GetComponent<PlayerPhysics>();

		if (pp == null) return;

		// Only fires once the object leaves the zone, so the portal keeps its old state while the
		// player is still inside.
		_portal.open = _open;
	}
}
