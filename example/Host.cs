using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Example
{
	// The Unity player's part: starts the boot scene, runs frames and turns commands into input.
	public static class Host
	{
		public static void Start()
		{
			Player.Reset();
			Scenes.Register();
			Player.LoadScene("Boot");
		}

		public static void Wait(float seconds)
		{
			for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds * 30f)); i++)
			{
				Player.Frame();
			}
		}

		public static void Tap(string name)
		{
			Vector3 point = ScreenPoint(name);
			Input.SetMouse(point, true);
			Player.Frame();
			Input.SetMouse(point, false);
			Player.Frame();
		}

		public static void Drag(string name, float dx, float dy)
		{
			Vector3 point = ScreenPoint(name);
			Input.SetMouse(point, true);
			Player.Frame();
			// the finger still moves on the release frame
			for (int i = 1; i <= 10; i++)
			{
				Input.SetMouse(point + new Vector3(dx * i / 10f, dy * i / 10f, 0f), i < 10);
				Player.Frame();
			}
		}

		public static void Key(string keyCode)
		{
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), keyCode));
			Player.Frame();
		}

		// The active object of that name (the first made, as GameObject.Find gives).
		public static GameObject Find(string name)
		{
			GameObject go = Player.ActiveObjects().FirstOrDefault(o => o.name == name);
			if (go == null)
			{
				throw new ArgumentException("No active object named " + name);
			}
			return go;
		}

		// Where a press on the object lands; a point off the screen reaches nothing.
		static Vector3 ScreenPoint(string name)
		{
			GameObject go = Find(name);
			tk2dButton button = go.GetComponent<tk2dButton>();
			Camera camera = button != null && button.viewCamera != null ? button.viewCamera : Camera.main;
			BoxCollider box = go.GetComponent<BoxCollider>();
			Vector3 world = box != null ? go.transform.TransformPoint(box.center) : go.transform.position;
			if (!InView(camera, world))
			{
				throw new ArgumentException(name + " is off the screen");
			}
			return camera.WorldToScreenPoint(world);
		}

		// The screen: loaded scenes, the music playing, then each active object in a camera's view that shows a text or a sprite.
		public static string Show()
		{
			StringBuilder screen = new StringBuilder();
			screen.AppendLine("Scenes: " + string.Join(", ", Player.LoadedScenes));
			AudioSource music = Player.ActiveObjects().Where(o => o.name == "MUSIC").Select(o => o.GetComponent<AudioSource>()).FirstOrDefault();
			screen.AppendLine("Music: " + (music != null && music.isPlaying && music.clip != null ? music.clip.name : "none"));
			List<Camera> cameras = Player.ActiveObjects().Select(o => o.GetComponent<Camera>()).Where(c => c != null && c.enabled).ToList();
			// Objects that look alike (a row of dirt tiles) are one line with their count
			List<string> lines = new List<string>();
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (GameObject go in Player.ActiveObjects())
			{
				string shown = Shown(go);
				if (shown != null && cameras.Any(c => InView(c, go.transform.position)) && !Masked(go))
				{
					string line = go.name + ": " + shown;
					if (!counts.ContainsKey(line))
					{
						lines.Add(line);
						counts[line] = 0;
					}
					counts[line]++;
				}
			}
			foreach (string line in lines)
			{
				screen.AppendLine("  " + line + (counts[line] > 1 ? " x" + counts[line] : ""));
			}
			return screen.ToString();
		}

		static string Shown(GameObject go)
		{
			TMPro.TextMeshPro tmp = go.GetComponent<TMPro.TextMeshPro>();
			if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text))
			{
				return "\"" + tmp.text.Replace("\n", "\\n") + "\"";
			}
			tk2dTextMesh mesh = go.GetComponent<tk2dTextMesh>();
			if (mesh != null && !string.IsNullOrEmpty(mesh.text))
			{
				return "\"" + mesh.text.Replace("\n", "\\n") + "\"";
			}
			tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
			string spriteName = sprite == null ? null : sprite.GetCurrentSpriteDef().name;
			if (sprite != null && sprite.enabled && sprite.color.a > 0f && !string.IsNullOrEmpty(spriteName))
			{
				return "[" + spriteName + "]";
			}
			return go.GetComponent<tk2dButton>() != null ? "(button)" : null;
		}

		// Hidden by a parent's mask (WindowMask)
		static bool Masked(GameObject go)
		{
			for (Transform t = go.transform.parent; t != null; t = t.parent)
			{
				WindowMask mask = t.GetComponent<WindowMask>();
				if (mask != null && Mathf.Abs(go.transform.position.y - t.position.y) > mask.Height / 2f)
				{
					return true;
				}
			}
			return false;
		}

		static bool InView(Camera camera, Vector3 world)
		{
			Vector3 p = camera.WorldToScreenPoint(world);
			return p.x >= 0f && p.x <= Screen.width && p.y >= 0f && p.y <= Screen.height;
		}

		// Runs one command line; false on quit.
		public static bool Run(string line, TextWriter output)
		{
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				return true;
			}
			output.WriteLine("> " + line.Trim());
			switch (words[0])
			{
				case "wait":
					Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "tap":
					Tap(words[1]);
					break;
				case "drag":
					Drag(words[1], float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "key":
					Key(words[1]);
					break;
				case "show":
					output.Write(Show());
					break;
				case "quit":
					PlayerPrefs.Save();
					return false;
				default:
					output.WriteLine("Unknown command: " + words[0]);
					break;
			}
			return true;
		}
	}
}
