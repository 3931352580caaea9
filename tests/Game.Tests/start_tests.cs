// The bootstrap scene `main` starts (new player, then from the player save), and the save-file rules.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class start_tests
{
	[Fact]
	public void start_makes_a_new_player_then_loads_the_saved_one()
	{
		main game_main = host.start();
		Assert.Equal("main_menu", Application.loadedLevelName);
		Assert.Equal(main.Screens.menu, game_main.screen);
		Assert.Equal("English", Localization.instance.currentLanguage);
		// Nothing is saved yet at this point; the second test shows the file appears only after
		// Application.Quit.
		Assert.False(player_saved_data.is_save_data_exists);
		player_stats stats = game_main.stats;
		Assert.Equal(game_main.start_real_money, stats.RealMoney);
		Assert.Equal(game_main.start_accesses, stats.AccessOpened);
		foreach (string value in new[] { "machinegun1", "machinegun2" })
		{
			achievement_struct achievement = game_main.achievments.First(a => a.value == value);
			Assert.True(stats.AchievmentProgress.is_completed_achievement(achievement.gamecenter_id));
		}
		stats.RealMoney = 77;
		stats.ResearchMoney = 5;
		// Quitting writes the save that the restart below reads back.
		Application.Quit();

		host.reset(keep_saves: true);
		// Set before bootstrap runs, so the loaded language follows the system language rather
		// than the earlier English.
		Application.systemLanguage = SystemLanguage.Russian;
		bootstrap.start(host.save_folder);
		game_main = main.instance;
		Assert.Equal("Russian", Localization.instance.currentLanguage);
		Assert.Equal("main_menu", Application.loadedLevelName);
		Assert.Equal(77, game_main.stats.RealMoney);
		Assert.Equal(5, game_main.stats.ResearchMoney);
		// The accesses are unchanged from the start ones and come back from the save.
		Assert.Equal(new[] { 1, 11, 12 }, game_main.stats.AccessOpened);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void an_empty_save_or_another_version_counts_as_none()
	{
		host.start();
		Application.Quit();
		Assert.True(player_saved_data.is_save_data_exists);

		File.WriteAllBytes(player_saved_data.PATH, new byte[0]);
		// An empty file is treated as no save but is left on disk.
		Assert.False(player_saved_data.is_save_data_exists);
		Assert.True(File.Exists(player_saved_data.PATH));

		using (BinaryWriter writer = new BinaryWriter(File.Create(player_saved_data.PATH)))
		{
			writer.Write("0.9v");
		}
		// A file holding a different leading string is rejected too, and this check deletes it.
		Assert.False(player_saved_data.is_save_data_exists);
		Assert.False(File.Exists(player_saved_data.PATH));
	}

	[Fact]
	public void the_loading_doors_report_one_open_and_one_close_per_screen_change()
	{
		main game_main = host.start();
		int opened = 0, closed = 0;
		game_main.loader.OnOpenAnimationDone += () => opened++;
		game_main.loader.OnCloseAnimationStart += () => closed++;
		game_main.screen = main.Screens.map;
		host.until_loaded("map_screen");
		// 90 frames let both door animations finish before the counts are read.
		host.frames(90);
		Assert.Equal(new[] { 1, 1 }, new[] { opened, closed });
	}
}
