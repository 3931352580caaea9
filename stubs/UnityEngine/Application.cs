// Stand-in for Unity 4's UnityEngine.Application (levels, log callback, URLs, quit; state the host sets and reads).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "standin-persistent-" + Environment.ProcessId);
		static LogCallback _logCallback;
		static bool _inCallback;

		/// Settable by the host (stand-in only); the folder is created when set or first read.
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set
			{
				_persistentDataPath = value;
				Directory.CreateDirectory(value);
			}
		}

		/// Settable by the host (stand-in only).
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool runInBackground { get; set; }
		public static string loadedLevelName { get; internal set; } = "";

		/// Stand-in only: the URLs OpenURL was given.
		public static readonly List<string> openedUrls = new List<string>();
		/// Stand-in only: Quit was called.
		public static bool isQuitRequested { get; internal set; }

		/// Destroys every object not kept by DontDestroyOnLoad, then builds the scene the host registered.
		public static void LoadLevel(string name)
		{
			EngineHost.LoadScene(name);
		}

		/// The same load, on the next frame.
		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return EngineHost.LoadSceneAsync(levelName);
		}

		public static void OpenURL(string url)
		{
			openedUrls.Add(url);
		}

		/// Sends OnApplicationQuit to every object and records the request.
		public static void Quit()
		{
			EngineHost.SendToAll("OnApplicationQuit");
			isQuitRequested = true;
		}

		/// Debug.Log* messages go to handler (one at a time, as in Unity 4).
		public static void RegisterLogCallback(LogCallback handler)
		{
			_logCallback = handler;
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = _logCallback;
			if (callback == null || _inCallback)
				return;
			_inCallback = true;
			try
			{
				callback(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				EngineHost.exceptions.Add(e);
				Console.Error.WriteLine("[engine] log callback: " + e);
			}
			finally
			{
				_inCallback = false;
			}
		}

		internal static void ResetState()
		{
			_logCallback = null;
			_inCallback = false;
			systemLanguage = SystemLanguage.English;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			runInBackground = false;
			loadedLevelName = "";
			openedUrls.Clear();
			isQuitRequested = false;
		}
	}
}
