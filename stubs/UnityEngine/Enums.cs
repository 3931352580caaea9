// Stand-in for Unity 4's UnityEngine enums KeyCode, TouchPhase, LogType, NetworkReachability, SystemLanguage, DeviceType.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		F4 = 285,
		F5 = 286,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	/// Only the languages the game tells apart (the rest read as Unknown); numbers as Unity's.
	public enum SystemLanguage
	{
		Belarusian = 3,
		English = 10,
		Russian = 30,
		Ukrainian = 38,
		Unknown = 40,
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop,
	}
}
