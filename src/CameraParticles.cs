using UnityEngine;

/// <summary>
/// Sits with a ParticleSystem on a child of the camera; trigger zones switch its emission off while
/// the player is inside them.
/// </summary>
public class CameraParticles : MonoBehaviour
{
	#region FIELDS
	// Singleton: the last one to wake, so a reloaded level's camera takes over.
	private static CameraParticles _cameraParticles;
	public static CameraParticles Get { get { return _cameraParticles; } }

	private ParticleSystem _particles;
	#endregion

	void Awake()
	{
		_cameraParticles = this;
		_particles = particleSystem;
	}

	/// <summary>
	/// Particles already emitted live out their time; only new ones stop.
	/// </summary>
	public void SetActive(bool a)
	{
		if (_particles)
		{
			_particles.enableEmission = a;
		}
	}
}
