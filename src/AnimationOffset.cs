using UnityEngine;

public class AnimationOffset : MonoBehaviour {

	public float _animationOffset; // the offset of this animation
	public bool _random; // should i choose a random point?
	
	/// <summary>
	/// Starts the default clip at a set or random point in its cycle, so copies do not animate in
	/// step.
	/// </summary>
	void Start()
	{
		if (!_random)
			animation[animation.clip.name].normalizedTime = _animationOffset;
		else
			animation[animation.clip.name].normalizedTime = Random.Range(0.0f, 1.0f);
	}
}
