// Stand-in for Unity 4's UnityEngine.Debug (messages go to Application.RegisterLogCallback's handler).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// Settable by the host (stand-in only); false by default, as in a release build.
		public static bool isDebugBuild { get; set; }

		public static void Log(object message)
		{
			Application.Log(Text(message), "", LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Application.Log(Text(message), Environment.StackTrace, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Application.Log(Text(message), Environment.StackTrace, LogType.Error);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}
}
