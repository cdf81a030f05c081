/*
 * Keeps three animation states in step with one control clip and blends them by a signed weight.
 * The control clip is added to the Animation under its own name, and only its speed is ever set.
 * Each UpdateState call copies the control clip's time onto the three states, so all three play in
 * phase.
 */
using UnityEngine;

public class AnimationGroup {
	
	private Animation _animation;
	private string _controlAnim;
	private string _anim1;
	private string _anim2;
	private string _anim3;
	
	/// <summary>
	/// The three names must already be states on the Animation, because their wrap modes are set
	/// through its indexer. Only the control clip is added here.
	/// </summary>
	public AnimationGroup (Animation anim, string c, AnimationClip clip, string a1, string a2, string a3, WrapMode wm) {
		_animation = anim;
		_controlAnim = c;
		_anim1 = a1;
		_anim2 = a2;
		_anim3 = a3;
		_animation.AddClip(clip, _controlAnim);
		_animation[_controlAnim].wrapMode = wm;
		_animation[_anim1].wrapMode = wm;
		_animation[_anim2].wrapMode = wm;
		_animation[_anim3].wrapMode = wm;
	}
	
	public void UpdateSpeed (float s) {
		_animation[_controlAnim].speed = s;
	}
	
	public void UpdateState (float w,  bool e) {
		if (e) {
			// The control clip's time is copied first, so whichever states the blend favours stay
			// in phase with the clip that UpdateSpeed drives.
			_animation[_anim1].time = _animation[_controlAnim].time;
			_animation[_anim2].time = _animation[_controlAnim].time;
			_animation[_anim3].time = _animation[_controlAnim].time;
			
			// Tracing w = 0.4: the weights are 0.6, 0.4 and 0. Tracing w = -1: they are 0, 0 and
			// 1. Each blend fades in over 0.1 s.
			_animation.Blend(_anim1, 1.0f-Mathf.Abs(w), 0.1f);
			_animation.Blend(_anim2, Mathf.Clamp01(w), 0.1f);
			_animation.Blend(_anim3, Mathf.Clamp01(-w), 0.1f);
		}
		else {
			// When disabled, the states are switched off and their weights are zeroed, so a later
			// enable blends up from nothing.
			_animation[_anim1].enabled = false;
			_animation[_anim2].enabled = false;
			_animation[_anim3].enabled = false;
			_animation[_anim1].weight = 0.0f;
			_animation[_anim2].weight = 0.0f;
			_animation[_anim3].weight = 0.0f;
		}
	}
	
}
