/*
 * Publishes global wind for shaders and scripts. Each frame, while playing and unpaused, it
 * advances a time scaled by master speed and sways the base direction. It then sends direction,
 * time, persistence and vertex difference to global shader vectors. ChangeSettings snapshots the
 * current settings and fades toward new ones over a given time. The last instance to start is
 * exposed statically for GetWindAtPoint queries. In edit mode the globals are zeroed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Wind : MonoBehaviour
{
	[System.Serializable]
	public class Settings : System.ICloneable
	{
        [HideInInspector]
		public Vector3 _direction = Vector3.forward;
		public float _masterStrength = 1;
		public float _masterSpeed = 1;
		public float _directionVerticalSpeed = 1.1f;
		public float _directionHorizontalSpeed = 0.9f;
		public float _directionVerticalStrength = 3;
		public float _directionHorizontalStrength = 3;
		public float _persistance = 0.5f;
		public float _vertexPositionDifference = 0.3f;

		/// <summary>
		/// Overwrites this instance with a blend of a and b. Clamping t makes a fade that overruns
		/// its time land exactly on b.
		/// </summary>
		public void Interpolate(Settings a, Settings b, float t)
		{
			t = Mathf.Clamp01(t);
			_direction = Vector3.Slerp(a._direction, b._direction, t);
			_masterStrength = Mathf.Lerp(a._masterStrength, b._masterStrength, t);
			_masterSpeed = Mathf.Lerp(a._masterSpeed, b._masterSpeed, t);
			_directionVerticalSpeed = Mathf.Lerp(a._directionVerticalSpeed, b._directionVerticalSpeed, t);
			_directionHorizontalSpeed = Mathf.Lerp(a._directionHorizontalSpeed, b._directionHorizontalSpeed, t);
			_directionVerticalStrength = Mathf.Lerp(a._directionVerticalStrength, b._directionVerticalStrength, t);
			_directionHorizontalStrength = Mathf.Lerp(a._directionHorizontalStrength, b._directionHorizontalStrength, t);
			_persistance = Mathf.Lerp(a._persistance, b._persistance, t);
			_vertexPositionDifference = Mathf.Lerp(a._vertexPositionDifference, b._vertexPositionDifference, t);
		}

		//Not IClonable functionality, this function just handles clamping. 
		public void Clamp()
		{
			_persistance = Mathf.Clamp01(_persistance);
			_vertexPositionDifference = Mathf.Clamp01(_vertexPositionDifference);
		}

		public object Clone()
		{
			// All fields are value types, so this copy shares nothing with the original.
			return MemberwiseClone(); 
		}
	}

	/// <summary>
	/// Tracks one fade: the snapshot it starts from, the target settings, and the elapsed time.
	/// </summary>
	class Interpolation
	{
		public Settings _currentSettings;
		public Settings _newSettings;
		public float _fadeTime, _time;

		public Interpolation(Settings currentSettings, Settings newSettings, float fadeTime)
		{
			_currentSettings = currentSettings;
			_newSettings = newSettings;
			_fadeTime = fadeTime;
			_time = 0;
		}

		public void Update(Settings s, float dt)
		{
			_time += dt;
			// E.g. with a fade of 3 s and 1.5 s elapsed, t is 0.5. A fade time of 0 reaches t 1 on
			// the first positive step.
			float t = Mathf.Clamp01(_time / _fadeTime);
			s.Interpolate(_currentSettings, _newSettings, t);
		}

		public bool IsDone()
		{
			return _time >= _fadeTime;
		}
	}

	/// <summary>
	/// Assigned in Start, so it is null until a Wind starts; if several exist, the last one to
	/// start wins.
	/// </summary>
	public static Wind _instance;
	public Settings _settings;
	Interpolation _interpolation;
	float _time;

	void Start()
	{
		_instance = this;
		_interpolation = null;
		_time = 0;

		// The base heading comes from this object's facing and replaces any serialized direction.
		_settings._direction = transform.forward;
	}

	public void ChangeSettings(Settings newSettings)
	{
		ChangeSettings(newSettings, 0);
	}

	public void ChangeSettings(Settings newSettings, float fadeTime)
	{
		// Interpolate writes into _settings, so blending from the live object would shift the
		// start point every frame.
		Settings clone = (Settings)_settings.Clone();
		// A new change replaces any fade in progress, which then continues from wherever it had
		// reached.
		_interpolation = new Interpolation(clone, newSettings, fadeTime);
	}
	
	// Update is called once per frame
	void Update()
	{
		// While paused nothing advances, so shaders keep the last published values.
		if (MenuBase.Paused)
			return;
		
		// ExecuteInEditMode runs this in the editor too; zeroing the globals keeps wind-driven
		// shaders still while editing.
		if(!Application.isPlaying)
		{
			Shader.SetGlobalVector("_WindDirection", new Vector4(0, 0, 0, 0));
			Shader.SetGlobalVector("_WindParams", new Vector4(0, 0, 0, 0));
			return;
		}

		if(_interpolation != null)
		{
			_interpolation.Update(_settings, Time.smoothDeltaTime);
			if(_interpolation.IsDone())
			{
				_interpolation = null;
			}
		}
		// This keeps persistence and vertex difference in 0..1 before shaders and GetWindAtPoint
		// read them.
		_settings.Clamp();

		// Master speed scales the wind clock itself, so it speeds up the sway and the gust waves
		// together; the clock travels in w.
		_time += Time.smoothDeltaTime * _settings._masterSpeed;
		Vector3 d = GetDirection(_time) * _settings._masterStrength;
		Shader.SetGlobalVector("_WindDirection", new Vector4(d.x, d.y, d.z, _time));
		Shader.SetGlobalVector("_WindParams", new Vector4(_settings._persistance, _settings._vertexPositionDifference, 0, 0));
	}

	Vector3 GetDirection(float t)
	{
		// _direction already holds this object's (or a trigger's) rotation, so it sways alone, by up
		// to the vertical and horizontal strength in degrees.
		Quaternion rot = Quaternion.identity;
		// E.g. vertical speed 1.1 and strength 3 at t 0.25 give a pitch of 3*sin(0.55π), about
		// 2.96 degrees.
		float v = Mathf.Sin(t * Mathf.PI * 2 * _settings._directionVerticalSpeed) * _settings._directionVerticalStrength;
		float h = Mathf.Cos(t * Mathf.PI * 2 * _settings._directionHorizontalSpeed) * _settings._directionHorizontalStrength;
		rot *= Quaternion.Euler(v, h, 0);
		return rot * _settings._direction;
	}

	public Vector3 GetWindAtPoint(Vector3 point)
	{
		Vector3 d = GetDirection(_time);
		// Summing distances to two fixed points gives a phase that varies over space, so nearby
		// points gust out of step.
		float distance = (point.magnitude + (point + new Vector3(500, 100, 0)).magnitude) * _settings._vertexPositionDifference;
		Vector3 r = Vector3.zero;
		// Four octaves at doubling frequency, each sine remapped to 0..1 and weighted by a further
		// power of persistence. With persistence 0.5, the peak is 1.875 times d, which is not
		// scaled by master strength.
		r += d * (0.5f + 0.5f * Mathf.Sin(_time * 1 + distance)) * 1;
		r += d * (0.5f + 0.5f * Mathf.Sin(_time * 2 + distance)) * _settings._persistance;
		r += d * (0.5f + 0.5f * Mathf.Sin(_time * 4 + distance)) * _settings._persistance * _settings._persistance;
		r += d * (0.5f + 0.5f * Mathf.Sin(_time * 8 + distance)) * _settings._persistance * _settings._persistance * _settings._persistance;
		return r;
	}

	void OnDrawGizmos()
	{
		// Outside play mode the wind clock is not advanced, so the gizmo just shows the facing.
		if(Application.isPlaying)
		{
			Debug.DrawLine(transform.position, transform.position + GetWindAtPoint(transform.position), Color.white);
		}
		else
		{
			Debug.DrawLine(transform.position, transform.position + transform.forward, Color.white);
		}
	}
}
