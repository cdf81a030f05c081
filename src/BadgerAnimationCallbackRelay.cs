/*
 * Receives calls from animation events and forwards them to a GrytMovement: footstep sound
 * families, with foot effects on runs, a tree bash with its sound, and picking up the current
 * food. If no target is assigned, the component removes itself in Start.
 */
using UnityEngine;

public class BadgerAnimationCallbackRelay : MonoBehaviour 
{
	public GrytMovement _soundSource;

	void Start () 
	{
		if(!_soundSource)
		{
			// Removes only this component; the GameObject and its animator remain.
			Destroy(this);
		}
	}

    public void WalkFront()
	{
		_soundSource.PlaySound(SoundFamily.FamilyType.WALKFRONT);
	}

	public void WalkBack()
	{
		_soundSource.PlaySound(SoundFamily.FamilyType.WALKBACK);
	}

	public void RunFront()
	{
		_soundSource.PlaySound(SoundFamily.FamilyType.RUNFRONT);
        _soundSource.PlayFootEffect(0);
	}

	public void RunBack()
	{
		_soundSource.PlaySound(SoundFamily.FamilyType.RUNBACK);
        _soundSource.PlayFootEffect(3);
	}

	public void Sneak()
	{
		_soundSource.PlaySound(SoundFamily.FamilyType.SNEAK);
	}

	public void Bash()
	{
		// The tree is bashed before the bash sound is played.
		_soundSource.BashTree();
		_soundSource.PlaySound(SoundFamily.FamilyType.BASH);
	}

	public void PickUp()
	{
		_soundSource.PickUpCurrentFood();
	}
}
