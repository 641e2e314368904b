// Stands in for UnityEngine.Input and KeyCode: keys arrive as lines ("Escape", "Alpha1", "LeftShift+B")
// through Engine.PressKeys (the host reads them from standard input) and are down for one frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	}

	public static class Input
	{
		internal static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKey(KeyCode key) { return down.Contains(key); }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		// Called at the start of each frame: last frame's keys are released, the next queued line goes down.
		internal static void NextFrame()
		{
			down.Clear();
			if (!lines.TryDequeue(out string line)) return;
			foreach (string part in line.Split('+'))
			{
				string name = part.Trim();
				if (name.Length == 1 && char.IsDigit(name[0])) name = "Alpha" + name;
				if (Enum.TryParse(name, true, out KeyCode k) && !int.TryParse(name, out _)) down.Add(k);
				else if (name.Length > 0) Debug.LogWarning("Unknown key: " + name);
			}
		}

		internal static void Clear()
		{
			while (lines.TryDequeue(out _)) { }
			down.Clear();
		}
	}
}
