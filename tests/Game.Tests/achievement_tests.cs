// Achievements reported by a battle, the reward and the popup, the menu's window and the achieve screen;
// the progress rules (streak reset, grade minimum) and the player save.
using System.Linq;
using UnityEngine;
using Xunit;
using types = achievement_struct.achievement_types;

public class achievement_tests
{
	/// <summary>
	/// Looks up an achievement by type in main.instance.achievments. First throws when no entry has
	/// that type, so a missing type fails the calling test here rather than at an assertion.
	/// </summary>
	static achievement_struct of(types type)
	{
		return main.instance.achievments.First(a => a.type == type);
	}

	/// <summary>
	/// Returns the text of the child named label under every UISlider in the window, in the order
	/// GetComponentsInChildren gives them. The assertion on the window compares all four texts at
	/// once, so their order matters.
	/// </summary>
	static string[] window_counts(achievement_window window)
	{
		return window.GetComponentsInChildren<UISlider>().Select(s => s.transform.Find("label").GetComponent<UILabel>().text).ToArray();
	}

	[Fact]
	public void a_battles_progress_pays_once_shows_the_popup_and_counts_in_the_window_and_list()
	{
		main game_main = host.start();
		host.complete_tutorial();
		player_stats stats = game_main.stats;
		achievement_struct waves = of(types.pass_waves);
		// Reporting 48 waves before the battle leaves exactly two to go, so the battle's own waves
		// are what complete pass_waves.
		stats.AchievmentProgress.report_progress(48, types.pass_waves);
		// The balance is read after the early report and before the battle, so the only expected
		// rise is this achievement's crystal_reward.
		int crystals = stats.RealMoney;
		host.start_battle(2);
		popup_panel popup = null;
		// Keeps the lowest localPosition.y the popup reaches over the whole run. It starts at 0,
		// so -80 means the popup slid down and 0 means it never moved.
		float lowest = 0;
		// The battle's two waves take pass_waves to 50 of 50; the popup slides down (one border height) as it ends.
		for (int i = 0; i < 3000 && Application.loadedLevelName != "battle_result_screen"; i++)
		{
			// Closing the wave info window every frame keeps the battle going. The 3000-frame cap
			// bounds the loop if the result screen never loads.
			host.close_wave_info();
			EngineHost.Frame(host.FRAME);
			// The popup is looked up only until it is first found and then kept, so every later
			// frame measures the same popup.
			popup = popup ?? (popup_panel)Object.FindObjectOfType(typeof(popup_panel));
			lowest = System.Math.Min(lowest, popup == null ? 0 : popup.transform.localPosition.y);
		}
		Assert.Equal(-80f, lowest);
		Assert.Equal("Achievement unlocked:Veteran", popup.popup_label.text);
		Assert.Equal(waves.ico_name, popup.popup_ico_place.spriteName);
		Assert.True(stats.AchievmentProgress.is_completed_achievement(waves.gamecenter_id));
		Assert.Equal(crystals + waves.crystal_reward, stats.RealMoney);
		// A report after completion must not pay crystal_reward a second time.
		stats.AchievmentProgress.report_progress(1, types.pass_waves);
		Assert.Equal(crystals + waves.crystal_reward, stats.RealMoney);

		// Setting main.screen loads the menu; the rest of the run goes through its achievements
		// window and the achieve screen.
		game_main.screen = main.Screens.menu;
		host.until_loaded("main_menu");
		menu_ui menu = (menu_ui)main.ui;
		host.click(menu.achieve_btn);
		host.frames(1);
		achievement_window window = (achievement_window)Object.FindObjectOfType(typeof(achievement_window));
		// Expects four sliders whose labels read 3/15, 0/4, 2/7 and 1/4, in that order.
		Assert.Equal(new[] { "3/15", "0/4", "2/7", "1/4" }, window_counts(window));

		host.click(window.transform.Find("battle_btn").gameObject);
		host.until_loaded("achieve_screen");
		achivements_ui list = (achivements_ui)main.ui;
		Transform[] items = list.items_container.transform.Cast<Transform>().ToArray();
		Assert.Equal(4, items.Length);
		// Single requires exactly one earned item among the four, found by its clone name.
		Transform earned = items.Single(t => t.name == "earned_item(Clone)");
		Assert.Equal("Veteran", earned.Find("title").GetComponent<UILabel>().text);
		Assert.Equal("Survive 50 waves.", earned.Find("desc").GetComponent<UILabel>().text);
		Assert.Equal(waves.ico_name, earned.Find("ico_place").GetComponent<UISprite>().spriteName);
		Assert.Equal("3", earned.Find("real_money/Label").GetComponent<UILabel>().text);
		// The first item in the container is expected to have its title drawn at alpha 0.4.
		Assert.Equal(0.4f, items[0].Find("title").GetComponent<UILabel>().alpha);

		host.click(list.back_btn);
		host.until_loaded("main_menu");
		Assert.Empty(EngineHost.exceptions);
	}

	/// <summary>
	/// The is_reported flags the player save writes for the achievements' progress.
	/// </summary>
	static bool[] reported(player_achievment_progress progress)
	{
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		PFBinaryWriter writer = new PFBinaryWriter(stream);
		progress.write_save_data(writer);
		// Flushes before rewinding so every byte the writer buffered is in the stream when it is
		// read back.
		writer.Flush();
		stream.Position = 0;
		PFBinaryReader reader = new PFBinaryReader(stream);
		// Reads an Int32 count and then, for each entry, a string, a bool and a float. Only the
		// bool is kept; the string and float are read just to step past them. A change to the
		// layout of write_save_data breaks this helper.
		return Enumerable.Range(0, reader.ReadInt32()).Select(i => { reader.ReadString(); bool is_reported = reader.ReadBoolean(); reader.ReadSingle(); return is_reported; }).ToArray();
	}

	[Fact]
	public void the_achieve_screen_reports_progress_to_the_platform_only_once_signed_in()
	{
		main game_main = host.start();
		player_achievment_progress progress = game_main.stats.AchievmentProgress;
		// With the two machinegun openings of the start: four achievements completed, for 5 + 5 + 10 + 5 points.
		progress.report_progress(10, types.build_tower);
		progress.report_progress(5, types.sell_tower);
		// The menu's achievements window, then its battle list; the platform is asked once the doors open.
		void open_list()
		{
			host.frames(2);
			host.click(((menu_ui)main.ui).achieve_btn);
			host.frames(1);
			host.click(((achievement_window)Object.FindObjectOfType(typeof(achievement_window))).transform.Find("battle_btn").gameObject);
			host.until_loaded("achieve_screen");
			// The 30 frames give the achieve screen time to ask the platform before the back
			// button leaves it.
			host.frames(30);
			host.click(((achivements_ui)main.ui).back_btn);
			host.until_loaded("main_menu");
		}

		// Sign-in refused (the default): nothing is reported.
		open_list();
		// With sign-in refused, all four entries are still unreported after the visit.
		Assert.Equal(new[] { false, false, false, false }, reported(progress));
		Assert.False(game_main.current_splat.localUser.authenticated);

		Social.signInAllowed = true;
		open_list();
		// The same visit once sign-in is allowed reports all four. Their points add up to 25,
		// which is 5 + 5 + 10 + 5.
		Assert.Equal(new[] { true, true, true, true }, reported(progress));
		Assert.Equal(25, progress.achievements_score);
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
			// The first nine reports (i 0 to 8) are cleared here. Without that clear, the tenth
			// report would complete the achievement at i == 9. With it, the count only reaches 10
			// at i == 18 (reports 9 to 18), which the assertion below requires.
			if (i == 9)
			{
				progress.clear_progress(types.pass_waves_without_damage);
			}
			progress.report_progress(1, types.pass_waves_without_damage);
			Assert.Equal(i == 18, progress.is_completed_achievement(clean.gamecenter_id));
		}
		int crystals = game_main.stats.RealMoney;
		// After completion, clearing the streak and reporting again must leave it completed and
		// pay nothing.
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
		// Quitting before the reset, which keeps saves, means the save read back on start holds
		// these reports.
		Application.Quit();

		host.reset(keep_saves: true);
		bootstrap.start(host.save_folder);
		player_achievment_progress progress = main.instance.stats.AchievmentProgress;
		Assert.Equal(crystals, main.instance.stats.RealMoney);
		Assert.True(progress.is_completed_achievement("build_towers_10"));
		// A report of 100 through the achievement-struct overload, for an achievement that is
		// already done. The two frames give any payout time to happen, and none may.
		progress.report_progress(100, main.instance.achievments.First(a => a.gamecenter_id == "build_towers_10"));
		host.frames(2);
		Assert.Equal(crystals, main.instance.stats.RealMoney);
		// 10 earlier waves plus 39 makes 49, which is not enough for pass_waves_50. The next
		// single report makes 50 and completes it.
		progress.report_progress(39, types.pass_waves);
		Assert.False(progress.is_completed_achievement("pass_waves_50"));
		progress.report_progress(1, types.pass_waves);
		Assert.True(progress.is_completed_achievement("pass_waves_50"));
	}

	[Fact]
	public void a_win_earns_the_grade_achievement_only_when_every_standing_tower_has_the_grade()
	{
		main game_main = host.start();
		host.complete_tutorial();
		level l = host.start_battle(2).get_level();
		bool earned(params string[] towers)
		{
			l.buildings.Clear();
			foreach (string name in towers)
			{
				l.buildings[new Vector2(l.buildings.Count, 0)] = host.prefab(name, go => go.AddComponent<machinegun>().stats = game_main.get_tower_info(name));
			}
			l.process_level_end(true);
			return game_main.stats.AchievmentProgress.is_completed_achievement(of(types.upgrade_all_towers_to_grade).gamecenter_id);
		}
		// No standing towers at all must not earn the achievement.
		Assert.False(earned());
		// A fire1 beside machinegun3 is one tower short of the grade, so this is not earned.
		Assert.False(earned("machinegun3", "fire1"));
		Assert.True(earned("machinegun3", "fire3"));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_first_report_past_the_target_pays_the_save_keeps_what_was_reported_and_a_plain_text_is_all_title()
	{
		main game_main = host.start();
		Social.signInAllowed = true;
		// Signs in with a callback that reports the progress at once, so the completion below can
		// be reported.
		game_main.current_splat.localUser.Authenticate(ok => game_main.stats.AchievmentProgress.try_report_achievement_progress());
		int crystals = game_main.stats.RealMoney;
		// 12 towers of 10 in one report.
		game_main.stats.AchievmentProgress.report_progress(12, types.build_tower);
		Assert.True(game_main.stats.AchievmentProgress.is_completed_achievement("build_towers_10"));
		Assert.Equal(crystals + of(types.build_tower).crystal_reward, game_main.stats.RealMoney);
		Application.Quit();

		// Read back while not signed in.
		host.reset(keep_saves: true);
		bootstrap.start(host.save_folder);
		// Read back while signed out, all three entries keep the is_reported flags that were
		// saved.
		Assert.Equal(new[] { true, true, true }, reported(main.instance.stats.AchievmentProgress));

		// A language text without the '|' between title and description.
		of(types.build_tower).localization_key = "achievements.untranslated";
		host.frames(2);
		host.click(((menu_ui)main.ui).achieve_btn);
		host.frames(1);
		host.click(((achievement_window)Object.FindObjectOfType(typeof(achievement_window))).transform.Find("battle_btn").gameObject);
		host.until_loaded("achieve_screen");
		Transform item = ((achivements_ui)main.ui).items_container.transform.Cast<Transform>().Single(t => t.name == "earned_item(Clone)");
		// With no separator the title label shows the whole text and the description label stays
		// empty.
		Assert.Equal("achievements.untranslated", item.Find("title").GetComponent<UILabel>().text);
		Assert.Equal("", item.Find("desc").GetComponent<UILabel>().text);
		Assert.Empty(EngineHost.exceptions);
	}
}
