/*
 * On contact with a player that has PlayerPhysics, or via Activate, fades the global wind to these
 * settings along this trigger's facing.
 */
using UnityEngine;

public class WindTrigger : MonoBehaviour
{
    public Wind.Settings _settings;
	public float _fadeTimeInSeconds = 3;

	public void Activate()
	{
        _settings._direction = transform.forward;

		Wind._instance.ChangeSettings(_settings, _fadeTimeInSeconds);
	}

	void OnTriggerEnter(Collider c)
	{
		if (c.tag == "Player" && c.GetComponent<PlayerPhysics>() != null) Activate();
	}
}
