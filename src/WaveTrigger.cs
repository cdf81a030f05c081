/*
 * On player contact, enables every RiverWave under _wavesParent, then destroys the trigger.
 */
using UnityEngine;

public class WaveTrigger : MonoBehaviour
{
	public Transform _wavesParent;

	void OnTriggerEnter(Collider c)
	{
		if(c.tag != "Player") return;
		foreach(RiverWave rw in _wavesParent.GetComponentsInChildren<RiverWave>())
		{
			rw.SetActive(true);
		}
		Destroy(gameObject);
	}
}
