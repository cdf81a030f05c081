/*
 * Starts the particle system part way through its duration, at the fraction _particleSystemOffset
 * or at a random fraction.
 */
using UnityEngine;

public class ParticleSystemOffset : MonoBehaviour 
{
	public float _particleSystemOffset;		// Offset in time for particle system
	public bool _random;

	void Start () 
	{
		if (!_random)
		{
			particleSystem.time = particleSystem.duration * _particleSystemOffset;
		}
		else
		{
			particleSystem.time = particleSystem.duration * Random.Range(0f, 1f);
		}
	}
}
