// Stand-in for 2D Toolkit 1's tk2dSystem (the chosen asset platform, e.g. "1x" or "2x").
public static class tk2dSystem
{
	public static string CurrentPlatform { get; set; }
}
