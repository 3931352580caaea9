// The battle scene `game` and the prefabs it loads: the levels (levels/level1..8), the units (units/), the
// buff animations and the battle UI's prefabs, with placeholder art.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class host
{
	/// <summary>
	/// Marks submission 1 (the tutorial) completed in the player's stats, as winning it does.
	/// </summary>
	public static void complete_tutorial()
	{
		main.instance.stats.SubmissionsProgress.Add(new player_submission_progress { submission_id = 1, score_in_percents = 60 });
	}

	/// <summary>
	/// Starts the battle of a submission as the map's Go does (main.load_level) and runs frames until it is loaded.
	/// </summary>
	public static game start_battle(int submission)
	{
		main.load_level(submission);
		until_loaded("game");
		return game.instance;
	}

	/// <summary>
	/// A battle of submission 2 for a new player past the tutorial, its wave info window closed.
	/// </summary>
	public static game battle()
	{
		start();
		complete_tutorial();
		game g = start_battle(2);
		close_wave_info();
		return g;
	}

	/// <summary>
	/// Runs battle frames, closing the wave info window as it opens, until done or the battle scene is left.
	/// </summary>
	public static void run_battle_until(Func<bool> done, int max_frames = 3000)
	{
		for (int i = 0; i < max_frames && !done() && Application.loadedLevelName == "game"; i++)
		{
			close_wave_info();
			EngineHost.Frame(FRAME);
		}
	}

	/// <summary>
	/// Closes the wave info window with its close button, if it is open.
	/// </summary>
	public static void close_wave_info()
	{
		wave_info_window window = game.instance.ui.wave_info_window;
		if (window.is_opened)
		{
			click(window.close_btn);
		}
	}

	/// <summary>
	/// A prefab (an asset: no life cycle until instantiated) named name, made by build.
	/// </summary>
	public static GameObject prefab(string name, Action<GameObject> build)
	{
		return EngineHost.Prefab(() => {
			GameObject go = new GameObject(name);
			build(go);
			return go;
		});
	}

	public static tk2dSpriteAnimationClip clip(string name, bool loop = false, int frames = 4)
	{
		return new tk2dSpriteAnimationClip { name = name, loop = loop, frames = Enumerable.Range(0, frames).Select(i => new tk2dSpriteAnimationFrame()).ToArray() };
	}

	/// <summary>
	/// A placeholder animated sprite of the given size playing the given clips.
	/// </summary>
	/// <summary>
	/// A placeholder animated sprite of the given size playing the given clips.
	/// </summary>
	public static tk2dAnimatedSprite anim(GameObject go, float size, params tk2dSpriteAnimationClip[] clips)
	{
		tk2dAnimatedSprite sprite = go.AddComponent<tk2dAnimatedSprite>();
		sprite.size = new Vector2(size, size);
		sprite.clips.AddRange(clips);
		return sprite;
	}

	public static tk2dSprite sprite(GameObject go, Vector2 size)
	{
		tk2dSprite sprite = go.AddComponent<tk2dSprite>();
		sprite.size = size;
		return sprite;
	}

	/// <summary>
	/// A label at parent/tf/Label, where battle_ui's buttons keep theirs.
	/// </summary>
	static UILabel _tf(GameObject parent)
	{
		return label(child(parent, "tf"), "Label");
	}

	/// <summary>
	/// A money or research drop popup: its label has a font, which the popup measures.
	/// </summary>
	static GameObject _drop_popup(string name)
	{
		return prefab(name, go => {
			go.AddComponent<TweenTransform>();
			label(go, "Label").font = prefab("font", f => f.AddComponent<UIFont>()).GetComponent<UIFont>();
		});
	}

	static void scene_game()
	{
		GameObject game_obj = new GameObject("game");
		game g = game_obj.AddComponent<game>();
		g.towers_speedup_source = child<AudioSource>(game_obj, "towers_speedup_source");
		g.units_freeze_source = child<AudioSource>(game_obj, "units_freeze_source");
		g.repair_source = child<AudioSource>(game_obj, "repair_source");
		g.main_building_explosion_prefab = prefab("explosion", go => { go.AddComponent<AudioSource>(); anim(go, 128, clip("explosion")); });
		g.tower_smoke_prefab = prefab("smoke", go => anim(go, 64, clip("smoke")));
		g.towers_progress_bar_size = 50;
		g.small_progress_bar_size = 30;
		g.medium_progress_bar_size = 40;
		g.large_progress_bar_size = 60;
		g.tilemap_filler = prefab("tile", go => sprite(go, new Vector2(64, 48)));
		g.buffs_animations = _buff_animations();
		g.units_holder = child(game_obj, "units", typeof(units));
		g.buildings_holder = child(game_obj, "buildings", typeof(buildings));
		g.buildings = new List<GameObject>(first_grade_towers);
		g.max_allowed_drag_before_hide_buttons = new Vector2(10, 10);

		g.main_camera = child(null, "main_camera", typeof(Camera), typeof(tk2dCamera), typeof(camera)).GetComponent<camera>();

		battle_ui ui = g.ui = ui<battle_ui>();
		g.gui_camera = ui.GetComponentInChildren<UICamera>();
		GameObject panel = host.panel(ui);
		tutorial_paths(ui);

		ui.towers_panel = child(panel, "towers_panel", typeof(UIGrid));
		ui.tower_panel_tweener = ui.towers_panel.AddComponent<TweenPosition>();
		foreach (game.towers_name tower in new[] { game.towers_name.machinegun, game.towers_name.fire, game.towers_name.freeze, game.towers_name.lazer, game.towers_name.rocketlauncher, game.towers_name.bfg })
		{
			GameObject btn = button(ui.towers_panel, tower.ToString());
			sprite(btn, "ico");
			sprite(btn, "tower_ico");
			_tf(btn);
		}
		ui.buffs_panel = child(panel, "buffs_panel", typeof(UIGrid));
		ui.buffs_panel_tweener = ui.buffs_panel.AddComponent<TweenPosition>();
		foreach (string buff in new[] { "airstrike", "repair", "slowdown", "speedup" })
		{
			GameObject btn = child(ui.buffs_panel, buff, typeof(BoxCollider));
			sprite(btn, "Background");
			child<UIFilledSprite>(btn, "hider");
			_tf(btn);
		}
		ui.tower_btn_disabled_color = new Color(0.5f, 0.5f, 0.5f, 1f);
		ui.tower_ico_not_enough_money_color = new Color(1f, 0.5f, 0.5f, 1f);
		ui.normal_font_color = Color.white;
		ui.not_enough_font_color = Color.red;
		ui.tower_actions_btns = prefab("tower_actions_btns", go => {
			foreach (string name in new[] { "sell_btn", "upgrade_btn", "low_level_btn", "max_btn", "not_enough_btn", "confirm_btn", "decline_btn" })
			{
				_tf(button(go, name));
			}
		});
		ui.tower_radius = prefab("tower_radius", go => sprite(go, new Vector2(100, 100)));
		ui.drop_popup = _drop_popup("drop_popup");
		ui.drop_res_popup = _drop_popup("drop_res_popup");
		ui.bank_window_prefab = prefab("bank_window", go => {
			bank_window bank = go.AddComponent<bank_window>();
			bank.close_btn = button(go, "close_btn");
			bank.bank_usual_item_prefab = bank_usual_item;
			bank.bank_bonus_item_prefab = bank_bonus_item;
			bank.items_container = child<UIGrid>(child(go, "items"), "grid");
		});
		ui.flying_pointer_prefab = prefab("flying_pointer", go => { go.AddComponent<flying_pointer_controller>(); sprite(go, "arrow"); });

		ui.waves_tf = label(panel, "waves_tf").gameObject;
		// battle_ui reads the key and fills the label itself; left enabled, UILocalize's Start would put the bare text back.
		UILocalize waves_key = ui.waves_tf.AddComponent<UILocalize>();
		waves_key.key = "battle_ui.waves";
		waves_key.enabled = false;
		ui.hp_tf = label(panel, "hp_tf").gameObject;
		ui.energy_tf = label(panel, "energy_tf").gameObject;
		ui.real_tf = label(panel, "real_tf").gameObject;
		ui.research_tf = label(panel, "research_tf").gameObject;
		foreach (string name in new[] { "menu_btn", "pause_btn", "unpause_btn", "speedup_btn", "speedown_btn" })
		{
			typeof(battle_ui).GetField(name).SetValue(ui, button(panel, name));
		}

		ui.counter = child<counter_controller>(panel, "counter");
		foreach (string digit in new[] { "1", "2", "3" })
		{
			GameObject go = label(ui.counter.gameObject, digit).gameObject;
			go.AddComponent<TweenScale>();
			go.AddComponent<TweenAlpha>();
		}

		wave_info_window window = ui.wave_info_window = child<wave_info_window>(panel, "wave_info_window");
		window.window_title = label(window.gameObject, "title");
		window.air_units_warning_title = label(window.gameObject, "air_units_warning");
		window.close_btn = button(window.gameObject, "close_btn");
		window.previews_container = child<UIGrid>(window.gameObject, "previews");
		window.filler1 = child<UISlicedSprite>(window.gameObject, "filler1");
		window.filler2 = child<UISlicedSprite>(window.gameObject, "filler2");
		window.border = child<UISlicedSprite>(window.gameObject, "border");
		window.unit_preview_prefab = prefab("unit_preview", go => {
			go.AddComponent<wave_info_window_item>().hidden_unit_prefab = prefab("hidden_unit", h => sprite(h, new Vector2(64, 64)));
			label(go, "label");
		});
	}

	/// <summary>
	/// The buff animations game names (found by the buff type in their names): repair, airstrike with its
	/// rockets, the damage cloud, towers speed-up and enemies slow-down.
	/// </summary>
	static GameObject[] _buff_animations()
	{
		GameObject trail = prefab("trail", go => { anim(go, 16, clip("loop", true), clip("end")); go.AddComponent<sprite_line>(); });
		// The airstrike's rockets hurt the units around them on the explosion's event frame.
		tk2dSpriteAnimationClip explosion = clip("explosion");
		explosion.frames[1].triggerEvent = true;
		GameObject rocket_obj = prefab("rocket", go => {
			anim(go, 16, clip("rocket", true), explosion);
			go.AddComponent<sprite_line>();
			rocket r = go.AddComponent<rocket>();
			r.trail = trail;
			r.speed = 2000;
		});
		return new[] {
			prefab("hp_restore", go => anim(go, 128, clip("sfx"))),
			prefab("airstrike", go => { go.AddComponent<AudioSource>(); sprite(go, new Vector2(32, 32)); airstrike_animation strike = go.AddComponent<airstrike_animation>(); strike.rocket_obj = rocket_obj; strike.spawn_angle = 30; }),
			_cloud(),
			prefab("towers_speedup", go => anim(go, 64, clip("sfx", true))),
			prefab("enemies_slowdown", go => { sprite(go, new Vector2(64, 64)); go.AddComponent<tk2dPFScaleTweener>(); go.AddComponent<tk2dPFColorTweener>(); }),
		};
	}

	static GameObject _cloud()
	{
		return prefab("cloud", go => { anim(go, 200, clip("cloud_start"), clip("cloud", true), clip("cloud_end")); go.AddComponent<damage_cloud_item>(); });
	}

	/// <summary>
	/// A level's path: its points in the level's space, before the level is moved onto the game's bounds.
	/// </summary>
	static path _path(GameObject level, string name, params float[] points)
	{
		path p = child<path>(level, name);
		for (int i = 0; i < points.Length; i += 2)
		{
			child(p.gameObject, "point" + i / 2, typeof(path_point)).transform.position = new Vector3(points[i], points[i + 1], 0f);
		}
		return p;
	}

	static unit_wave_item _pack(unit.unit_prefab prefab, int count, path p, int query, float before, float between)
	{
		return new unit_wave_item { unit_prefab = prefab, count = count, path = p, query_position = query, timeout_before_start = before, timeout_between_units = between };
	}

	/// <summary>
	/// The level every submission loads: a 1280x960 back, a 10x8 hexmap, two paths ending at the main
	/// building, and two waves: zombies on both paths (two packs one after the other on path1), then
	/// flying butterflies on path2. 20 hp with the first main building grade.
	/// </summary>
	static GameObject _level()
	{
		return prefab("level", go => {
			go.AddComponent<AudioSource>();
			level l = go.AddComponent<level>();
			JsonUtility.FromJsonOverwrite("{\"_hp\":10,\"_main_build_position\":{\"x\":500,\"y\":-100}}", l);
			l.start_energy = 300;
			l.back = sprite(child(go, "back"), new Vector2(1280, 960));
			l.tiles = child<hexmap>(go, "hexmap");
			l.tiles.width = 10;
			l.tiles.height = 8;
			l.tiles.origin = new Vector2(100, 100);
			l.tiles.tiles = Enumerable.Repeat(true, 10 * 8 + 4).ToArray();
			path p1 = _path(go, "path1", -640, 200, -200, 200, -200, -100, 500, -100);
			path p2 = _path(go, "path2", 0, 480, 0, 100, 500, -100);
			l.paths = new[] { p1, p2 };
			l.waves = new[] {
				new unit_wave { money_drop = 50, time_before_next = 1f, flying_units_paths = new path[0], items = new[] {
					_pack(unit.unit_prefab.Zombie, 3, p1, 0, 0.5f, 0.5f),
					_pack(unit.unit_prefab.Zombie, 2, p2, 0, 1f, 1f),
					_pack(unit.unit_prefab.Hound, 1, p1, 1, 0.5f, 0.5f),
				} },
				new unit_wave { money_drop = 60, flying_units_paths = new[] { p2 }, items = new[] {
					_pack(unit.unit_prefab.Butterfly, 2, p2, 0, 1f, 0.5f),
				} },
			};
		});
	}

	static GameObject _health_bar(string name)
	{
		return prefab(name, go => {
			UISlider slider = go.AddComponent<UISlider>();
			sprite(go, "Background").transform.localScale = new Vector3(40, 6, 1);
			slider.foreground = sprite(go, "Foreground").transform;
			slider.foreground.localScale = new Vector3(40, 6, 1);
			go.AddComponent<TweenAlpha>();
		});
	}

	/// <summary>
	/// A unit prefab: walking clips for the 16 directions (and the other animations its abilities play), a
	/// dead clip, a health bar; life 100, speed 200, hp cost 1, money drop 10 unless ability changes them.
	/// </summary>
	static GameObject _unit(unit.unit_prefab type, bool flying = false, Action<GameObject> ability = null, params string[] animations)
	{
		return prefab(type.ToString(), go => {
			List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip> { clip("dead") };
			foreach (string animation in new[] { "walk" }.Concat(animations))
			{
				clips.AddRange(Enumerable.Range(1, 16).Select(i => clip(animation + i.ToString("00"), true)));
			}
			anim(go, 48, clips.ToArray());
			unit u = go.AddComponent<unit>();
			JsonUtility.FromJsonOverwrite("{\"_life\":100,\"_prefab\":" + (int)type + "}", u);
			u.speed = 200;
			u.money_drop = 10;
			u.is_flying = flying;
			u.health_bar = _health_bar("health_bar");
			if (ability != null)
			{
				ability(go);
			}
		});
	}

	static GameObject _effect()
	{
		return prefab("effect", go => anim(go, 48, clip("sfx")));
	}

	static void register_game()
	{
		GameObject level_prefab = _level();
		for (int i = 1; i <= 8; i++)
		{
			EngineHost.RegisterAsset("levels/level" + i, level_prefab);
		}
		GameObject larva = _unit(unit.unit_prefab.larva);
		mob_spawner_item[] spawns = { new mob_spawner_item { unit = larva, spawn_offset = new Vector2(10, 0) }, new mob_spawner_item { unit = larva, spawn_offset = new Vector2(-10, 0) } };
		foreach (GameObject unit_prefab in new[] {
			_unit(unit.unit_prefab.Zombie),
			larva,
			_unit(unit.unit_prefab.Butterfly, true),
			_unit(unit.unit_prefab.Brute, false, go => {
				shield_controller shield = go.AddComponent<shield_controller>();
				shield.shield_capacity = 50;
				shield.shield_bar = _health_bar("shield_bar");
				shield.effect_animation = _effect();
			}),
			_unit(unit.unit_prefab.Hound, false, go => {
				hp_regenerator regen = go.AddComponent<hp_regenerator>();
				regen.regen_timeout = 0.5f;
				regen.regen_amount = 10;
				regen.animation_effect = _effect();
			}),
			_unit(unit.unit_prefab.Ramper, false, go => {
				rush_controller rush = go.AddComponent<rush_controller>();
				rush.speed_up_amount = 100;
				rush.speed_up_length = 1;
				rush.effect_animation = _effect();
			}),
			_unit(unit.unit_prefab.Crosslinked, false, go => {
				second_chance_controller second = go.AddComponent<second_chance_controller>();
				second.times_to_rewind = 1;
				second.effect_animation = _effect();
			}),
			_unit(unit.unit_prefab.Corpse, false, go => {
				damage_cloud_controller cloud = go.AddComponent<damage_cloud_controller>();
				cloud.duration = 2;
				cloud.damage = 10;
				cloud.damage_period = 0.2f;
				cloud.radius = 100;
				cloud.cloud = _cloud();
			}),
			_unit(unit.unit_prefab.MOTHER, false, go => go.AddComponent<mob_spawner>().spawned_items = spawns),
			_unit(unit.unit_prefab.spawner, false, go => {
				// timed_mob_spawner and dorr_controller are internal to the game: their inspector values go in as Unity's loader puts them.
				Component spawner = go.AddComponent(typeof(unit).Assembly.GetType("timed_mob_spawner"));
				JsonUtility.FromJsonOverwrite("{\"spawn_cooldown\":1,\"spawn_duration\":0.5}", spawner);
				spawner.GetType().GetField("spawned_items").SetValue(spawner, spawns.Take(1).ToArray());
			}, "spawn"),
			_unit(unit.unit_prefab.DORR, false, go => JsonUtility.FromJsonOverwrite("{\"fly_percent\":50}", go.AddComponent(typeof(unit).Assembly.GetType("dorr_controller"))), "jump", "fly"),
		})
		{
			EngineHost.RegisterAsset("units/" + unit_prefab.name, unit_prefab);
		}
	}
}
