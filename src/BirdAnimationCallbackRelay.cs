/*
 * Forwards a GrabPrey call on its own object to the assigned Bird.
 */
using UnityEngine;

public class BirdAnimationCallbackRelay : MonoBehaviour {

	public Bird _bird;

	public void GrabPrey () {
		_bird.GrabPrey();
	}
}
