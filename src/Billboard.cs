/*
 * Turns the object toward the main camera every frame while its renderer is visible, and skips
 * this while the menu is paused.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	public bool _lockY;
	private bool _update;

	private Transform _cam;

	void Start()
	{
		_cam = Camera.main.transform;
	}

	void LateUpdate()
	{
		if (!_update || MenuBase.Paused) return;

		Vector3 fwd = (_cam.position - transform.position).normalized;
		// Points local forward along the up direction and uses the direction to the camera as the
		// up hint, so the object's up axis faces the camera. _lockY uses world up instead of the
		// camera's up.
		transform.LookAt(transform.position + (_lockY ? Vector3.up : _cam.up), fwd);
	}

	/// <summary>
	/// Unity calls these when the renderer enters or leaves the view of any camera, so the rotation
	/// work stops while the object is off-screen.
	/// </summary>
	void OnBecameVisible()
	{
		_update = true;
	}

	void OnBecameInvisible()
	{
		_update = false;
	}
}
