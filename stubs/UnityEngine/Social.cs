// Stand-in for Unity 4's UnityEngine.Social and UnityEngine.SocialPlatforms (no platform: never signed in).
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
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class Platform : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public bool authenticated { get { return false; } }

			/// Calls back at once with false: not signed in.
			public void Authenticate(Action<bool> callback)
			{
				callback(false);
			}
		}

		static readonly Platform _platform = new Platform();

		public static ISocialPlatform Active { get { return _platform; } }
	}
}
