/*
 * When a Player-tagged collider with PlayerChild exits this trigger, copies _canIdle into its
 * CanIdle.
 */
using UnityEngine;

public class IdleTrigger : MonoBehaviour {
	public bool _canIdle = true;

	void OnTriggerExit(Collider c) {
		if (c.tag != "Player") 
			return;

		PlayerChild child = c.GetComponent<PlayerChild>();
		if (child == null) 
			return;

		child.CanIdle = _canIdle;
	}
}
