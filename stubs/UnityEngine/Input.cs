// Plain stand-in for the Unity engine (UnityEngine): the device's input, screen, on-screen keyboard and
// PlayerPrefs. Not Unity: they hold values that the host sets; PlayerPrefs keeps its values for the process.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool[] mouseButtons = new bool[3];
		public static float mouseScrollWheel;
		public static string inputString = string.Empty;
		static bool[] lastMouseButtons = new bool[3];

		public static bool GetMouseButton(int button) { return mouseButtons[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseButtons[button] && !lastMouseButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return !mouseButtons[button] && lastMouseButtons[button]; }
		/// <summary>
		/// Every axis except the scroll wheel reads 0 here, whereas Unity reports the values of its
		/// configured axes.
		/// </summary>
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? mouseScrollWheel : 0; }

		internal static void EndFrame()
		{
			mouseButtons.CopyTo(lastMouseButtons, 0);
			mouseScrollWheel = 0;
			inputString = string.Empty;
		}
	}

	public static class Screen
	{
		public static int width = 1000;
		public static int height = 1000;
	}

	public class TouchScreenKeyboard
	{
		public static TouchScreenKeyboard current;
		public string text;
		public bool done;

		public static TouchScreenKeyboard Open(string text)
		{
			return current = new TouchScreenKeyboard { text = text };
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void Save() { }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static int GetInt(string key) { return Get(key, 0); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, string.Empty); }

		static T Get<T>(string key, T defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}
	}
}
