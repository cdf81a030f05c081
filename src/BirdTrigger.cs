/*
 * A trigger volume that, when an eligible collider enters, reconfigures the Bird singleton. It can
 * switch the spline and speed, then activate, deactivate or start the player hunt, depending on
 * its type.
 */
using UnityEngine;

public class BirdTrigger : MonoBehaviour {

	public enum TriggerType {
		REGULAR,
		ACTIVATE,
		DEACTIVATE,
		HUNT_PLAYER
	}

	public Transform _activateSpline;
	public TriggerType _type = TriggerType.REGULAR;
	public bool _dive;
	public float _speedMod = 1;

	private void OnTriggerEnter (Collider c) {
		// check if the player triggered the event
		if(PlayerPhysics.Get.IsPinned) {
			return;
		}
		// Untagged colliders never pass, and PlayerChild ones always do. HUNT_PLAYER accepts any
		// player collider. Otherwise a player collider passes only if there are no children or
		// _dive is set.
		if(c.tag != "Player" || !(c.GetComponent<GrytMovement>() is PlayerChild) && _type != TriggerType.HUNT_PLAYER) {
			if(c.tag != "Player" || (PlayerPhysics.Get.Children.Count > 0 && !_dive)) {
				return;
			}
		}
		
		if(Bird.Get.HuntingPlayer) {
			return;
		}
		
		if(_type == TriggerType.ACTIVATE && Bird.Get._active || _type == TriggerType.DEACTIVATE && !Bird.Get._active) {
			return;
		}

		if(_activateSpline) {
			Bird.Get.SetSpline(_activateSpline);
		}

		Bird.Get.SpeedMod = _speedMod;
		
		if(_type == TriggerType.DEACTIVATE) {
			Bird.Get.SetActive(false);
		} else if(_type == TriggerType.ACTIVATE) {
			Bird.Get.SetActive(true);

			if(_activateSpline && !_dive) {
				Bird.Get.ResetPosition();
			}

			if(_dive) {
				Bird.Get.Dive();
				// Clearing _dive makes the scripted dive happen only once per trigger.
				_dive = false;
			}
		} else if(_type == TriggerType.HUNT_PLAYER) {
			Bird.Get.SetActive(true, false, false);
			Bird.Get.KillPlayer();
		}
	}
}
