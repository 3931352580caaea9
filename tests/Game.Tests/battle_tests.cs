// A battle from main.load_level to its result, the unit abilities, speed and camera; and the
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

		host.run_battle_until(() => l.hp < 20);
		Assert.Equal("19", text(ui.hp_tf));
		Assert.True(l.transform.Find("explosion(Clone)").renderer.enabled);

		host.run_battle_until(() => g.get_units().current_wave == 1);
		Assert.Equal(300 + 50, l.energy);
		Assert.Equal("350", text(ui.energy_tf));
		Assert.Equal("Wave 2/2", text(ui.waves_tf));
		Assert.Equal("Wave 2 of 2", ui.wave_info_window.window_title.text);
		host.close_wave_info();
		Assert.True(ui.counter.transform.Find("3").gameObject.activeSelf);
		host.frames(1);
		Assert.True(ui.path_to_pointer.ContainsKey(l.paths[1]));
		host.run_battle_until(() => g.get_units().current_unit_count > 0);
		Assert.False(ui.path_to_pointer.ContainsKey(l.paths[1]));

		host.run_battle_until(() => false);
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
		host.run_battle_until(() => false);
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

	[Fact]
	public void pause_2x_and_F5_set_the_speed_and_drag_and_pinch_move_the_camera_inside_the_level()
	{
		host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		level l = g.get_level();
		battle_ui ui = g.ui;
		host.close_wave_info();
		Assert.Equal(1f, Time.timeScale);
		// Running: the pause button is shown, not the unpause one; paused, the other way round.
		Assert.True(ui.pause_btn.activeSelf);
		Assert.False(ui.unpause_btn.activeSelf);
		host.click(ui.speedup_btn);
		Assert.Equal(level.speed_states.SPEEDUP, l.speed_state);
		Assert.Equal(2f, Time.timeScale);
		Assert.True(ui.speedown_btn.activeSelf);
		Assert.True(ui.pause_btn.activeSelf);
		host.click(ui.pause_btn);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(ui.pause_btn.activeSelf);
		Assert.True(ui.unpause_btn.activeSelf);
		host.click(ui.unpause_btn);
		Assert.Equal(level.speed_states.NORMAL, l.speed_state);
		Assert.True(ui.pause_btn.activeSelf);
		Assert.False(ui.unpause_btn.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		EngineHost.PressKey(KeyCode.F5);
		host.frames(1);
		Assert.Equal(2f, Time.timeScale);

		// The level (1280x960) fills the 960x640 screen at zoom 0.75; a pinch from 120 to 160 px zooms by 4/3.
		camera cam = g.main_camera;
		Assert.Equal(0.75f, cam.zoom, 3);
		Input.touches = new[] { new Touch(new Vector2(400, 320), new Vector2(-20, 0), TouchPhase.Moved), new Touch(new Vector2(560, 320), new Vector2(20, 0), TouchPhase.Moved) };
		host.frames(1);
		Assert.Equal(1f, cam.zoom, 3);
		host.frames(3);
		Assert.Equal(0.75f * 1.75f, cam.zoom, 3);
		Input.touches = null;
		host.frames(1);

		// A one-finger drag of 100 px moves the view by 100 * 0.75 / zoom, and never past the level's edges.
		GameObject fall_through = UICamera.fallThrough;
		Vector3 start = cam.transform.position;
		Input.mousePosition = new Vector3(480, 320);
		fall_through.SendMessage("OnPress", true);
		Input.mousePosition = new Vector3(380, 220);
		fall_through.SendMessage("OnDrag", new Vector2(-100, -100));
		Assert.Equal(start.x + 100 / 1.75f, cam.transform.position.x, 2);
		Assert.Equal(start.y + 100 / 1.75f, cam.transform.position.y, 2);
		Input.mousePosition = new Vector3(-5000, -5000);
		fall_through.SendMessage("OnDrag", new Vector2(-5380, -5220));
		Rect view = cam.get_camera().ScreenExtents;
		Assert.Equal(1280f, cam.transform.position.x + view.xMax, 2);
		Assert.Equal(960f, cam.transform.position.y + view.y, 2);
		Assert.Empty(EngineHost.exceptions);
	}

	/// <summary>
	/// A unit released on a path as a pack releases one (the unit count first, then unit.create).
	/// </summary>
	static unit spawn(game g, unit.unit_prefab type, int path = 0)
	{
		g.get_units().current_unit_count++;
		return unit.create(g.units_holder, g.get_level().paths[path], type).GetComponent<unit>();
	}

	static int larvae(game g)
	{
		return g.units_holder.GetComponentsInChildren<unit>().Count(u => u.prefab == unit.unit_prefab.larva);
	}

	[Fact]
	public void unit_abilities_do_their_work_in_a_battle()
	{
		host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		host.close_wave_info();

		unit shielded = spawn(g, unit.unit_prefab.Brute);
		shielded.hit(30);
		Assert.Equal(100f, shielded.life);
		shielded.hit(30);
		Assert.Equal(90f, shielded.life);

		unit regenerating = spawn(g, unit.unit_prefab.Hound);
		regenerating.hit(50);
		unit rushing = spawn(g, unit.unit_prefab.Ramper);
		rushing.hit(10);
		Assert.Equal(300f, rushing.speed);

		unit second_chance = spawn(g, unit.unit_prefab.Crosslinked);
		second_chance.hit(150);
		Assert.Equal(100f, second_chance.life);
		second_chance.hit(150);
		Assert.True(second_chance.is_not_targetable);

		unit door = spawn(g, unit.unit_prefab.DORR);
		door.hit(40);
		Assert.False(door.is_flying);
		door.hit(20);
		Assert.True(door.is_flying);

		int count = g.get_units().current_unit_count;
		spawn(g, unit.unit_prefab.MOTHER).hit(1000);
		Assert.Equal(2, larvae(g));
		Assert.Equal(count - 1 + 2 + 1, g.get_units().current_unit_count);
		Assert.Equal(0f, g.units_holder.GetComponentsInChildren<unit>().First(u => u.prefab == unit.unit_prefab.larva).hit(10));

		unit corpse = spawn(g, unit.unit_prefab.Corpse, 1);
		unit passer_by = spawn(g, unit.unit_prefab.Zombie, 1);
		corpse.hit(1000);
		Assert.Single(g.get_clouds());
		unit spawner = spawn(g, unit.unit_prefab.spawner);

		host.frames(20);
		Assert.Equal(60f, regenerating.life);
		Assert.True(passer_by.life < 100f);
		host.frames(20);
		Assert.Equal(200f, rushing.speed);
		Assert.StartsWith("fly", door.sprite.CurrentClip.name);
		Assert.Equal(2, larvae(g));
		host.frames(10);
		Assert.Equal(3, larvae(g));
		Assert.Empty(EngineHost.exceptions);
	}
	[Fact]
	public void a_cloud_that_ends_lets_a_unit_it_held_be_hit_by_the_next_cloud()
	{
		game g = host.battle();
		// A corpse dies at path2's start; a unit held there by a full slow comes into its cloud shortly before it ends.
		spawn(g, unit.unit_prefab.Corpse, 1).hit(1000);
		host.frames(50);
		unit held = spawn(g, unit.unit_prefab.Zombie, 1);
		held.slow_down(100, 30);
		host.frames(30);
		Assert.False(g.get_clouds()[0].renderer.enabled);
		Assert.True(held.life < 100f);
		float life = held.life;
		spawn(g, unit.unit_prefab.Corpse, 1).hit(1000);
		host.frames(10);
		Assert.True(held.life < life);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_stronger_slow_takes_its_share_of_the_base_speed_and_its_tint_lasts_until_it_ends()
	{
		game g = host.battle();
		unit u = spawn(g, unit.unit_prefab.Zombie);
		Color blue = new Color(0.5f, 0.5f, 1f, 1f), cyan = new Color(0.5f, 1f, 1f, 1f);
		// A grade 1 freezer's slow (30% for 2 s), then a grade 3 one's (50% for 3 s): half the speed and the clip's rate.
		u.slow_down(30, 2, blue);
		host.frames(3);
		u.slow_down(50, 3, cyan);
		Assert.Equal(100f, u.speed);
		Assert.Equal(15f, u.sprite.ClipFps);
		// The first slow's end leaves the second one's tint; the second's end turns the unit white, as later slows' ends do.
		host.frames(60);
		Assert.Equal(cyan, u.sprite.color);
		host.frames(32);
		Assert.Equal(Color.white, u.sprite.color);
		Assert.Equal(200f, u.speed);
		u.slow_down(30, 1, blue);
		host.frames(32);
		Assert.Equal(Color.white, u.sprite.color);
		Assert.Empty(EngineHost.exceptions);
	}
}
