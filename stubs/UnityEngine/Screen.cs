// Stand-in for Unity 4's UnityEngine.Screen (sizes the host sets; 960x640 at 160 dpi by default).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 960;
		public static int height { get; set; } = 640;
		public static float dpi { get; set; } = 160f;
		public static int sleepTimeout { get; set; } = -2;
	}
}
