/*
 * An Animal that becomes edible food when killed and blends its walk, run and sneak animations
 * from its movement. Kill retags the object as Food and re-enables the Food component, which
 * Food.Start disables for living types. Each animation update sets group speeds from the current
 * magnitude divided by the model's world scale, then crossfades to a single clip.
 */
using UnityEngine;

public class Fox : Animal {
	public bool _stopMusic;
	
	public override void Kill() {
		base.Kill();
		gameObject.tag = "Food";
		_animation.CrossFade("killed");
		Food food = GetComponent<Food>();
		food.enabled = true;
		food.FixRigidbody();
		
		if (_stopMusic) {
			AudioManager.Get.StopMusic();
		}
	}
	
	internal override float ScaredLimit() {
		return 0.8f;
	}
	
	private AnimationGroup _walkGroup, _runGroup, _sneakGroup;
	internal override void AnimationSetup() {
		_animation = _graphics.FindChild("_animation").animation;
		_animation["fox_idle"].wrapMode = WrapMode.Loop;
		_animation["turn180_left"].wrapMode = WrapMode.ClampForever;
		_animation["turn90_left"].wrapMode = WrapMode.ClampForever;
		_animation["turn180_right"].wrapMode = WrapMode.ClampForever;
		_animation["turn90_right"].wrapMode = WrapMode.ClampForever;
		
		_walkGroup = new AnimationGroup(_animation, "walk_control", _animation["walk"].clip, "walk", "walk_right", "walk_left", WrapMode.Loop);
		_runGroup = new AnimationGroup(_animation, "run_control", _animation["run"].clip, "run", "run_right", "run_left", WrapMode.Loop);
		_sneakGroup = new AnimationGroup(_animation, "sneak_control", _animation["sneak"].clip, "sneak", "sneak_right", "sneak_left", WrapMode.Loop);
	}
	
	internal override void UpdateAnimation() {
		_walkGroup.UpdateSpeed(_currentMagnitude * (TALL_GRASS_MOD / _animation.transform.lossyScale.x));
		_runGroup.UpdateSpeed(_currentMagnitude * (0.175f / _animation.transform.lossyScale.x));
		_sneakGroup.UpdateSpeed(_currentMagnitude * (1f / _animation.transform.lossyScale.x));
		
		// When several flags are set, idle wins, then sneak, then run, with walk as the fallback.
		_animation.CrossFade(IDLEANIMATION ? "fox_idle" : SNEAKANIMATION ? "sneak_control" : RUNANIMATION ? "run_control" : "walk_control", 0.25f);
		// Sideways part of the velocity direction in model space, multiplied by four and clamped
		// to magnitude 1; x 0.1 gives 0.4 and x -0.3 gives -1, steering the left/right blend.
		float dot = _animation.transform.InverseTransformDirection(_rigidbody.velocity.normalized).x;
		dot = Mathf.Clamp01(Mathf.Abs(dot) * 4) * Mathf.Sign(dot);
		_runGroup.UpdateState(dot, RUNANIMATION);
		_walkGroup.UpdateState(dot, WALKANIMATION);
		_sneakGroup.UpdateState(dot, SNEAKANIMATION);
	}
}
