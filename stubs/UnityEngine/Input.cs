// Stand-in for the game engine's Input (4.x scripting API): a device with no touch and no mouse
// press; a key the host presses (EngineHost.PressKey, e.g. the Android back key, Escape) is down
// for the next frame and up for the one after.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public Vector2 deltaPosition { get; set; }

		public float deltaTime { get; set; }

		public int tapCount { get; set; }

		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public static class Input
	{
		public static int touchCount { get { return 0; } }

		public static Touch[] touches { get { return new Touch[0]; } }

		public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

		public static bool multiTouchEnabled { get; set; } = true;

		public static Vector3 mousePosition { get { return Vector3.zero; } }

		internal static readonly System.Collections.Generic.List<KeyCode> s_Pressed = new System.Collections.Generic.List<KeyCode>();

		private static readonly System.Collections.Generic.List<KeyCode> s_Down = new System.Collections.Generic.List<KeyCode>();

		private static readonly System.Collections.Generic.List<KeyCode> s_Up = new System.Collections.Generic.List<KeyCode>();

		// Keys pressed since the last frame go down in this one; last frame's go up.
		internal static void BeginFrame()
		{
			s_Up.Clear();
			s_Up.AddRange(s_Down);
			s_Down.Clear();
			s_Down.AddRange(s_Pressed);
			s_Pressed.Clear();
		}

		internal static void Reset()
		{
			s_Pressed.Clear();
			s_Down.Clear();
			s_Up.Clear();
		}

		public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

		public static bool GetMouseButton(int button) { return false; }

		public static bool GetMouseButtonDown(int button) { return false; }

		public static bool GetMouseButtonUp(int button) { return false; }

		public static float GetAxis(string axisName) { return 0f; }
	}
}
