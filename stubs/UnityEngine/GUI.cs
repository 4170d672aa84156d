// Stand-in for the game engine: the immediate-mode GUI (GUI, GUILayout, styles, skins, events,
// text editor). There is no window: nothing is drawn, no button is clicked, fields keep their text.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12
	}

	public enum FocusType
	{
		Passive = 2
	}

	public enum TextClipping
	{
		Overflow = 0,
		Clip = 1
	}

	public class Event
	{
		static readonly Event none = new Event();

		public EventType type = EventType.Ignore;
		public KeyCode keyCode = KeyCode.None;

		// no input arrives, so the current event is always one to ignore
		public static Event current
		{
			get { return none; }
		}

		public void Use()
		{
			type = EventType.Used;
		}
	}

	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }

	}

	[Serializable]
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	[Serializable]
	public class GUIContent
	{
		public string text = "";

		public static GUIContent none
		{
			get { return new GUIContent(""); }
		}

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// The tooltip is dropped here, while Unity's GUIContent keeps it in its tooltip field.
		/// </summary>
		public GUIContent(string text, string tooltip)
		{
			this.text = text;
		}

	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public RectOffset margin = new RectOffset(4, 4, 2, 2);
		public RectOffset padding = new RectOffset(2, 2, 2, 2);
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public TextClipping clipping = TextClipping.Overflow;
		public FontStyle fontStyle = FontStyle.Normal;
		public int fontSize;
		public bool wordWrap;
		public bool stretchWidth = true;
		public float fixedWidth;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			// The normal state object is shared with the source, so setting textColor on the copy
			// also changes the original; a Unity copy gets its own state.
			normal = other.normal;
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			alignment = other.alignment;
			clipping = other.clipping;
			fontStyle = other.fontStyle;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			stretchWidth = other.stretchWidth;
			fixedWidth = other.fixedWidth;
		}

		// the height of one line of text in this style
		public float lineHeight
		{
			// No font is measured, unlike Unity: with fontSize 0 the height is 13 + 3 = 16.
			get { return (fontSize > 0 ? fontSize : 13) + 3f; }
		}

		// the size the content needs: a fixed-width font measure of its text
		public Vector2 CalcSize(GUIContent content)
		{
			string text = content == null ? "" : content.text ?? "";
			int longest = 0, lines = 1, run = 0;
			foreach (char ch in text)
			{
				if (ch == '\n')
				{
					lines++;
					run = 0;
					continue;
				}
				run++;
				longest = Math.Max(longest, run);
			}
			// For the text ab, a newline, then cde at fontSize 0: the longest run is 3 over two
			// lines and each character is 7.8 wide, giving 3 × 7.8 + 4 = 27.4 by 2 × 16 + 4 = 36,
			// where Unity measures the real glyphs.
			float charWidth = (fontSize > 0 ? fontSize : 13) * 0.6f;
			float w = fixedWidth > 0f ? fixedWidth : longest * charWidth + padding.horizontal;
			float h = lines * lineHeight + padding.vertical;
			return new Vector2(w, h);
		}

	}

	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle window = new GUIStyle { name = "window", padding = new RectOffset(8, 8, 18, 8) };

		public GUIStyle GetStyle(string styleName)
		{
			// Only these four styles are searched, where a Unity skin also holds text fields,
			// toggles, scrollbars and custom styles.
			foreach (GUIStyle s in new GUIStyle[] { box, label, button, window })
			{
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
					return s;
			}
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}

	public static class GUIUtility
	{
		static int nextControlID = 1;
		static readonly Dictionary<int, object> stateObjects = new Dictionary<int, object>();

		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }

		// the clipboard of this program
		internal static string systemCopyBuffer { get; set; } = "";

		public static int GetControlID(FocusType focus)
		{
			// The focus type is ignored and IDs only count up, whereas Unity gives a control the
			// same ID in each GUI pass, so GetStateObject here finds no earlier state for a fresh
			// ID.
			return nextControlID++;
		}

		// the state object of that type kept for a control
		public static object GetStateObject(Type t, int controlID)
		{
			object o;
			if (!stateObjects.TryGetValue(controlID, out o) || !t.IsInstanceOfType(o))
			{
				o = Activator.CreateInstance(t);
				stateObjects[controlID] = o;
			}
			return o;
		}
	}

	public class TextEditor
	{
		public GUIContent content = new GUIContent();
		public int cursorIndex;
		public int selectIndex;

		public void SelectAll()
		{
			selectIndex = 0;
			cursorIndex = (content.text ?? "").Length;
		}

		public void MoveTextEnd()
		{
			cursorIndex = selectIndex = (content.text ?? "").Length;
		}

		// the selected text goes to the clipboard
		public void Copy()
		{
			if (cursorIndex == selectIndex)
				return;
			string t = content.text ?? "";
			int from = Math.Min(cursorIndex, selectIndex), to = Math.Min(Math.Max(cursorIndex, selectIndex), t.Length);
			GUIUtility.systemCopyBuffer = from >= to ? "" : t.Substring(from, to - from);
		}
	}

	public static class GUI
	{
		static GUISkin currentSkin;

		public delegate void WindowFunction(int id);

		public static GUISkin skin
		{
			get
			{
				if (currentSkin == null)
				{
					currentSkin = new GUISkin();
					currentSkin.name = "GameSkin";
				}
				return currentSkin;
			}
			set { currentSkin = value; }
		}

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		static string nextControlName;
		static string focusedControl = "";

		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, GUIContent content) { }

		// nothing is clicked without a window
		public static bool Button(Rect position, string text) { return false; }

		public static string TextField(Rect position, string text) { return TakeName(text); }

		static string TakeName(string text)
		{
			nextControlName = null;
			return text;
		}

		// the window's contents run, drawing nothing
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
		{
			func(id);
			return clientRect;
		}
		public static void DragWindow() { }
		public static void BringWindowToFront(int windowID) { }

		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void SetNextControlName(string name)
		{
			nextControlName = name;
		}

		public static string GetNameOfFocusedControl()
		{
			return focusedControl;
		}

		// with no window to hold the focus, the request is kept as the focused name
		public static void FocusControl(string name)
		{
			focusedControl = name ?? "";
		}
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
	}
}
