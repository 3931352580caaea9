// Jobs 7, 8 and 10: a battle from main.load_level to its result, the unit abilities, speed and camera; and the
// rules they rest on (pack release order and timing, score and stars).
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class battle_tests
{
	static string text(GameObject label)
	{
		return label.GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Runs frames (closing each wave's info window) until the condition holds or the battle is over.
	/// </summary>
	static void run_until(Func<bool> done, int max_frames = 3000)
	{
		for (int i = 0; i < max_frames && !done() && Application.loadedLevelName == "game"; i++)
		{
			host.close_wave_info();
			EngineHost.Frame(host.FRAME);
		}
	}

	[Fact]
	public void a_battle_is_won_when_the_last_wave_is_cleared_with_hp_left()
	{
		main game_main = host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		level l = g.get_level();
		battle_ui ui = g.ui;
		Assert.True(ui.wave_info_window.is_opened);
		Assert.Equal(level.speed_states.PAUSED, l.speed_state);
		Assert.Equal("Wave 1/2", text(ui.waves_tf));
		Assert.Equal("20", text(ui.hp_tf));

		run_until(() => l.hp < 20);
		Assert.Equal("19", text(ui.hp_tf));
		Assert.True(l.transform.Find("explosion(Clone)").renderer.enabled);

		run_until(() => g.get_units().current_wave == 1);
		Assert.Equal(300 + 50, l.energy);
		Assert.Equal("350", text(ui.energy_tf));
		Assert.Equal("Wave 2/2", text(ui.waves_tf));
		Assert.Equal("Wave 2 of 2", ui.wave_info_window.window_title.text);
		host.close_wave_info();
		Assert.True(ui.counter.transform.Find("3").gameObject.activeSelf);
		host.frames(1);
		Assert.True(ui.path_to_pointer.ContainsKey(l.paths[1]));
		run_until(() => g.get_units().current_unit_count > 0);
		Assert.False(ui.path_to_pointer.ContainsKey(l.paths[1]));

		run_until(() => false);
		Assert.Equal("battle_result_screen", Application.loadedLevelName);
		// 12 of 20 hp left is 60; 410 of the 490 energy the level can give is 84%, /5 is 16: 76, 3 stars.
		battle_result_data result = game_main.last_battle_result_data;
		Assert.True(result.is_win);
		Assert.Equal(12, result.hp_left);
		Assert.Equal(76, result.result_in_procents);
		Assert.Equal(3, result.stars_earned);
		Assert.Equal(24, result.currency_earned);
		Assert.Equal(24, game_main.stats.ResearchMoney);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void an_additional_submission_starts_at_1_hp_and_is_lost_and_scored_by_the_waves_reached()
	{
		main game_main = host.start();
		host.complete_tutorial();
		game g = host.start_battle(4);
		level l = g.get_level();
		Assert.Equal(1, l.hp);
		// Wave 1's units are killed as they come (as towers would); wave 2's flyers pass.
		for (int i = 0; i < 300 && g.get_units().current_wave == 0; i++)
		{
			foreach (unit u in g.units_holder.GetComponentsInChildren<unit>().Where(u => !u.is_not_targetable))
			{
				u.hit(1000);
			}
			host.close_wave_info();
			host.frames(1);
		}
		Assert.Equal(300 + 6 * 10 + 50, l.energy);
		run_until(() => false);
		Assert.Equal("battle_result_screen", Application.loadedLevelName);
		// Reached wave 2 of 2 (index 1): 1 * k^0 of 2 * k^1 research (k = 1.0885) is 1 of 2: 50%, 2 stars.
		battle_result_data result = game_main.last_battle_result_data;
		Assert.False(result.is_win);
		Assert.Equal(0, result.hp_left);
		Assert.Equal(50, result.result_in_procents);
		Assert.Equal(2, result.stars_earned);
		Assert.Equal(20, game_main.stats.ResearchMoney);
		Assert.Empty(EngineHost.exceptions);
	}

	static int released(game g, int path, unit.unit_prefab type = unit.unit_prefab.Zombie)
	{
		path p = g.get_level().paths[path];
		return g.units_holder.GetComponentsInChildren<unit>().Count(u => u.cur_path == p && u.prefab == type);
	}

	[Fact]
	public void packs_start_by_their_own_timeouts_on_each_path_and_release_no_more_than_their_count()
	{
		host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		host.close_wave_info();
		// path1: 3 zombies from 0.5 s, every 0.5 s, then a hound 0.5 s after them; path2: 2 zombies from 1 s.
		host.frames(1, 0.6f);
		Assert.Equal(1, released(g, 0));
		Assert.Equal(0, released(g, 1));
		host.frames(1, 2f);
		Assert.Equal(3, released(g, 0));
		Assert.Equal(1, released(g, 1));
		host.frames(1, 0.1f);
		host.frames(1, 0.3f);
		Assert.Equal(0, released(g, 0, unit.unit_prefab.Hound));
		host.frames(1, 0.3f);
		Assert.Equal(1, released(g, 0, unit.unit_prefab.Hound));
		Assert.Equal(3, released(g, 0));
	}
}
