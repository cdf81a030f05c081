/*
 * Base for camera scripts. Awake builds a shared Terrain and Foliage layer mask once and checks
 * that exactly one camera script is enabled on the object. Start caches the player, and
 * FixedUpdate calls the virtual Logic with a capped time step.
 */
using UnityEngine;

public class BaseCamera : MonoBehaviour
{
	public static int TERRAIN_MASKS = 0;

	public bool _enableDebugRendering = true;

	internal PlayerPhysics _player;

	void Awake()
	{
		// Static and shared by all cameras; 0 means the mask has not been built yet, so only the
		// first Awake computes it.
		if (TERRAIN_MASKS == 0) TERRAIN_MASKS = (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("Foliage"));

		int enabledCams = 0;
		BaseCamera[] cams = GetComponents<BaseCamera>();
		// GetComponents<BaseCamera> also returns subclasses, so every camera script on the object
		// is counted. A wrong count is only logged.
		foreach (BaseCamera cam in cams) if (cam.enabled) enabledCams++;

		if (enabledCams != 1) Debug.LogError("There are " + enabledCams + " camera scripts enabled. Only one is allowed.");
	}

	/// <summary>
	/// Subclasses that override Start must call this base version, or _player stays unset.
	/// </summary>
	public virtual void Start()
	{
		_player = PlayerPhysics.Get;
	}

	void FixedUpdate()
	{
		// Logic gets the fixed step (deltaTime inside FixedUpdate), capped at one thirtieth of a second.
		float dt = Mathf.Min(Time.deltaTime, 0.033333335f);
	
		Logic(dt);
	}
	
	/// <summary>
	/// Does nothing by default; subclasses put their per-step camera movement here.
	/// </summary>
	protected virtual void Logic(float dt)
	{

	}

	void OnPostRender()
	{
		if(_enableDebugRendering)
		{

		}
	}
}
