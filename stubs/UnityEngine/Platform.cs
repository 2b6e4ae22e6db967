// Stand-in for the Unity engine: Time, Input, KeyCode, Screen, SleepTimeout, Application, RuntimePlatform and Debug.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		internal static double scaledTime;
		internal static double unscaledTimeValue;
		internal static double realTime;
		internal static float delta;
		internal static int frames;

		/// <summary>EngineHost.FrameTime scaled by timeScale.</summary>
		public static float deltaTime
		{
			get { return delta; }
		}

		public static float time
		{
			get { return (float)scaledTime; }
		}

		public static float unscaledTime
		{
			get { return (float)unscaledTimeValue; }
		}

		/// <summary>The run's frame time plus the real seconds spent in the background.</summary>
		public static float realtimeSinceStartup
		{
			get { return (float)realTime; }
		}

		public static float timeScale { get; set; } = 1f;
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>A key or mouse button pressed by the host counts for one frame.</summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> thisFrame = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key)
		{
			return thisFrame.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return thisFrame.Contains(KeyCode.Mouse0 + button);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// This stub fixes the size at 1080 by 1920, while Unity reports the current screen's size
		/// in pixels.
		/// </summary>
		public static int width
		{
			get { return 1080; }
		}

		public static int height
		{
			get { return 1920; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11
	}

	public static class Application
	{
		/// <summary>EngineHost.DataPath (GAME_DATA), created when missing.</summary>
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(EngineHost.DataPath);
				return EngineHost.DataPath;
			}
		}

		/// <summary>The game runs as the Android build.</summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static void OpenURL(string url)
		{
			// This stub only prints the URL, while Unity opens it.
			EngineHost.Say("URL opened: " + url);
		}

		public static void Quit()
		{
			// This stub only prints a message, while Unity's Quit closes the player.
			EngineHost.Say("Application quit");
		}
	}

	/// <summary>Writes to standard error.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}
}
