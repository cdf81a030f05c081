// Plain stand-in for the Unity engine (see README): the frame driver, the host's handle on the stand-in.
// It is not part of the engine's API and nothing in src/ calls it: the example and the tests register
// scene builders, load scenes, set input and screen, run frames and read what was drawn and played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class FrameDriver
	{
		public struct Draw
		{
			public string Text;
			public string Texture;
			public Rect Rect;
			public Color Color;
		}

		public struct Sound
		{
			public string Clip;
			public Vector3 Position;
		}

		internal static List<GameObject> _objects = new List<GameObject>();
		internal static List<Object> _destroyLater = new List<Object>();
		internal static List<Coroutine> _coroutines = new List<Coroutine>();
		internal static List<string> _sceneNames = new List<string>();
		internal static string _pendingLoad;
		static Dictionary<string, Action> _builders = new Dictionary<string, Action>();
		static List<MonoBehaviour> _awakeQueue;
		static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		static float _fixedTime;
		internal static int _frameCount;

		public static List<Draw> Draws = new List<Draw>();
		public static List<Sound> Sounds = new List<Sound>();
		public static List<string> Errors = new List<string>();
		public static bool HasQuit;
		public static Action<string> OnPrint, OnSound, OnSceneLoaded;

		public static void RegisterScene(string name, Action build)
		{
			if (!_sceneNames.Contains(name))
				_sceneNames.Add(name);
			_builders[name] = build;
		}

		public static void LoadScene(string name)
		{
			DestroyAll();
			Application.loadedLevelName = name;
			_awakeQueue = new List<MonoBehaviour>();
			try
			{
				_builders[name]();
			}
			finally
			{
				List<MonoBehaviour> queue = _awakeQueue;
				_awakeQueue = null;
				foreach (MonoBehaviour mb in queue)
					Awaken(mb);
			}
			if (OnSceneLoaded != null)
				OnSceneLoaded(name);
		}

		static void DestroyAll()
		{
			_pendingLoad = null;
			foreach (GameObject go in _objects)
			{
				go._destroyed = true;
				foreach (Component c in go._components)
					c._destroyed = true;
			}
			_objects.Clear();
			_coroutines.Clear();
			_destroyLater.Clear();
		}

		// A prefab: kept out of the scene, so that it gets no messages and is found by no query.
		public static GameObject MakePrefab(GameObject go)
		{
			go._prefab = true;
			_objects.Remove(go);
			foreach (Transform child in go.transform._children)
				MakePrefab(child.gameObject);
			return go;
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				Input._keys.Add(key);
			else
				Input._keys.Remove(key);
		}

		public static void SetMouseButton(int button, bool down)
		{
			Input._buttons[button] = down;
		}

		public static void SetMousePosition(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0f);
		}

		// Axes hold for the next frame only.
		public static void SetAxis(string name, float value)
		{
			Input._axes[name] = value;
		}

		public static void SetScreen(int width, int height)
		{
			Screen.SetResolution(width, height, Screen.fullScreen);
			Screen._current.width = width;
			Screen._current.height = height;
		}

		public static void SetSystemLanguage(SystemLanguage language)
		{
			Application.systemLanguage = language;
		}

		public static void SetDataFolder(string path)
		{
			System.IO.Directory.CreateDirectory(path);
			Application.persistentDataPath = path;
		}

		public static IEnumerable<GameObject> Objects
		{
			get { return _objects.FindAll(o => o.activeInHierarchy); }
		}

		internal static List<T> All<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (GameObject go in _objects)
				if (go.activeInHierarchy)
					foreach (Component c in go._components)
						if (c is T && !c._destroyed)
							found.Add((T)c);
			return found;
		}

		internal static void Print(string line)
		{
			if (OnPrint != null)
				OnPrint(line);
		}

		internal static void AddDraw(string text, string texture, Rect rect)
		{
			Draws.Add(new Draw { Text = text, Texture = texture, Rect = rect, Color = GUI.color });
		}

		internal static void AddSound(string clip, Vector3 position)
		{
			Sounds.Add(new Sound { Clip = clip, Position = position });
			if (OnSound != null)
				OnSound(clip);
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			if (_awakeQueue != null)
				_awakeQueue.Add(mb);
			else if (!mb._awoken && !mb._destroyed && !mb.gameObject._prefab && mb.gameObject.activeInHierarchy)
			{
				mb._awoken = true;
				Call(mb, "Awake", null);
			}
		}

		// Sends a message to the enabled behaviours of an active object (the per-frame messages only
		// to those that have had Start).
		internal static void Send(GameObject go, string message, object arg, bool started = false)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.enabled && !mb._destroyed && go.activeInHierarchy && (mb._started || !started))
					Call(mb, message, arg);
			}
		}

		static void Call(MonoBehaviour mb, string message, object arg)
		{
			Type type = mb.GetType();
			string key = type.FullName + "." + message;
			MethodInfo m;
			if (!_methods.TryGetValue(key, out m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (candidate.Name == message && candidate.GetParameters().Length <= 1 && (m == null || candidate.GetParameters().Length == 1))
							m = candidate;
				_methods[key] = m;
			}
			if (m == null)
				return;
			try
			{
				object result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator)
					mb.StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException;
				Errors.Add(type.Name + "." + message + ": " + inner);
				Print("Exception in " + type.Name + "." + message + ": " + inner.GetType().Name + ": " + inner.Message);
			}
		}

		static void SendAll(string message)
		{
			foreach (GameObject go in _objects.ToArray())
				Send(go, message, null, true);
		}

		// Runs a coroutine to its next yield; false once it has ended.
		internal static bool Step(Coroutine c)
		{
			if (c._owner == null || !c._owner.gameObject.activeInHierarchy)
				return false;
			if (c._resumeTime > Time.time || c._frame == _frameCount)
				return true;
			bool more;
			try
			{
				more = c._routine.MoveNext();
			}
			catch (Exception e)
			{
				Errors.Add("Coroutine of " + c._owner.GetType().Name + ": " + e);
				Print("Exception in a coroutine of " + c._owner.GetType().Name + ": " + e.Message);
				return false;
			}
			// Only WaitForSeconds delays a coroutine here: any other yielded value, a Coroutine
			// included, resumes it on the next frame, whereas Unity waits for a yielded coroutine
			// to end.
			if (more && c._routine.Current is WaitForSeconds)
				c._resumeTime = Time.time + ((WaitForSeconds)c._routine.Current)._seconds;
			return more;
		}

		public static void RunFrame(float dt)
		{
			_frameCount++;
			Time.realtimeSinceStartup += dt;
			Time.deltaTime = Time.smoothDeltaTime = dt * Time.timeScale;
			foreach (MonoBehaviour mb in All<MonoBehaviour>())
			{
				Awaken(mb);
				if (mb.enabled && !mb._started && !mb._destroyed && mb.gameObject.activeInHierarchy)
				{
					mb._started = true;
					Call(mb, "Start", null);
				}
			}
			float step = Time.fixedDeltaTime;
			_fixedTime += dt * Time.timeScale;
			// Catch-up has no cap here: a long frame runs every fixed step it owes, while Unity
			// limits the time one frame can add through Time.maximumDeltaTime.
			while (_fixedTime >= step)
			{
				_fixedTime -= step;
				Time.deltaTime = step;
				SendAll("FixedUpdate");
				Physics.Step(step);
			}
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			// OnBecameVisible goes once to each active object with a renderer, whether any camera
			// sees it or not, unlike Unity, which sends it when a camera starts to see the
			// renderer.
			foreach (Renderer r in All<Renderer>())
				if (!r.gameObject._visibleSent)
				{
					r.gameObject._visibleSent = true;
					Send(r.gameObject, "OnBecameVisible", null);
				}
			SendAll("Update");
			foreach (Coroutine c in _coroutines.ToArray())
				if (!Step(c))
					_coroutines.Remove(c);
			Animation.Tick(Time.deltaTime);
			AudioSource.Tick(dt);
			ParticleSystem.Tick(Time.deltaTime);
			SendAll("LateUpdate");
			foreach (Camera cam in All<Camera>())
				Send(cam.gameObject, "OnPostRender", null);
			Draws.Clear();
			GUI.color = Color.white;
			// OnGUI runs once a frame here, while Unity calls it once for each GUI event, so at
			// least a layout and a repaint pass per frame.
			SendAll("OnGUI");
			foreach (Object o in _destroyLater.ToArray())
				Object.DestroyImmediate(o);
			_destroyLater.Clear();
			Input._lastKeys = new HashSet<KeyCode>(Input._keys);
			Input._lastButtons = (bool[])Input._buttons.Clone();
			Input._axes.Clear();
			if (_pendingLoad != null)
				LoadScene(_pendingLoad);
		}

		// Clears the engine's state between tests; the scene builders stay registered.
		public static void Reset()
		{
			DestroyAll();
			_fixedTime = 0f;
			Draws.Clear();
			Sounds.Clear();
			Errors.Clear();
			HasQuit = false;
			Time.time = 0f;
			Time.realtimeSinceStartup = 0f;
			Time.deltaTime = Time.smoothDeltaTime = 0f;
			Time.timeScale = 1f;
			Input._keys.Clear();
			Input._lastKeys.Clear();
			Input._buttons = new bool[3];
			Input._lastButtons = new bool[3];
			Input._axes.Clear();
			Input.mousePosition = Vector3.zero;
			Screen.fullScreen = true;
			Screen.showCursor = true;
			Screen.lockCursor = false;
			QualitySettings.Reset();
			Random.Reset();
			Physics.Reset();
			Media.Reset();
		}
	}
}
