using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
	public Tutorial _tutorial;
	public AudioClip _sound;
	bool _activated;

	//when powrrup is aquired, but other player has not yet saved the star children, disallow tutorial
	public bool _checkStarving = true;

	void OnTriggerEnter(Collider c)
	{
		if(c.tag != "Player") return;
		if(_activated) return;

		PlayerPhysics pp = c.GetComponent<PlayerPhysics>();
		// Players with starving children get no tutorial, and the trigger stays armed so it can
		// still fire once they are gone.
		if(pp == null || (_checkStarving && pp.StarvingChildren.Count > 0)) return;

		// Set before any other work so a second collider entering in the same frame cannot queue
		// the tutorial twice.
		_activated = true;

		TutorialManager.Get.AddTutorial(_tutorial);

		if(_sound != null)
		{
			AudioManager.Get.PlaySound(_sound, transform.position);
		}

		Destroy(gameObject);
	}
}
