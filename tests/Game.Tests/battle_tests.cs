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
}
