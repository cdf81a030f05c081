/*
 * When a Player-tagged collider with PlayerChild leaves the trigger, its hunger modifier is set to
 * this trigger's value.
 */
using UnityEngine;

public class HungerTrigger : MonoBehaviour {
	
	public float _hungerMod = 1.0f;
	
	void OnTriggerExit (Collider c) {
		if (c.tag != "Player") {
			return;
		}
		
		PlayerChild p = c.GetComponent<PlayerChild>();
		if (p == null) {
			return;
		}
		
		p.SetHungerMod(_hungerMod);
	}
}
