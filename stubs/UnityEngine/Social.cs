// Stand-in for Unity 4's UnityEngine.Social and UnityEngine.SocialPlatforms (no platform: nobody signs in unless a test allows it).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		/// <summary>Stand-in only: false (the default) makes Authenticate refuse.</summary>
		public static bool signInAllowed;

		class Platform : ISocialPlatform, ILocalUser
		{
			public bool signedIn;

			public ILocalUser localUser { get { return this; } }
			public bool authenticated { get { return signedIn; } }

			/// Calls back at once: signed in only where a test allowed it.
			public void Authenticate(Action<bool> callback)
			{
				signedIn = signInAllowed;
				callback(signedIn);
			}

			/// Calls back at once: taken (true) only from a signed-in user.
			public void ReportProgress(string achievementID, double progress, Action<bool> callback)
			{
				callback(signedIn);
			}
		}

		static readonly Platform _platform = new Platform();

		static Social()
		{
			EngineHost.OnReset += _reset;
		}

		static void _reset()
		{
			signInAllowed = false;
			_platform.signedIn = false;
		}

		public static ISocialPlatform Active { get { return _platform; } }
	}
}
