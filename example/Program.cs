// The example does the engine's part: it registers placeholder scenes (Scenes.cs), loads Menu_00 and
// runs frames on commands typed on standard input, one a line (see README).
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
	const float FRAME = 1f / 60f;

	public static void Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : "data");
		FrameDriver.LoadScene("Menu_00");
		string line;
		while (!FrameDriver.HasQuit && (line = Console.ReadLine()) != null)
			Command(line);
		if (FrameDriver.HasQuit)
			Console.WriteLine("game quit");
	}

	// The settings of the run and the scenes; the tests start the game the same way.
	public static void Start(string dataFolder)
	{
		FrameDriver.SetDataFolder(dataFolder);
		FrameDriver.SetScreen(1280, 720);
		FrameDriver.SetSystemLanguage(SystemLanguage.English);
		FrameDriver.OnPrint = line => Console.WriteLine("log: " + line);
		FrameDriver.OnSound = clip => Console.WriteLine("sound: " + clip);
		FrameDriver.OnSceneLoaded = scene => Console.WriteLine("scene: " + scene);
		Scenes.Register();
	}

	static void Run(int frames)
	{
		for (int i = 0; i < frames && !FrameDriver.HasQuit; i++)
			FrameDriver.RunFrame(FRAME);
	}

	public static void Command(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		string rest = string.Join(" ", words, 1, words.Length - 1);
		float x, y;
		KeyCode key;
		switch (words[0])
		{
		case "run":
			Run(words.Length > 1 ? int.Parse(words[1]) : 60);
			return;
		case "hold":
		case "release":
		case "press":
			if (!Enum.TryParse(rest, out key))
			{
				Console.WriteLine("unknown key: " + rest);
				return;
			}
			FrameDriver.SetKey(key, words[0] != "release");
			if (words[0] == "press")
			{
				Run(1);
				FrameDriver.SetKey(key, false);
			}
			return;
		case "click":
		case "drag": // the same steps at a point: a slider moves while the button is held
			if (words.Length == 3 && float.TryParse(words[1], out x) && float.TryParse(words[2], out y))
				Point(x, y);
			else
			{
				FrameDriver.Draw draw = FrameDriver.Draws.Find(d => d.Text == rest);
				if (draw.Text == null)
				{
					Console.WriteLine("no label: " + rest);
					return;
				}
				Point(draw.Rect.x + draw.Rect.width / 2, draw.Rect.y + draw.Rect.height / 2);
			}
			Run(1);
			FrameDriver.SetMouseButton(0, true);
			Run(1);
			FrameDriver.SetMouseButton(0, false);
			return;
		case "mouse":
			FrameDriver.SetAxis("Mouse X", float.Parse(words[1]));
			FrameDriver.SetAxis("Mouse Y", float.Parse(words[2]));
			return;
		case "wheel":
			FrameDriver.SetAxis("Mouse ScrollWheel", float.Parse(rest));
			return;
		case "screen":
			foreach (FrameDriver.Draw d in FrameDriver.Draws)
				Console.WriteLine((d.Text != null ? "text \"" + d.Text + "\"" : "texture " + d.Texture) + " at " + d.Rect + " colour " + d.Color);
			return;
		case "look":
			Look(rest);
			return;
		case "load":
			FrameDriver.LoadScene(rest);
			return;
		}
		Console.WriteLine("unknown command: " + words[0]);
	}

	// Screen points are typed with the origin top left, as the draws are listed.
	static void Point(float x, float y)
	{
		FrameDriver.SetMousePosition(x, Screen.height - y);
	}

	static void Look(string name)
	{
		foreach (GameObject go in FrameDriver.Objects)
		{
			if (!go.name.StartsWith(name))
				continue;
			Console.WriteLine(go.name + " at " + go.transform.position + " scale " + go.transform.localScale);
			foreach (Component c in go.GetComponents<Component>())
			{
				string values = "";
				foreach (PropertyInfo p in c.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly != typeof(Component).Assembly)
						values += " " + p.Name + "=" + p.GetValue(c);
				Console.WriteLine("  " + c.GetType().Name + values);
			}
		}
	}
}
