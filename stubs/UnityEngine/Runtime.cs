// Stand-in for the Unity engine (not Unity itself): time, screen, keys, the application and saved settings.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Frame timing; Scene.RunFrame advances it.
	/// </summary>
	public static class Time
	{
		/// <summary>
		/// The current frame's length times timeScale.
		/// </summary>
		public static float deltaTime { get; internal set; }

		/// <summary>
		/// Scaled seconds since the scene began.
		/// </summary>
		public static float time { get { return (float)Scene.clock; } }

		public static int frameCount { get; internal set; }

		public static float timeScale = 1;
	}

	/// <summary>
	/// The screen size in pixels.
	/// </summary>
	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}

	public enum KeyCode
	{
		None,
		Escape
	}

	/// <summary>
	/// Keys that went down in this frame.
	/// </summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		/// <summary>
		/// The key goes down in the next frame and counts for that frame only.
		/// </summary>
		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
		}
	}

	/// <summary>
	/// The running program.
	/// </summary>
	public static class Application
	{
		public static int targetFrameRate;

		/// <summary>
		/// True once Quit was called; the host ends the run.
		/// </summary>
		public static bool quitRequested { get; internal set; }

		public static void Quit()
		{
			quitRequested = true;
		}
	}

	/// <summary>
	/// Settings kept in memory for the run.
	/// </summary>
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public static string GetString(string key)
		{
			string value;
			return strings.TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value)
		{
			strings[key] = value;
		}
	}

	/// <summary>
	/// Hides a field from the editor; nothing to do here.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class HideInInspector : System.Attribute
	{
	}
}
