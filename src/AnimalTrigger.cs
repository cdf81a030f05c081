/*
 * When the player enters this trigger, it activates the linked animal and frog, then destroys
 * itself.
 */
using UnityEngine;

public class AnimalTrigger : MonoBehaviour
{
	public Animal _animal;
	public Frog _frog;
	
	void OnTriggerEnter(Collider c)
	{
		if (c.tag != "Player")
		{
			return;
		}
		
		if (_animal)
		{
			_animal._active = true;
		}
		
		if (_frog)
		{
			_frog._active = true;
		}
		
		Destroy(gameObject);
	}
}
