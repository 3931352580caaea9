// The start: scene `main` on a persistent data folder (first argument, or one under the system temp folder),
// the start's results, then a quit as Unity does it, which writes the player save.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "game_example");
		Directory.CreateDirectory(folder);
		bootstrap.start(folder);
		player_stats stats = main.instance.stats;
		Console.WriteLine("player save found: " + player_saved_data.is_save_data_exists);
		Console.WriteLine("language: " + Localization.instance.currentLanguage + " (system " + Application.systemLanguage + ")");
		Console.WriteLine("crystals: " + stats.RealMoney + ", research points: " + stats.ResearchMoney);
		Console.WriteLine("opened accesses: " + string.Join(",", stats.AccessOpened.Select(a => a.ToString()).ToArray()));
		Console.WriteLine("scene: " + Application.loadedLevelName);
		Application.Quit();
	}
}
