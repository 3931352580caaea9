// The six towers find, hit and kill units; and the rules it rests on (target choice, flying units, the
// speed-up buff's attack timeout, the kill reward).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class tower_tests
{
	// A tile in the map's lower left, out of the wave paths' reach of every tower.
	static readonly Vector2 TILE = new Vector2(2, 1);

	static void run_until(Func<bool> done, int max_frames = 600)
	{
		for (int i = 0; i < max_frames && !done(); i++)
		{
			EngineHost.Frame(host.FRAME);
		}
		Assert.True(done());
	}

	/// <summary>
	/// What shows each tower hitting with its own means.
	/// </summary>
	static readonly Dictionary<string, Func<building, unit, bool>> means = new Dictionary<string, Func<building, unit, bool>> {
		{ "machinegun", (tower, target) => tower.GetComponent<tk2dAnimatedSprite>().CurrentClip.name.StartsWith("attack") },
		{ "fire", (tower, target) => tower.transform.Find("flame(Clone)").renderer.enabled },
		{ "freeze", (tower, target) => target.speed < 200 },
		{ "lazer", (tower, target) => tower.transform.Find("beam1").renderer.enabled },
		{ "rocketlauncher", (tower, target) => game.instance.transform.Find("rocket(Clone)") != null },
		{ "bfg", (tower, target) => game.instance.transform.Find("orb(Clone)") != null },
	};

	[Theory]
	[InlineData("machinegun")]
	[InlineData("fire")]
	[InlineData("freeze")]
	[InlineData("lazer")]
	[InlineData("rocketlauncher")]
	[InlineData("bfg")]
	public void a_tower_built_kills_a_unit_in_range_and_leaves_one_out_of_range(string type)
	{
		game g = host.battle();
		building tower = host.place_tower(type + "1", TILE);
		Vector2 at = tower.transform.position;
		// Up and to the left: a flame turned to it must still cover it.
		unit near = host.hold_unit(unit.unit_prefab.Zombie, at + new Vector2(-45, 45));
		unit far = host.hold_unit(unit.unit_prefab.Zombie, at + new Vector2(tower.max_distance + 20, 0));
		near.life = tower.hit_strength * 2;

		host.frames((int)((tower.upgrade_time - 0.1f) / host.FRAME));
		Assert.True(tower.is_upgrading);
		Assert.Equal(tower.hit_strength * 2, near.life);

		int energy = g.get_level().energy;
		bool hit_by_own_means = false;
		run_until(() => {
			hit_by_own_means |= means[type](tower, near);
			return near.life <= 0;
		});
		Assert.True(hit_by_own_means);
		if (tower is rotable_building)
		{
			// Turned to the unit up on its left.
			Assert.InRange(((rotable_building)tower).angle, 135 - tower.animation_angle, 135 + tower.animation_angle);
		}
		Assert.Equal(energy + near.money_drop, g.get_level().energy);
		Assert.Equal(100, far.life);
		host.frames(10);
		Assert.True(near == null);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_turret_fires_at_a_unit_level_on_its_right()
	{
		host.battle();
		// Aimed at 360 degrees while it faces 0: already aligned.
		building tower = host.place_tower("machinegun1", TILE);
		unit target = host.hold_unit(unit.unit_prefab.Zombie, (Vector2)tower.transform.position + tower.tower_central_point + new Vector2(60, 0));
		run_until(() => target.life < 100);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_lazer_plays_its_attack_once_per_shot_and_rests_after_each()
	{
		host.battle();
		building tower = host.place_tower("lazer1", TILE);
		unit target = host.hold_unit(unit.unit_prefab.Zombie, (Vector2)tower.transform.position + new Vector2(-60, 0));
		tk2dAnimatedSprite sprite = tower.GetComponent<tk2dAnimatedSprite>();
		for (int shot = 1; shot <= 3; shot++)
		{
			run_until(() => target.life <= 100 - shot * tower.hit_strength);
			// The attack clip ends in 0.2 s, well before the next shot (1.2 s).
			host.frames(10);
			Assert.Equal("stay01", sprite.CurrentClip.name);
		}
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_tower_targets_the_unit_nearest_its_path_end_that_it_may_hit()
	{
		game g = host.battle();
		building bfg = host.place_tower("bfg1", TILE);
		Vector2 at = bfg.transform.position;
		// Units held on the first path, toward its next point or away from it.
		Vector2 next = g.get_level().paths[0].get_path_point(1);
		Vector2 ahead = (next - at) / Vector2.Distance(next, at);
		unit flying = host.hold_unit(unit.unit_prefab.Butterfly, at + ahead * 100);
		unit first = host.hold_unit(unit.unit_prefab.Zombie, at + ahead * 50);
		unit last = host.hold_unit(unit.unit_prefab.Zombie, at - ahead * 60);
		first.life = last.life = bfg.hit_strength;

		run_until(() => first.life <= 0);
		Assert.Equal(bfg.hit_strength, last.life);
		run_until(() => last.life <= 0, 200);
		host.frames(150);
		Assert.Equal(100, flying.life);

		host.place_tower("machinegun1", TILE + new Vector2(1, 0));
		run_until(() => flying.life < 100);
	}

	[Fact]
	public void the_speed_up_buff_shortens_the_attack_timeout_by_its_percent()
	{
		game g = host.battle();
		((speedup_buff_struct)main.instance.get_buff(base_buff_struct.buff_types.towers_speedup)).effect_in_percents = 50;
		building tower = host.place_tower("machinegun1", TILE);
		unit target = host.hold_unit(unit.unit_prefab.Zombie, (Vector2)tower.transform.position + new Vector2(-60, 0));
		run_until(() => target.life < 100);

		// 4 damage each 0.5 s: 24 in 3 s; with 50 % more speed each 1/3 s: 36.
		float life = target.life;
		host.frames(90);
		Assert.Equal(24, life - target.life);
		Assert.True(g.use_skill(base_buff_struct.buff_types.towers_speedup));
		life = target.life;
		host.frames(90);
		Assert.Equal(36, life - target.life);
	}

	[Fact]
	public void a_kill_pays_the_money_drop_and_the_research_drop_at_its_chance()
	{
		game g = host.battle();
		player_stats stats = main.instance.stats;
		building tower = host.place_tower("lazer1", TILE);
		unit target = host.hold_unit(unit.unit_prefab.Zombie, (Vector2)tower.transform.position + new Vector2(-60, 0));
		target.research_chance = 100;
		target.research_drop = 3;
		int energy = g.get_level().energy;
		run_until(() => target.life <= 0);
		Assert.Equal(energy + 10, g.get_level().energy);
		Assert.Equal(3, stats.ResearchMoney);
		IEnumerable<string> popups = g.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("drop_")).Select(t => t.name + t.Find("Label").GetComponent<UILabel>().text);
		Assert.Equal(new[] { "drop_popup(Clone)+10", "drop_res_popup(Clone)+3" }, popups.OrderBy(p => p));

		// A chance of 0 never drops.
		for (int i = 0; i < 1000; i++)
		{
			unit u = host.hold_unit(unit.unit_prefab.Zombie, Vector2.zero);
			u.research_drop = 1;
			u.hit(u.life);
		}
		Assert.Equal(3, stats.ResearchMoney);
	}
}
