/*
 * While a Player-tagged collider stays inside the trigger, desaturation, sprinting and camera
 * particles are turned off, and they are restored on leaving. Each player component is optional.
 */
using UnityEngine;

public class HomeTrigger : MonoBehaviour {

	/// <summary>
	/// Runs every physics step while the player is inside, so the settings are reapplied
	/// continuously.
	/// </summary>
	void OnTriggerStay (Collider c) {
		if (c.tag != "Player") {
			return;
		}
		
		PlayerChild p = c.GetComponent<PlayerChild>();
		PlayerPhysics g = c.GetComponent<PlayerPhysics>();
		if (p != null) {
			p.SetDesaturate(false);
		}
		
		if (g != null) {
			g.SetCanSprint(false);
		}
		
		CameraParticles particles = CameraParticles.Get;
		if (particles) {
			particles.SetActive(false);
		}
	}

	void OnTriggerExit (Collider c) {
		if (c.tag != "Player") {
			return;
		}
		
		PlayerChild p = c.GetComponent<PlayerChild>();
		PlayerPhysics g = c.GetComponent<PlayerPhysics>();
		if (p != null) {
			p.SetDesaturate(true);
		}
		
		if (g != null) {
			g.SetCanSprint(true);
		}
		
		CameraParticles particles = CameraParticles.Get;
		if (particles) {
			particles.SetActive(true);
		}
	}
}
