/*
 * When a Player-tagged collider with a PlayerChild leaves this trigger, passes _search to its
 * SearhForFood.
 */
using UnityEngine;

public class FoodTrigger : MonoBehaviour {
	public bool _search = true;
	
	private void OnTriggerExit(Collider c) {
		if (c.tag != "Player") return;
		PlayerChild pc = c.GetComponent<PlayerChild>();
		if (pc == null) return;
		pc.SearhForFood(_search);
	}
}
