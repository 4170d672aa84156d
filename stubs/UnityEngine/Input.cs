// Stand-in for the game engine: Input and Screen. No device is attached and there is no window:
// the screen has a fixed size, and no key, button or touch is ever down.
using System;

namespace UnityEngine
{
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
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		FaceUp = 5,
		FaceDown = 6
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly Touch[] noTouches = new Touch[0];

		/// <summary>
		/// Key and mouse button queries always give false and GetAxis always gives 0 in this stub,
		/// unlike Unity, which reports the attached devices.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }

		public static Vector3 mousePosition { get; private set; }

		// For the host: where the pointer is on the screen. The game's scripts never call this.
		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}
		public static int touchCount { get { return noTouches.Length; } }

		public static Touch GetTouch(int index)
		{
			return noTouches[index];
		}

		// lying still, face up
		public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
		/// <summary>
		/// This is always Unknown here, whereas Unity reports the device's actual orientation.
		/// </summary>
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Width, height and dpi are fixed in this stub; Unity reports the real screen or window.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static float dpi { get { return 132f; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}
}
