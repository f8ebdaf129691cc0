// Stands in for the Unity engine: UnityEngine.Input. No device here: EngineHost.SetMouse/SetKey set the
// state, and each frame works out what went down or up since the last one. There are no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// BeginFrame compares the state set through EngineHost with the previous frame's held state,
	/// so a press or release shows as Down or Up for one frame only.
	/// </summary>
	public static class Input
	{
		internal static Vector3 s_MousePosition;
		internal static readonly bool[] s_Buttons = new bool[3];
		static readonly bool[] s_Held = new bool[3];
		static readonly bool[] s_Down = new bool[3];
		static readonly bool[] s_Up = new bool[3];
		internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static bool GetMouseButton(int button) { return s_Held[button]; }
		public static bool GetMouseButtonDown(int button) { return s_Down[button]; }
		public static bool GetMouseButtonUp(int button) { return s_Up[button]; }

		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }
		/// <summary>
		/// Always false here, whereas Unity reports whether the device supports touch.
		/// </summary>
		public static bool touchSupported { get { return false; } }
		public static bool multiTouchEnabled { get; set; } = true;

		public static bool GetKey(KeyCode key) { return s_KeysHeld.Contains(key) || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && s_Held[key - KeyCode.Mouse0]); }
		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key) || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && s_Down[key - KeyCode.Mouse0]); }
		public static bool GetKeyUp(KeyCode key) { return s_KeysUp.Contains(key) || (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && s_Up[key - KeyCode.Mouse0]); }
		public static bool anyKeyDown { get { return s_KeysDown.Count > 0 || s_Down[0] || s_Down[1] || s_Down[2]; } }

		internal static void BeginFrame()
		{
			for (int i = 0; i < 3; i++)
			{
				s_Down[i] = s_Buttons[i] && !s_Held[i];
				s_Up[i] = !s_Buttons[i] && s_Held[i];
				s_Held[i] = s_Buttons[i];
			}
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			foreach (KeyCode k in s_Keys) if (!s_KeysHeld.Contains(k)) s_KeysDown.Add(k);
			foreach (KeyCode k in s_KeysHeld) if (!s_Keys.Contains(k)) s_KeysUp.Add(k);
			s_KeysHeld.Clear();
			s_KeysHeld.UnionWith(s_Keys);
		}

		internal static void Reset()
		{
			s_MousePosition = Vector3.zero;
			for (int i = 0; i < 3; i++) s_Buttons[i] = s_Held[i] = s_Down[i] = s_Up[i] = false;
			s_Keys.Clear();
			s_KeysHeld.Clear();
			s_KeysDown.Clear();
			s_KeysUp.Clear();
		}
	}
}
