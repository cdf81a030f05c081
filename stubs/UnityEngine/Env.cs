// Plain stand-in for the Unity engine (see README): time, input, screen, application and debug output,
// written from the calls in src/. The frame driver (FrameDriver.cs) sets what the engine would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get; internal set; }	// the frame's delta, unsmoothed, also inside FixedUpdate
		public static float fixedDeltaTime = 0.02f;
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale = 1f;
	}

	public enum KeyCode
	{
		None, A, D, F5, S, W, Space, Escape, LeftShift, LeftControl
	}

	public static class Input
	{
		internal static HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _lastKeys = new HashSet<KeyCode>();
		internal static bool[] _buttons = new bool[3], _lastButtons = new bool[3];
		internal static Dictionary<string, float> _axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetKey(KeyCode key)
		{
			return _keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return _keys.Contains(key) && !_lastKeys.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return _buttons[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return _buttons[button] && !_lastButtons[button];
		}

		public static float GetAxis(string name)
		{
			float v;
			return _axes.TryGetValue(name, out v) ? v : 0f;
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }
		public static bool fullScreen = true;
		public static bool showCursor = true;
		public static bool lockCursor;
		internal static Resolution _current;

		public static Resolution currentResolution
		{
			get { return _current; }
		}

		public static Resolution[] resolutions
		{
			get
			{
				// A fixed list of four sizes in this stub, unlike Unity, which lists the modes the
				// display supports.
				int[,] sizes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1920, 1080 } };
				Resolution[] all = new Resolution[sizes.GetLength(0)];
				for (int i = 0; i < all.Length; i++)
				{
					all[i].width = sizes[i, 0];
					all[i].height = sizes[i, 1];
				}
				return all;
			}
		}

		public static void SetResolution(int w, int h, bool full)
		{
			// Width and height change at once here, while Unity applies the switch only when the
			// current frame has finished.
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	public enum QualityLevel
	{
		Fastest, Fast, Simple, Good, Beautiful, Fantastic
	}

	public static class QualitySettings
	{
		static int _level = 5;

		public static int GetQualityLevel()
		{
			return _level;
		}

		public static void SetQualityLevel(int index)
		{
			_level = Mathf.Clamp(index, 0, 5);
		}

		internal static void Reset()
		{
			_level = 5;
		}
	}

	public static class SystemInfo
	{
		public static int graphicsShaderLevel
		{
			// Always 30 in this stub, whatever the hardware, unlike Unity, which reports what the
			// graphics device supports.
			get { return 30; }
		}
	}

	public enum SystemLanguage
	{
		English, French, German, Italian, Spanish, Unknown
	}

	public static class Application
	{
		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static SystemLanguage systemLanguage { get; internal set; }
		public static string persistentDataPath { get; internal set; }
		public static string loadedLevelName { get; internal set; }

		public static int loadedLevel
		{
			get { return FrameDriver._sceneNames.IndexOf(loadedLevelName); }
		}

		public static void LoadLevel(string name)
		{
			FrameDriver._pendingLoad = name;
		}

		public static void LoadLevel(int index)
		{
			FrameDriver._pendingLoad = FrameDriver._sceneNames[index];
		}

		public static void Quit()
		{
			FrameDriver.HasQuit = true;
		}
	}

	public static class LayerMask
	{
		static Dictionary<string, int> _layers = new Dictionary<string, int>();

		public static int NameToLayer(string name)
		{
			int layer;
			if (_layers.TryGetValue(name, out layer))
				return layer;
			// A name that is not defined gets a new layer numbered from 8 up in this stub, unlike
			// Unity, which returns -1 for it.
			int[] builtIn = { 0, 1, 2, -1, 4 };
			int index = Array.IndexOf(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water" }, name);
			layer = index >= 0 ? builtIn[index] : 8 + _layers.Count;
			_layers[name] = layer;
			return layer;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			FrameDriver.Print(message == null ? "Null" : message.ToString());
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogError(object message)
		{
			FrameDriver.Print("Error: " + message);
		}

		/// <summary>
		/// Draws nothing in this stub; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DebugBreak()
		{
		}
	}

	public static class Gizmos
	{
		public static Color color;
		public static Matrix4x4 matrix;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawIcon(Vector3 center, string name, bool allowScaling)
		{
		}
	}
}
