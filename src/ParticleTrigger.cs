/*
 * Turns camera particles off while a Player-tagged collider stays in this trigger and on again
 * when it leaves.
 */
using UnityEngine;

public class ParticleTrigger : MonoBehaviour
{
	private void OnTriggerStay(Collider c)
	{
		if (c.tag != "Player")
		{
			return;
		}
		
		CameraParticles cp = CameraParticles.Get;
		if (cp)
		{
			cp.SetActive(false);
		}
	}
	
	private void OnTriggerExit(Collider c)
	{
		if (c.tag != "Player")
		{
			return;
		}
		
		CameraParticles cp = CameraParticles.Get;
		if (cp)
		{
			cp.SetActive(true);
		}
	}
}
