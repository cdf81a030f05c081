// Plain stand-in for the Unity engine (see README): animation, sound, pictures and GUI, recorded, not played or drawn; written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Media
	{
		internal static void Reset()
		{
			AudioListener.volume = 1f;
			Shader._globals.Clear();
			GUI.color = Color.white;
		}
	}

	public enum WrapMode
	{
		Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8
	}

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public sealed class AnimationClip : Object
	{
		internal List<AnimationEvent> _events = new List<AnimationEvent>();

		/// <summary>
		/// Unity's AnimationClip has only a parameterless constructor and takes its length from its
		/// curves. Here the name and the length are set directly and never change.
		/// </summary>
		public AnimationClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public float length { get; private set; }

		public void AddEvent(AnimationEvent evt)
		{
			_events.Add(evt);
		}
	}

	[Serializable]
	public sealed class AnimationState
	{
		public float time;
		public float speed = 1f;
		public WrapMode wrapMode;
		public bool enabled;
		public float weight;
		public int layer;

		internal AnimationState()
		{
		}

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }

		public float length
		{
			get { return clip.length; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal void Stop()
		{
			enabled = false;
			time = 0f;
		}

		// Loop and PingPong wrap (PingPong over twice the length), ClampForever holds at the end,
		// Once and Default stop and rewind at the end.
		internal void Advance(float dt, GameObject target)
		{
			float len = length, from = time, to = time + dt * speed;
			bool pingPong = wrapMode == WrapMode.PingPong;
			if ((wrapMode == WrapMode.Loop || pingPong) && len > 0f)
			{
				float cycle = pingPong ? 2f * len : len;
				Fire(from, to, cycle, pingPong, target);
				time = to > cycle || to < 0f ? to - (float)Math.Floor(to / cycle) * cycle : to;
				return;
			}
			time = Mathf.Clamp(to, 0f, len);
			Fire(from, time, 0f, false, target);
			if (wrapMode != WrapMode.ClampForever && (speed < 0f ? to <= 0f : to >= len))
				Stop();
		}

		// Sends the clip's events whose time lies in (from, to], repeated every cycle when cycle > 0.
		void Fire(float from, float to, float cycle, bool pingPong, GameObject target)
		{
			if (to <= from || weight <= 0f || clip._events.Count == 0)
				return;
			List<KeyValuePair<float, string>> due = new List<KeyValuePair<float, string>>();
			foreach (AnimationEvent e in clip._events)
			{
				List<float> at = new List<float> { e.time };
				if (pingPong && e.time > 0f && e.time < length)
					at.Add(cycle - e.time);
				foreach (float p in at)
				{
					if (cycle <= 0f)
					{
						if (p > from && p <= to)
							due.Add(new KeyValuePair<float, string>(p, e.functionName));
						continue;
					}
					for (float t = p + (float)Math.Floor((from - p) / cycle + 1f) * cycle; t <= to; t += cycle)
						if (t > from)
							due.Add(new KeyValuePair<float, string>(t, e.functionName));
				}
			}
			due.Sort((a, b) => a.Key.CompareTo(b.Key));
			foreach (KeyValuePair<float, string> d in due)
				FrameDriver.Send(target, d.Value, null);
		}
	}

	public sealed class Animation : Behaviour
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		internal List<AnimationState> _states = new List<AnimationState>();
		internal bool _started;

		public AnimationState this[string name]
		{
			get { return _states.Find(s => s.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			_states.RemoveAll(s => s.name == newName);
			_states.Add(new AnimationState { clip = clip, name = newName });
		}

		public void Play(string animation)
		{
			CrossFade(animation, 0f);
		}

		public void CrossFade(string animation)
		{
			CrossFade(animation, 0.3f);
		}

		// The fade is not modelled: the state plays at once with weight 1 and the others on its layer stop.
		public void CrossFade(string animation, float fadeLength)
		{
			_started = true;
			AnimationState state = this[animation];
			if (state == null)
				return;
			foreach (AnimationState s in _states)
				if (s != state && s.layer == state.layer)
					s.Stop();
			state.enabled = true;
			state.weight = 1f;
		}

		/// <summary>
		/// fadeLength is ignored, and the weight jumps straight to targetWeight. Unity fades the
		/// weight to targetWeight over fadeLength seconds.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			_started = true;
			AnimationState state = this[animation];
			if (state == null)
				return;
			state.enabled = true;
			state.weight = targetWeight;
		}

		public void Stop()
		{
			_started = true;
			foreach (AnimationState s in _states)
				s.Stop();
		}

		public void Stop(string name)
		{
			_started = true;
			AnimationState state = this[name];
			if (state != null)
				state.Stop();
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		// Enabled states advance; events passed on the way are sent to this object's behaviours.
		internal static void Tick(float dt)
		{
			foreach (Animation a in FrameDriver.All<Animation>())
			{
				if (!a.enabled)
					continue;
				if (!a._started && a.playAutomatically && a.clip != null)
					a.Play(a.clip.name);
				a._started = true;
				foreach (AnimationState s in a._states.ToArray())
					if (s.enabled)
						s.Advance(dt, a.gameObject);
			}
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	public sealed class AnimationCurve
	{
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			_keys = (Keyframe[])keys.Clone();
			Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
		}

		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
				return 0f;
			if (time <= _keys[0].time)
				return _keys[0].value;
			for (int i = 1; i < _keys.Length; i++)
				if (time <= _keys[i].time)
				{
					Keyframe a = _keys[i - 1], b = _keys[i];
					return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
				}
			return _keys[_keys.Length - 1].value;
		}
	}

	public sealed class AudioClip : Object
	{
		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public float length { get; private set; }
	}

	public enum AudioRolloffMode
	{
		Logarithmic, Linear, Custom
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode;
		internal float _time;
		internal bool _playing, _paused;

		public bool isPlaying
		{
			get { return _playing && !_paused && clip != null; }
		}

		// Resumes a paused source, otherwise starts from the beginning; each Play is recorded.
		public void Play()
		{
			if (clip == null)
				return;
			if (!_paused)
				_time = 0f;
			_paused = false;
			_playing = true;
			FrameDriver.AddSound(clip.name, transform.position);
		}

		public void Pause()
		{
			_paused = _playing;
		}

		public void Stop()
		{
			_playing = _paused = false;
			_time = 0f;
		}

		internal static void Tick(float dt)
		{
			foreach (AudioSource s in FrameDriver.All<AudioSource>())
			{
				if (!s.isPlaying)
					continue;
				float len = s.clip.length;
				s._time += dt;
				if (s._time >= len && !s.loop)
					s._playing = false;
				else if (s._time >= len && len > 0f)
					s._time %= len;
			}
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public sealed class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public class Material : Object
	{
		public Color color = Color.white;
		internal Dictionary<string, float> _floats = new Dictionary<string, float>();
		internal Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		internal Renderer _owner;

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			color = source.color;
			_floats = new Dictionary<string, float>(source._floats);
			_textures = new Dictionary<string, Texture>(source._textures);
		}

		public void SetFloat(string propertyName, float value)
		{
			_floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return _floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			_textures[propertyName] = texture;
		}
	}

	public static class Shader
	{
		internal static Dictionary<string, Vector4> _globals = new Dictionary<string, Vector4>();

		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
			_globals[propertyName] = vec;
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;

		// The first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (sharedMaterial != null && sharedMaterial._owner != this)
				{
					sharedMaterial = new Material(sharedMaterial);
					sharedMaterial._owner = this;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
	}

	public class Texture : Object
	{
		internal int _width, _height;

		internal Texture()
		{
		}

		public int width
		{
			get { return _width; }
		}

		public int height
		{
			get { return _height; }
		}
	}

	public sealed class Texture2D : Texture
	{
		Color[] _pixels;

		public Texture2D(int width, int height)
		{
			_width = width;
			_height = height;
			_pixels = new Color[width * height];
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
		}

		// The pixels are read back from the CPU copy, which SetPixels has already changed.
		public void Apply()
		{
		}

		// Bilinear between pixel centres, with the default Repeat wrap.
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * _width - 0.5f, y = v * _height - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		Color Pixel(int x, int y)
		{
			x = (x % _width + _width) % _width;
			y = (y % _height + _height) % _height;
			return _pixels[x + _width * y];
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		internal MeshFilter _owner;

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = (Vector3[])value.Clone(); }
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// The first read gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh != null && sharedMesh._owner != this)
				{
					sharedMesh = new Mesh { name = sharedMesh.name + " Instance", vertices = sharedMesh.vertices, _owner = this };
				}
				return sharedMesh;
			}
		}
	}

	public sealed class Projector : Behaviour
	{
		public float farClipPlane = 100f;
		public float aspectRatio = 1f;
	}

	public sealed class Light : Behaviour
	{
		public float range = 10f;
	}

	public sealed class Camera : Behaviour
	{
		public float nearClipPlane = 0.3f;

		// The first enabled camera of an active object tagged MainCamera.
		public static Camera main
		{
			get { return FrameDriver.All<Camera>().Find(c => c.enabled && c.tag == "MainCamera"); }
		}

		public static Camera mainCamera
		{
			get { return main; }
		}
	}

	public sealed class OcclusionPortal : Component
	{
		public bool open = true;
	}

	public sealed class Font : Object
	{
	}

	// Plays from the start (as with play on awake) for its duration, over again while looping.
	public sealed class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public bool loop = true;
		public float time;
		internal bool _playing = true;

		public float duration
		{
			// This is always 5 seconds whatever the system, which is Unity's default. Unity reads
			// the duration from the system's main settings.
			get { return 5f; }
		}

		public void Play()
		{
			if (!_playing)
				time = 0f;
			_playing = true;
		}

		public bool IsAlive()
		{
			return _playing && (loop || time < duration);
		}

		internal static void Tick(float dt)
		{
			foreach (ParticleSystem p in FrameDriver.All<ParticleSystem>())
			{
				if (!p._playing)
					continue;
				p.time += dt;
				if (p.time >= p.duration && !p.loop)
				{
					p.time = p.duration;
					p._playing = false;
				}
				else if (p.time >= p.duration)
					p.time %= p.duration;
			}
		}
	}

	public enum TextClipping
	{
		Overflow, Clip
	}

	public sealed class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public sealed class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public sealed class GUIStyle
	{
		public Font font;
		public int fontSize;
		public TextClipping clipping;
		public GUIStyleState normal = new GUIStyleState();

		public Vector2 CalcSize(GUIContent content)
		{
			int chars = content.text == null ? 0 : content.text.Length;
			return new Vector2(0.6f * fontSize * chars, 1.2f * fontSize);
		}
	}

	public static class GUI
	{
		public static Color color = Color.white;

		public static void Label(Rect position, string text)
		{
			FrameDriver.AddDraw(text, null, position);
		}

		// Recorded in the style's text colour tinted by GUI.color.
		public static void Label(Rect position, string text, GUIStyle style)
		{
			Color tint = color, c = style.normal.textColor;
			color = new Color(tint.r * c.r, tint.g * c.g, tint.b * c.b, tint.a * c.a);
			FrameDriver.AddDraw(text, null, position);
			color = tint;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			FrameDriver.AddDraw(null, image == null ? null : image.name, position);
		}
	}
}
