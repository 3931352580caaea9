// The paid skills from battle_ui's buttons (airstrike, repair, towers speed-up, enemies slow-down) with
// their cooldown, and the in-battle bank window when crystals are short; the refusals the skills rest on.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using buff = base_buff_struct.buff_types;

public class skill_tests
{
	static GameObject btn(game g, string name)
	{
		return g.ui.buffs_panel.transform.Find(name).gameObject;
	}

	static bool blocked(game g, string name)
	{
		return btn(g, name).transform.Find("hider").gameObject.activeSelf;
	}

	/// <summary>
	/// A battle of submission 2 (past the tutorial) with 20 crystals, its wave info window closed.
	/// </summary>
	static bank_window bank()
	{
		return UnityEngine.Object.FindObjectOfType(typeof(bank_window)) as bank_window;
	}

	[Fact]
	public void each_skill_runs_from_its_button_for_its_price_then_cools_down()
	{
		game g = host.battle();
		level l = g.get_level();
		units u = g.get_units();
		player_stats stats = main.instance.stats;
		building tower = host.place_tower("machinegun1", new Vector2(9, 7));
		float timeout = tower.attack_timeout;
		host.run_battle_until(() => u.current_unit_count > 1 && !tower.is_upgrading);

		host.click(btn(g, "slowdown"));
		Assert.Equal(16, stats.RealMoney);
		Assert.Equal("16", g.ui.real_tf.GetComponent<UILabel>().text);
		Assert.All(u.GetComponentsInChildren<unit>(), x => Assert.True(x.is_freezed_by_skill && x.speed == 100));

		// Speed-up (100%) halves every tower's attack timeout for 8 s.
		host.click(btn(g, "speedup"));
		Assert.Equal(12, stats.RealMoney);
		Assert.Equal(timeout / 2, tower.attack_timeout);

		// Aim: press and release on the field where a unit walks; the rockets start a screen height away, 30 degrees off the vertical.
		unit target = u.GetComponentsInChildren<unit>()[0];
		Vector2 aim = target.transform.position;
		host.click(btn(g, "airstrike"));
		host.tap(aim);
		Assert.Equal(7, stats.RealMoney);
		airstrike_animation strike = g.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		Assert.True(strike.is_playing);
		Assert.Equal(aim.x + Screen.height * 0.5f, strike.transform.position.x, 1);
		Assert.Equal(aim.y + Screen.height * Mathf.Sqrt(3) / 2, strike.transform.position.y, 1);
		host.run_battle_until(() => !strike.is_playing);
		Assert.True(target.life < 100);

		host.run_battle_until(() => l.hp <= l.max_hp - 2);
		host.click(btn(g, "repair"));
		Assert.Equal(4, stats.RealMoney);
		Assert.Equal(l.max_hp, l.hp);

		// Each button waits skills_cooldown (10 s) after its use: a press meanwhile is ignored.
		Assert.True(blocked(g, "repair"));
		l.on_unit_passed(2);
		host.run_battle_until(() => false, 285);
		Assert.Equal(timeout, tower.attack_timeout);
		host.click(btn(g, "repair"));
		Assert.Equal(4, stats.RealMoney);
		host.run_battle_until(() => false, 16);
		Assert.False(blocked(g, "repair"));
		host.click(btn(g, "repair"));
		Assert.Equal(1, stats.RealMoney);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void the_slow_down_ends_for_every_unit_left_after_slowed_ones_reached_the_base()
	{
		game g = host.battle();
		units u = g.get_units();
		host.run_battle_until(() => u.current_unit_count > 3);
		host.click(btn(g, "slowdown"));
		unit[] slowed = u.GetComponentsInChildren<unit>();
		// A slowed unit walks its path's last stretch and passes the base, taking its effect sprite with it.
		void pass(unit passing)
		{
			int last = passing.cur_path.point_count() - 1;
			passing.transform.position = Vector2.Lerp(passing.cur_path.get_path_point(last - 1), passing.cur_path.get_path_point(last), 0.85f);
			passing.start(passing.cur_path, last);
			host.run_battle_until(() => passing == null, 60);
			Assert.True(passing == null);
		}
		// One passes, then a slowed one dies; another passes before the slow-down ends.
		pass(slowed[0]);
		slowed[1].hit(slowed[1].life);
		pass(slowed[2]);

		host.run_battle_until(() => !u.is_slowdown_used);
		Assert.Empty(EngineHost.exceptions);
		Assert.All(u.GetComponentsInChildren<unit>(), x => Assert.False(x.is_freezed_by_skill));
	}

	[Fact]
	public void each_airstrike_rocket_explosion_frame_reaches_the_strike_once_however_many_strikes()
	{
		game g = host.battle();
		host.run_battle_until(() => g.get_units().current_unit_count > 0);
		airstrike_animation strike = g.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		rocket[] rockets = strike.GetComponentsInChildren<rocket>();
		int frames = 0;
		Array.ForEach(rockets, r => r.on_explosion_frame_change += _ => frames++);
		for (int i = 1; i <= 3; i++)
		{
			Assert.True(g.use_skill(buff.airstrike));
			host.run_battle_until(() => !strike.is_playing);
			// One event frame in each rocket's explosion.
			Assert.Equal(i * rockets.Length, frames);
		}
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void skills_are_refused_unpaid_when_they_cannot_be_used()
	{
		game g = host.battle();
		level l = g.get_level();
		units u = g.get_units();
		player_stats stats = main.instance.stats;

		// No units, hp full, no towers.
		foreach (buff type in new[] { buff.airstrike, buff.enemies_slowdown, buff.hp_restore, buff.towers_speedup })
		{
			Assert.False(g.use_skill(type));
		}
		Assert.All(new[] { "airstrike", "slowdown", "repair", "speedup" }, name => Assert.True(blocked(g, name)));
		Assert.Equal(20, stats.RealMoney);
		Assert.Null(bank());

		// Slow-down already on, an airstrike playing, the repair animation showing.
		host.run_battle_until(() => u.current_unit_count > 0);
		l.on_unit_passed(10);
		foreach (buff type in new[] { buff.enemies_slowdown, buff.airstrike, buff.hp_restore })
		{
			Assert.True(g.use_skill(type));
			Assert.False(g.use_skill(type));
		}
		Assert.Equal(20 - 4 - 5 - 3, stats.RealMoney);
		Assert.Null(bank());
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void too_few_crystals_open_the_bank_window_where_only_a_paid_purchase_adds_and_saves()
	{
		game g = host.battle();
		level l = g.get_level();
		player_stats stats = main.instance.stats;
		stats.RealMoney = 4;
		host.run_battle_until(() => g.get_units().current_unit_count > 0);
		l.on_unit_passed(5);

		// A price equal to the crystals leaves none; then repair (3) opens the bank window and pauses.
		host.click(btn(g, "slowdown"));
		Assert.Equal(0, stats.RealMoney);
		host.click(btn(g, "repair"));
		Assert.Equal(l.max_hp - 5, l.hp);
		bank_window window = bank();
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal(level.speed_states.PAUSED, l.speed_state);
		host.frames(2);
		Assert.Equal(4, window.items_container.transform.childCount);

		// Unpaid: the alert, then the window closes and the battle goes on at normal speed.
		Transform item_80 = window.items_container.transform.Cast<Transform>().First(t => t.GetComponent<bank_bonus_item>()?.product.bank_id == 3);
		host.click(item_80.Find("btn_rsz").gameObject);
		host.frames(3);
		confirm_window alert = UnityEngine.Object.FindObjectOfType(typeof(confirm_window)) as confirm_window;
		Assert.Equal(Localization.Localize("bank_screen.cant_make_payment_error"), alert.message.text);
		host.click(alert.yes_label.transform.parent.gameObject);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(level.speed_states.NORMAL, l.speed_state);
		Assert.Equal(0, stats.RealMoney);

		// Paid and verified by the server: 80 + 20 crystals and 50 research, saved.
		GoogleIAB.paid = true;
		GameServer.Install();
		GameServer.billingAnswer = "OK";
		host.click(btn(g, "repair"));
		Assert.Equal(level.speed_states.PAUSED, l.speed_state);
		host.click(item_80.Find("btn_rsz").gameObject);
		host.frames(3);
		Assert.Equal(100, stats.RealMoney);
		Assert.Equal(50, stats.ResearchMoney);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(level.speed_states.NORMAL, l.speed_state);
		Assert.Empty(EngineHost.exceptions);

		main game_main = host.start(keep_saves: true);
		Assert.Equal(100, game_main.stats.RealMoney);
		Assert.Equal(50, game_main.stats.ResearchMoney);
	}
}
