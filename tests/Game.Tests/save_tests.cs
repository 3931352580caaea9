// The battle save (left to the menu from the settings, resumed from Continue) and the player save
// (written on pause, read at the next start); the version rule.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class save_tests
{
	/// <summary>
	/// What a save part writes, as text: equal records mean equal state.
	/// </summary>
	static string record(Action<PFBinaryWriter> write, Action<byte[]> mask = null)
	{
		MemoryStream stream = new MemoryStream();
		PFBinaryWriter writer = new PFBinaryWriter(stream);
		write(writer);
		writer.Flush();
		byte[] data = stream.ToArray();
		mask?.Invoke(data);
		return Convert.ToBase64String(data);
	}

	/// <summary>
	/// The battle as the player sees it: level (hp, energy, wave cursors, speed-up), skill cooldowns, units (kind,
	/// place, hp, speed, effects and their abilities' state), towers (type, grade, angle, build or upgrade progress,
	/// shots in flight), the repair animation and the clouds.
	/// </summary>
	static List<string> battle()
	{
		game g = game.instance;
		units all = g.get_units();
		List<string> state = new List<string> { record(g.get_level().write_save_data), record(g.ui.write_save_data),
			$"wave {all.current_wave} units {all.current_unit_count} killed {all.killed_unit_count} slowdown {all.time_since_slowdown_start}" };
		foreach (unit u in all.GetComponentsInChildren<unit>())
		{
			state.Add($"{u.prefab} {u.cur_path.name} {u.current_path_point} {(Vector2)u.transform.position} {u.life} {u.speed} frozen {u.is_freezed_by_skill} cloud {u.cloud_id}"
				+ $" effect {u.GetComponentsInChildren<tk2dPFScaleTweener>().Length} hue {u.is_under_hue} {u.sprite.CurrentClip.name}"
				+ string.Concat(u.GetComponents(typeof(i_unit_component)).Select(c => " " + record(((i_unit_component)c).write_save_data))));
		}
		foreach (building b in g.buildings_holder.GetComponentsInChildren<building>())
		{
			// The speed-up tint (tween delta, direction, colour after the name and 34 bytes) starts over when
			// the loaded battle puts the buff on again.
			state.Add(b.name + " " + b.is_under_buff + record(b.write_save_data, data => Array.Clear(data, b.name.IndexOf('(') + 35, 21)));
		}
		GameObject repair = g.get_buff_anim("hp_restore");
		state.Add(repair.renderer.enabled + record(repair.GetComponent<tk2dAnimatedSprite>().SaveState));
		state.AddRange(g.get_clouds().Select(c => c.renderer.enabled + record(c.GetComponent<damage_cloud_item>().write_save_data)));
		return state;
	}

	/// <summary>
	/// Takes the battle's state when its scene has loaded, before its first frame runs.
	/// </summary>
	class resumed_probe : MonoBehaviour
	{
		public List<string> state;

		void OnLevelWasLoaded(int level)
		{
			state = state ?? battle();
		}
	}

	static void spawn(unit.unit_prefab kind, int path)
	{
		units all = game.instance.get_units();
		all.current_unit_count++;
		unit.create(all.gameObject, game.instance.get_level().paths[path], kind);
	}

	static void click_skill(string name)
	{
		host.click(game.instance.ui.buffs_panel.transform.Find(name).gameObject);
	}

	/// <summary>
	/// Battle 2 under way: towers of each type (the machinegun upgraded to grade 2, the lazer upgrading, the fire
	/// tower building, the others sped up), wave 1's first units on both paths slowed by the skill (frozen), a unit
	/// of each ability added on both paths, two corpses killed (two clouds), the base repaired (its animation
	/// showing); three skills cooling down.
	/// </summary>
	static game battle_under_way()
	{
		host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		host.close_wave_info();
		level l = g.get_level();
		l.energy += 1000;
		host.place_tower("machinegun1", new Vector2(5, 6));
		host.place_tower("freeze1", new Vector2(6, 7));
		host.place_tower("rocketlauncher1", new Vector2(7, 6));
		host.place_tower("lazer1", new Vector2(3, 5));
		host.place_tower("bfg1", new Vector2(6, 5));
		host.frames(35);
		click_skill("slowdown");
		foreach (unit.unit_prefab kind in new[] { unit.unit_prefab.Brute, unit.unit_prefab.Ramper, unit.unit_prefab.Crosslinked, unit.unit_prefab.Corpse })
		{
			spawn(kind, 0);
			spawn(kind, 1);
		}
		host.frames(31);
		l.upgrade(new Vector2(5, 6));
		host.frames(94);
		click_skill("speedup");
		l.upgrade(new Vector2(3, 5));
		host.place_tower("fire1", new Vector2(8, 7));
		foreach (unit corpse in g.get_units().GetComponentsInChildren<unit>().Where(u => u.prefab == unit.unit_prefab.Corpse))
		{
			corpse.hit(1000);
		}
		host.frames(19);
		l.on_unit_passed(2);
		click_skill("repair");
		host.frames(1);
		return g;
	}

	static battle_result_data run_to_end()
	{
		for (int i = 0; i < 3000 && Application.loadedLevelName == "game"; i++)
		{
			host.close_wave_info();
			EngineHost.Frame(host.FRAME);
		}
		Assert.Equal("battle_result_screen", Application.loadedLevelName);
		return main.instance.last_battle_result_data;
	}

	/// <summary>
	/// Leave to the menu from the battle's settings, which saves the battle.
	/// </summary>
	static void leave_to_menu()
	{
		host.click(game.instance.ui.menu_btn);
		GameObject settings = GameObject.Find("settings_window(Clone)");
		host.click(settings.transform.Find("menu_btn").gameObject);
	}

	[Fact]
	public void a_battle_left_between_two_waves_with_a_tower_mid_upgrade_goes_on_when_resumed()
	{
		game g = host.battle();
		units all = g.get_units();
		Vector2 tile = new Vector2(6, 6);
		host.place_tower("machinegun1", tile);
		// Wave 1's six units all gone: the next frame pays its money and waits a second for wave 2.
		host.run_battle_until(() => all.spawned_units_count == 6 && all.current_unit_count == 0);
		host.frames(1);
		g.get_level().upgrade(tile);

		leave_to_menu();
		host.until_loaded("main_menu");
		host.click(((menu_ui)main.ui).continue_btn);
		host.until_loaded("game");
		g = game.instance;
		level l = g.get_level();
		Assert.Equal(0, g.get_units().current_wave);
		Assert.True(l.buildings[tile].GetComponent<building>().is_upgrading);
		// Wave 2 comes after its second; machinegun2 takes 3 s from the press, none of which passed before the save.
		host.run_battle_until(() => false, 80);
		Assert.Equal(1, g.get_units().current_wave);
		Assert.StartsWith("machinegun1", l.buildings[tile].name);
		host.run_battle_until(() => l.buildings[tile].name.StartsWith("machinegun2"), 30);
		Assert.False(l.buildings[tile].GetComponent<building>().is_upgrading);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_battle_left_from_the_settings_resumes_on_continue_and_ends_the_same()
	{
		battle_under_way();
		// A resumed unit starts its stretch again from where it stood and moves from its second frame on
		// (unit.start), so the battle run through holds its units for that frame too.
		unit[] walking = game.instance.get_units().GetComponentsInChildren<unit>();
		Array.ForEach(walking, u => u.setRun(false));
		EngineHost.Frame(host.FRAME);
		Array.ForEach(walking, u => u.setRun(true));
		battle_result_data uninterrupted = run_to_end();

		game g = battle_under_way();
		leave_to_menu();
		List<string> left = battle();
		Assert.Equal(2, g.get_clouds().Count);
		Assert.True(g.get_buff_anim("hp_restore").renderer.enabled);
		Assert.Contains(left, s => s.Contains("path1") && s.Contains("frozen True"));
		Assert.Contains(left, s => s.Contains("path2") && s.Contains("frozen True"));
		host.until_loaded("main_menu");
		host.click(((menu_ui)main.ui).continue_btn);
		resumed_probe probe = new GameObject("probe").AddComponent<resumed_probe>();
		UnityEngine.Object.DontDestroyOnLoad(probe.gameObject);
		host.until_loaded("game");
		Assert.Equal(left, probe.state);

		battle_result_data resumed = run_to_end();
		Assert.Equal((uninterrupted.hp_left, uninterrupted.result_in_procents, uninterrupted.is_win), (resumed.hp_left, resumed.result_in_procents, resumed.is_win));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_battle_left_mid_airstrike_fires_each_waiting_rocket_once_when_resumed()
	{
		game g = host.battle();
		host.run_battle_until(() => g.get_units().current_unit_count > 0);
		Assert.True(g.use_skill(base_buff_struct.buff_types.airstrike));
		airstrike_animation strike = g.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		// Left with two rockets in flight and the others waiting for their delays.
		host.run_battle_until(() => strike.GetComponentsInChildren<rocket>().Count(r => !r.is_holded) >= 2);
		Vector3[] at = strike.GetComponentsInChildren<rocket>().Select(r => r.is_holded ? r.transform.position : Vector3.zero).ToArray();

		leave_to_menu();
		host.until_loaded("main_menu");
		host.click(((menu_ui)main.ui).continue_btn);
		host.until_loaded("game");
		strike = game.instance.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		rocket[] rockets = strike.GetComponentsInChildren<rocket>();
		bool[] left = new bool[rockets.Length];
		host.run_battle_until(() => {
			for (int i = 0; i < rockets.Length; i++)
			{
				left[i] |= at[i] != Vector3.zero && !rockets[i].is_holded;
			}
			return !strike.is_playing;
		}, 150);
		Assert.False(strike.is_playing);
		Assert.Equal(at.Select(p => p != Vector3.zero), left);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_battle_left_mid_airstrike_after_its_rockets_killed_units_ends_the_strike_when_resumed()
	{
		game g = host.battle();
		host.run_battle_until(() => g.get_units().current_unit_count > 0);
		Vector2 aim = g.get_units().GetComponentInChildren<unit>().transform.position;
		unit[] weak = new[] { new Vector2(0, 0), new Vector2(40, 40), new Vector2(-40, 40), new Vector2(40, -40), new Vector2(-40, -40) }
			.Select(offset => host.hold_unit(unit.unit_prefab.Zombie, aim + offset)).ToArray();
		Array.ForEach(weak, u => u.life = 30);
		click_skill("airstrike");
		host.tap(aim);
		airstrike_animation strike = g.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		host.run_battle_until(() => weak.Any(u => u == null) || !strike.is_playing);
		Assert.True(strike.is_playing);

		leave_to_menu();
		host.until_loaded("main_menu");
		host.click(((menu_ui)main.ui).continue_btn);
		host.until_loaded("game");
		strike = game.instance.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		host.run_battle_until(() => !strike.is_playing, 150);
		Assert.False(strike.is_playing);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_battle_left_with_a_lazer_building_and_an_orb_after_a_unit_gone_resumes()
	{
		game g = host.battle();
		building bfg = host.place_tower("bfg1", new Vector2(2, 1));
		unit target = host.hold_unit(unit.unit_prefab.Zombie, (Vector2)bfg.transform.position + new Vector2(-150, 20));
		host.run_battle_until(() => GameObject.Find("orb(Clone)") != null);
		target.hit(target.life);
		host.run_battle_until(() => target == null, 30);
		Assert.True(target == null);
		// A lazer placed just now has run no target search.
		Vector2 tile = new Vector2(4, 1);
		host.place_tower("lazer1", tile);
		host.frames(1);
		Assert.NotNull(GameObject.Find("orb(Clone)"));

		leave_to_menu();
		host.until_loaded("main_menu");
		host.click(((menu_ui)main.ui).continue_btn);
		host.until_loaded("game");
		g = game.instance;
		Assert.True(g.get_level().buildings[tile].GetComponent<building>().is_upgrading);
		Assert.NotNull(GameObject.Find("orb(Clone)"));
		// The orb goes on to where the unit was and explodes.
		host.run_battle_until(() => GameObject.Find("orb(Clone)") == null, 60);
		Assert.Null(GameObject.Find("orb(Clone)"));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void the_player_saved_on_pause_starts_again_as_saved()
	{
		main game_main = host.start();
		player_stats stats = game_main.stats;
		stats.RealMoney = 7;
		stats.ResearchMoney = 12;
		stats.AccessOpened.Add(2);
		stats.SubmissionsProgress.Add(new player_submission_progress { submission_id = 1, score_in_percents = 76, is_restart_used = true, played_times = 3 });
		stats.AchievmentProgress.report_progress(1, achievement_struct.achievement_types.build_tower);
		host.frames(2);
		host.click(((menu_ui)main.ui).settings_btn);
		Transform settings = GameObject.Find("settings_window(Clone)").transform;
		settings.Find("sound_checkbox").gameObject.SendMessage("OnClick");
		settings.Find("music_checkbox").gameObject.SendMessage("OnClick");
		EngineHost.SendToAll("OnApplicationPause", true);
		byte[] saved = File.ReadAllBytes(player_saved_data.PATH);

		game_main = host.start(keep_saves: true);
		stats = game_main.stats;
		Assert.Equal((7, 12, false, false), (stats.RealMoney, stats.ResearchMoney, stats.IsSoundEnabled, stats.IsMusicEnabled));
		Assert.Equal(new[] { 1, 11, 12, 2 }, stats.AccessOpened);
		player_submission_progress progress = Assert.Single(stats.SubmissionsProgress);
		Assert.Equal((1, 76, true, 3), (progress.submission_id, progress.score_in_percents, progress.is_restart_used, progress.played_times));
		// Saved again, the player writes what was read: every part (achievements' progress too) came back whole.
		EngineHost.SendToAll("OnApplicationPause", true);
		Assert.Equal(saved, File.ReadAllBytes(player_saved_data.PATH));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_battle_save_of_another_version_counts_as_none_and_the_tutorial_writes_none()
	{
		host.start();
		host.start_battle(1);
		EngineHost.SendToAll("OnApplicationPause", true);
		Assert.False(File.Exists(game_saved_data.PATH));
		main.instance.screen = main.Screens.menu;
		host.until_loaded("main_menu");

		host.complete_tutorial();
		host.start_battle(2);
		EngineHost.SendToAll("OnApplicationPause", true);
		byte[] save = File.ReadAllBytes(game_saved_data.PATH);
		Assert.Equal("1.11v", new BinaryReader(new MemoryStream(save)).ReadString());
		save[4] = (byte)'0';
		File.WriteAllBytes(game_saved_data.PATH, save);
		main.instance.screen = main.Screens.menu;
		host.until_loaded("main_menu");
		Assert.False(((menu_ui)main.ui).continue_btn.activeSelf);
		Assert.False(File.Exists(game_saved_data.PATH));
		Assert.Empty(EngineHost.exceptions);
	}
	[Fact]
	public void a_slow_down_resumed_twice_still_ends_on_time()
	{
		game g = host.battle();
		host.run_battle_until(() => g.get_units().current_unit_count > 0);
		click_skill("slowdown");
		for (int i = 0; i < 2; i++)
		{
			leave_to_menu();
			host.until_loaded("main_menu");
			host.click(((menu_ui)main.ui).continue_btn);
			host.until_loaded("game");
		}
		units all = game.instance.get_units();
		unit slowed = all.GetComponentsInChildren<unit>()[0];
		Assert.Equal(100f, slowed.speed);
		host.run_battle_until(() => !all.is_slowdown_used);
		host.frames(2);
		Assert.Equal(200f, slowed.speed);
		Assert.Empty(EngineHost.exceptions);
	}
}
