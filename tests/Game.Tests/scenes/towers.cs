// The tower prefabs the battle loads (buildings/<type>/<type><grade>, every type and grade data/ names), with
// their rockets, orbs, flames, beams and effects, placeholder art; and placing towers and units in a battle.
using System;
using System.Linq;
using UnityEngine;

public static partial class host
{
	public static readonly string[] tower_types = { "machinegun", "fire", "freeze", "lazer", "rocketlauncher", "bfg" };

	/// <summary>
	/// The grade-one tower prefabs, which the battle scene lists in game.buildings.
	/// </summary>
	public static GameObject[] first_grade_towers;

	/// <summary>
	/// Places a tower on a tile as the battle's tower button, tile and confirm do, and returns it.
	/// </summary>
	public static building place_tower(string name, Vector2 tile)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(game.instance.get_tower_prefab(name));
		go.transform.parent = game.instance.buildings_holder.transform;
		building tower = go.GetComponent<building>();
		tower.set_position(game.instance.get_level().tiles.get_tile_pos(tile));
		tower.tile_pos = tile;
		game.instance.place_building(go, tile);
		return tower;
	}

	/// <summary>
	/// A unit released on the level's first path as a wave does, then held still at a world position.
	/// </summary>
	public static unit hold_unit(unit.unit_prefab type, Vector2 position)
	{
		units holder = game.instance.get_units();
		holder.current_unit_count++;
		unit u = unit.create(holder.gameObject, game.instance.get_level().paths[0], type).GetComponent<unit>();
		u.setRun(false);
		u.transform.position = new Vector3(position.x, position.y, u.transform.position.z);
		return u;
	}

	static AudioClip _sound()
	{
		return new AudioClip { length = 0.5f };
	}

	/// <summary>
	/// Clips name01..name32, one per turret direction.
	/// </summary>
	static tk2dSpriteAnimationClip[] _directions(string name, bool loop)
	{
		return Enumerable.Range(1, 32).Select(i => clip(name + i.ToString("00"), loop)).ToArray();
	}

	/// <summary>
	/// A flame (fire, freeze): a line sprite that reports the units it covers on each frame.
	/// </summary>
	static GameObject _flame()
	{
		return prefab("flame", go => {
			anim(go, 40, clip("flame")).size = new Vector2(100, 40);
			go.AddComponent<sprite_line>();
			go.AddComponent<sprite_collision_checker>();
		});
	}

	static GameObject _line(string name, params tk2dSpriteAnimationClip[] clips)
	{
		return prefab(name, go => { anim(go, 16, clips); go.AddComponent<sprite_line>(); });
	}

	static GameObject _tower(string type, int grade, Action<GameObject, tk2dAnimatedSprite> build)
	{
		return prefab(type + grade, go => {
			go.AddComponent<AudioSource>();
			tk2dAnimatedSprite sprite = anim(go, 64, _directions("stay", true));
			build(go, sprite);
			building b = go.GetComponent<building>();
			// A first grade is built through a preview, enabled when placed; a higher grade fights once made.
			b.enabled = grade > 1;
			b.next_grade = grade < 3 ? type + (grade + 1) : string.Empty;
			b.animation_angle = 360f / 32f;
			b.effect_hue = new Color(1f, 0.5f, 0.5f, 1f);
			b.upgrade_progressbar = _health_bar("upgrade_progressbar");
			b.hit_sound = _sound();
			b.shot_sound = _sound();
			if (b is rotable_building)
			{
				((rotable_building)b).rotation_speed = 0.05f;
			}
		});
	}

	static GameObject _tower(string type, int grade)
	{
		switch (type)
		{
			case "machinegun":
				return _tower(type, grade, (go, sprite) => {
					sprite.clips.AddRange(_directions("attack", true));
					go.AddComponent<machinegun>();
				});
			case "fire":
				return _tower(type, grade, (go, sprite) => {
					sprite.clips.AddRange(_directions("attack", false));
					fire f = go.AddComponent<fire>();
					f.flame = _flame();
					f.flame_radius = new Vector2(20, 10);
					f.hit_effect = _effect("fire_effect", "fire");
				});
			case "freeze":
				return _tower(type, grade, (go, sprite) => {
					sprite.clips.AddRange(_directions("attack", false));
					freeze f = go.AddComponent<freeze>();
					f.flame = _flame();
					f.flame_radius = new Vector2(20, 10);
					f.hit_effect = _effect("freeze_effect", "fire");
				});
			case "lazer":
				return _tower(type, grade, (go, sprite) => {
					// The beams show from the attack clip's "start" event frame to its "end" one.
					tk2dSpriteAnimationClip attack = clip("attack01", false, 6);
					attack.frames[1] = new tk2dSpriteAnimationFrame { eventInfo = "start", triggerEvent = true };
					attack.frames[4] = new tk2dSpriteAnimationFrame { eventInfo = "end", triggerEvent = true };
					sprite.clips.Add(attack);
					lazer l = go.AddComponent<lazer>();
					l.laser_explosion = _effect("laser_explosion", "fire");
					l.laser_flare = _effect("laser_flare", "effect");
					l.beam = _line("beam");
					l.attack_point = new Vector2(0, 30);
				});
			case "rocketlauncher":
				return _tower(type, grade, (go, sprite) => {
					sprite.clips.AddRange(_directions("attack", false));
					rocketlauncher r = go.AddComponent<rocketlauncher>();
					r.attacks_radius = new Vector2(20, 10);
					r.rocket_obj = prefab("rocket", rocket_go => {
						anim(rocket_go, 16, clip("rocket", true), clip("explosion"));
						rocket_go.AddComponent<sprite_line>();
						rocket rocket = rocket_go.AddComponent<rocket>();
						rocket.speed = 400;
						rocket.trail = _line("trail", clip("loop", true), clip("end"));
					});
				});
			default:
				return _tower(type, grade, (go, sprite) => {
					sprite.clips.AddRange(_directions("attack", false));
					bfg b = go.AddComponent<bfg>();
					b.attacks_radius = new Vector2(20, 10);
					b.orb = prefab("orb", orb_go => {
						anim(orb_go, 24, clip("sfx", true), clip("explosion"));
						bfg_orb orb = orb_go.AddComponent<bfg_orb>();
						orb.fly_speed = 400;
						orb.damage_radius = 40;
					});
				});
		}
	}

	static GameObject _effect(string name, string clip_name)
	{
		return prefab(name, go => anim(go, 48, clip(clip_name)));
	}

	static void register_towers()
	{
		foreach (string type in tower_types)
		{
			for (int grade = 1; grade <= 3; grade++)
			{
				EngineHost.RegisterAsset("buildings/" + type + "/" + type + grade, _tower(type, grade));
			}
		}
		first_grade_towers = tower_types.Select(type => (GameObject)Resources.Load("buildings/" + type + "/" + type + "1")).ToArray();
	}
}
