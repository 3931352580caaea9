// Stand-in for Unity 4's UnityEngine.Input (state the host sets: keys pressed for a frame, mouse, touches, gyro).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> _next = new HashSet<KeyCode>();
		static Touch[] _touches = new Touch[0];
		static Gyroscope _gyro = new Gyroscope();

		public static bool GetKeyDown(KeyCode key)
		{
			return _down.Contains(key);
		}

		/// Settable by the host (stand-in only).
		public static Vector3 mousePosition { get; set; }

		/// Settable by the host (stand-in only); kept until changed.
		public static Touch[] touches
		{
			get { return _touches; }
			set { _touches = value ?? new Touch[0]; }
		}

		public static int touchCount { get { return _touches.Length; } }

		public static Touch GetTouch(int index)
		{
			return _touches[index];
		}

		public static Gyroscope gyro { get { return _gyro; } }

		internal static void Press(KeyCode key)
		{
			_next.Add(key);
		}

		internal static void BeginFrame()
		{
			_down.UnionWith(_next);
			_next.Clear();
		}

		internal static void EndFrame()
		{
			_down.Clear();
		}

		internal static void ResetState()
		{
			_down.Clear();
			_next.Clear();
			_touches = new Touch[0];
			_gyro = new Gyroscope();
			mousePosition = Vector3.zero;
		}
	}
}
