/*
 * Turns a killed mole into a food pickup and drives its walk, run and idle animation blending.
 * Kill runs the base kill and removes this Mole component. It swaps the physics setup for a box
 * collider and a fresh rigidbody, lays the graphic flat and enables the Food component.
 * UpdateAnimation scales the walk and run blend speeds by movement and model scale, then
 * crossfades to the active clip. It also feeds sideways movement into the turn blends.
 */
using UnityEngine;

public class Mole : Animal
{
	private AnimationGroup _walkGroup;
	private AnimationGroup _runGroup;

	public override void Kill()
	{
		base.Kill();
		Destroy(this);
		gameObject.tag = "Food";
		Destroy(collider);
		// The old rigidbody is removed immediately so AddComponent below can add a new one in the
		// same call.
		DestroyImmediate(rigidbody);
		_graphics.localEulerAngles = Vector3.right*90.0f;
		BoxCollider box = gameObject.AddComponent<BoxCollider>();
		box.center = new Vector3(0.0f, -0.125f, 0.25f);
		box.size = new Vector3(0.8f, TALL_GRASS_MOD, 2.25f);
		gameObject.AddComponent<Rigidbody>();
		Food f = GetComponent<Food>();
		f.enabled = true;
		f.FixRigidbody();
		_animation.Stop();
	}

	internal override void AnimationSetup()
	{
		_animation = _graphics.FindChild("_animation").animation;
		_animation["idle_01"].wrapMode = WrapMode.Loop;
		
		_walkGroup = new AnimationGroup(_animation, "walk_control", _animation["walk"].clip, "walk", "walk_right", "walk_left", WrapMode.Loop);
		_runGroup = new AnimationGroup(_animation, "run_control", _animation["run"].clip, "run", "run_right", "run_left", WrapMode.Loop);
	}
	
	internal override void UpdateAnimation()
	{
		_walkGroup.UpdateSpeed(_currentMagnitude*(TALL_GRASS_MOD / _animation.transform.lossyScale.x));
		_runGroup.UpdateSpeed(_currentMagnitude*(0.25f / _animation.transform.lossyScale.x));
		
		_animation.CrossFade(IDLEANIMATION? "idle_01" : (RUNANIMATION? "run_control" : "walk_control"), 0.25f);
		
		float t = _animation.transform.InverseTransformDirection(_rigidbody.velocity.normalized).x;
		// Sideways direction is amplified ×4 and clamped. For example, a local x of 0.1 gives 0.4,
		// and 0.25 or more gives a full ±1.
		t = Mathf.Clamp01(Mathf.Abs(t)*4.0f) * Mathf.Sign(t);
		_runGroup.UpdateState(t, RUNANIMATION);
		_walkGroup.UpdateState(t, WALKANIMATION);
	}
}
