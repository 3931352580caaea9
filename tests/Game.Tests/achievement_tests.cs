// Job 17: achievements reported by a battle, the reward and the popup, the menu's window and the achieve screen;
// the progress rules (streak reset, grade minimum) and the player save.
using System.Linq;
using UnityEngine;
using Xunit;
using types = achievement_struct.achievement_types;

public class achievement_tests
{
	static achievement_struct of(types type)
	{
		return main.instance.achievments.First(a => a.type == type);
	}

	static string[] window_counts(achievement_window window)
	{
		return window.GetComponentsInChildren<UISlider>().Select(s => s.transform.Find("label").GetComponent<UILabel>().text).ToArray();
	}

	[Fact]
	public void a_battles_progress_pays_once_shows_the_popup_and_counts_in_the_window_and_list()
	{
		main game_main = host.start();
		player_stats stats = game_main.stats;
		achievement_struct waves = of(types.pass_waves);
		int crystals = stats.RealMoney;
		for (int i = 0; i < 50; i++)
		{
			stats.AchievmentProgress.report_progress(1, types.pass_waves);
		}
		Assert.True(stats.AchievmentProgress.is_completed_achievement(waves.gamecenter_id));
		Assert.Equal(crystals + waves.crystal_reward, stats.RealMoney);
		stats.AchievmentProgress.report_progress(1, types.pass_waves);
		Assert.Equal(crystals + waves.crystal_reward, stats.RealMoney);

		popup_panel popup = (popup_panel)Object.FindObjectOfType(typeof(popup_panel));
		Assert.Equal("Achievement unlocked:Veteran", popup.popup_label.text);
		Assert.Equal(waves.ico_name, popup.popup_ico_place.spriteName);
		float lowest = 0;
		for (int i = 0; i < 60; i++)
		{
			host.frames(1);
			lowest = System.Math.Min(lowest, popup.transform.localPosition.y);
		}
		Assert.Equal(-80f, lowest);

		menu_ui menu = (menu_ui)main.ui;
		host.click(menu.achieve_btn);
		host.frames(1);
		achievement_window window = (achievement_window)Object.FindObjectOfType(typeof(achievement_window));
		Assert.Equal(new[] { "3/15", "0/4", "2/7", "1/4" }, window_counts(window));

		host.click(window.transform.Find("battle_btn").gameObject);
		host.until_loaded("achieve_screen");
		achivements_ui list = (achivements_ui)main.ui;
		Transform[] items = list.items_container.transform.Cast<Transform>().ToArray();
		Assert.Equal(4, items.Length);
		Transform earned = items.Single(t => t.name == "earned_item(Clone)");
		Assert.Equal("Veteran", earned.Find("title").GetComponent<UILabel>().text);
		Assert.Equal("Survive 50 waves.", earned.Find("desc").GetComponent<UILabel>().text);
		Assert.Equal(waves.ico_name, earned.Find("ico_place").GetComponent<UISprite>().spriteName);
		Assert.Equal("3", earned.Find("real_money/Label").GetComponent<UILabel>().text);
		Assert.Equal(0.4f, items[0].Find("title").GetComponent<UILabel>().alpha);

		host.click(list.back_btn);
		host.until_loaded("main_menu");
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_damaged_wave_resets_an_unfinished_clean_streak_and_leaves_a_finished_one()
	{
		main game_main = host.start();
		player_achievment_progress progress = game_main.stats.AchievmentProgress;
		achievement_struct clean = of(types.pass_waves_without_damage);
		for (int i = 0; i < 19; i++)
		{
			if (i == 9)
			{
				progress.clear_progress(types.pass_waves_without_damage);
			}
			progress.report_progress(1, types.pass_waves_without_damage);
			Assert.Equal(i == 18, progress.is_completed_achievement(clean.gamecenter_id));
		}
		int crystals = game_main.stats.RealMoney;
		progress.clear_progress(types.pass_waves_without_damage);
		progress.report_progress(1, types.pass_waves_without_damage);
		Assert.True(progress.is_completed_achievement(clean.gamecenter_id));
		Assert.Equal(crystals, game_main.stats.RealMoney);
	}

	[Fact]
	public void the_player_save_keeps_progress_and_pays_nothing_again_on_load()
	{
		main game_main = host.start();
		for (int i = 0; i < 10; i++)
		{
			game_main.stats.AchievmentProgress.report_progress(1, types.build_tower);
			game_main.stats.AchievmentProgress.report_progress(1, types.pass_waves);
		}
		int crystals = game_main.stats.RealMoney;
		Application.Quit();

		host.reset(keep_saves: true);
		bootstrap.start(host.save_folder);
		player_achievment_progress progress = main.instance.stats.AchievmentProgress;
		Assert.Equal(crystals, main.instance.stats.RealMoney);
		Assert.True(progress.is_completed_achievement("build_towers_10"));
		progress.report_progress(39, types.pass_waves);
		Assert.False(progress.is_completed_achievement("pass_waves_50"));
		progress.report_progress(1, types.pass_waves);
		Assert.True(progress.is_completed_achievement("pass_waves_50"));
	}
}
