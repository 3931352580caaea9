// Stand-in for Unity 4's immediate-mode GUI: GUI, GUILayout, GUISkin, GUIStyle (nothing drawn; the host clicks by text).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		/// Stand-in only: texts of the buttons and toggles the host clicks this frame (cleared after it).
		public static readonly HashSet<string> clicked = new HashSet<string>();

		public static Matrix4x4 matrix { get; set; }

		/// Calls func for the window's contents; the rect is returned unchanged.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			func(id);
			return clientRect;
		}

		public static void DragWindow()
		{
		}
	}

	public static class GUILayout
	{
		/// True when the host clicked the button with this text.
		public static bool Button(string text, GUIStyle style)
		{
			return GUI.clicked.Contains(text);
		}

		/// The value, flipped when the host clicked the toggle with this text.
		public static bool Toggle(bool value, string text, GUIStyle style)
		{
			return GUI.clicked.Contains(text) ? !value : value;
		}
	}

	public class GUIStyle
	{
		public float fixedHeight { get; set; }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle toggle { get; set; } = new GUIStyle();
		public GUIStyle window { get; set; } = new GUIStyle();
	}
}
