// Stand-in for Unity 4's UnityEngine.Time (engine clock, advanced by EngineHost.Frame).
namespace UnityEngine
{
	public static class Time
	{
		static float _timeScale = 1f;

		/// Game seconds of this frame: the frame's real seconds times timeScale.
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value < 0f ? 0f : value; }
		}

		/// Game seconds since the start.
		internal static float time;
		internal static int frameCount;

		internal static void ResetState()
		{
			deltaTime = 0f;
			realtimeSinceStartup = 0f;
			_timeScale = 1f;
			time = 0f;
			frameCount = 0;
		}
	}
}
