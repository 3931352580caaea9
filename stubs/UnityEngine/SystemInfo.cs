// Stand-in for Unity 4's UnityEngine.SystemInfo (fixed values of an invented phone).
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string deviceName { get { return "standin"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
		public static string operatingSystem { get { return "Android OS 4.0.4 / API-15"; } }
	}
}
