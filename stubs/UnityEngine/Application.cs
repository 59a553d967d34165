// Stand-in for Unity's Time, Input, Application, Screen, SystemInfo, Debug and Handheld: simulated time, host-set input, printed calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		/// <summary>
		/// Here it is read-only and equals the player's frame time, whereas Unity lets the game set
		/// it.
		/// </summary>
		public static float fixedDeltaTime { get { return Player.FrameTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale = 1f;

		internal static void Advance(float frame)
		{
			frameCount++;
			unscaledDeltaTime = frame;
			deltaTime = frame * timeScale;
			time += deltaTime;
			realtimeSinceStartup += frame;
		}

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public enum KeyCode
	{
		None,
		Escape,
		BackQuote,
		E,
		Q,
		W
	}

	public static class Input
	{
		static bool mouseHeld;
		static bool mouseWasHeld;
		static bool hostMouse;
		static Vector3 hostMousePosition;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> hostKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }
		public static Vector3 acceleration { get; private set; }

		/// <summary>
		/// Only button 0 can ever be held here, whereas Unity also reports the right and middle
		/// buttons.
		/// </summary>
		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseHeld && !mouseWasHeld;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !mouseHeld && mouseWasHeld;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		// Host: the pointer and button for the coming frames.
		public static void SetMouse(Vector3 position, bool held)
		{
			hostMousePosition = position;
			hostMouse = held;
		}

		// Host: a key pressed in the coming frame.
		public static void PressKey(KeyCode key)
		{
			hostKeys.Add(key);
		}

		internal static void BeginFrame()
		{
			mouseWasHeld = mouseHeld;
			mouseHeld = hostMouse;
			mousePosition = hostMousePosition;
			keysDown.Clear();
			keysDown.UnionWith(hostKeys);
			hostKeys.Clear();
		}

		internal static void Reset()
		{
			mouseHeld = mouseWasHeld = hostMouse = false;
			hostMousePosition = mousePosition = Vector3.zero;
			keysDown.Clear();
			hostKeys.Clear();
		}
	}

	public enum SystemLanguage
	{
		Chinese,
		ChineseSimplified,
		ChineseTraditional,
		English,
		French,
		German,
		Italian,
		Portuguese,
		Russian,
		Spanish,
		Turkish
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static SystemLanguage systemLanguage = SystemLanguage.English;

		public static string dataPath
		{
			// Gives the working directory here, whereas Unity gives the game's own data folder.
			get { return Environment.CurrentDirectory; }
		}

		public static void LoadLevel(string name)
		{
			Player.RequestLoad(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Player.RequestLoad(name, true);
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("Application.OpenURL: " + url);
		}

		/// <summary>
		/// Only prints here, whereas in a built player Unity closes the application.
		/// </summary>
		public static void Quit()
		{
			Console.WriteLine("Application.Quit");
		}
	}

	public enum ScreenOrientation
	{
		Unknown,
		Portrait
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 600 by 960 here, whereas Unity reports the real screen's size.
		/// </summary>
		public static int width { get { return 600; } }
		public static int height { get { return 960; } }
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Digfender stand-in device"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Handheld
	{
		public static void Vibrate()
		{
			Console.WriteLine("Handheld.Vibrate");
		}
	}
}
