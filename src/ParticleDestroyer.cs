/*
 * Destroys its GameObject once its particle system is no longer alive, and does nothing while the
 * menus report a pause.
 */
using UnityEngine;

public class ParticleDestroyer : MonoBehaviour 
{
	private ParticleSystem _pSystem;
	
	void Start()
	{
		_pSystem = particleSystem;
	}
	
	void Update()
	{
		if (MenuBase.Paused)
		{
			return;
		}
		
		// Destroy once system is expired
		if (!_pSystem.IsAlive())
		{
			Destroy(gameObject);
		}
	}
}
