/*
 * Owns the enemy units, kept as child transforms, and drives wave progression, unit counters, a
 * timed slowdown skill, saving and nearest-target lookup. Each frame Update advances the slowdown
 * timer, then _update_wave spawns through the level until it reports done. Once no units remain,
 * _update_wave calls start_wave, which settles achievements and money and then, immediately or via
 * the timer, runs _process_wave_start to switch waves or end the level. Slowdown sprites are
 * pooled, and a sprite counts as free while its parent is the game transform.
 */
using UnityEngine;
using System.Collections.Generic;
using PFExtensions;
using System.Linq;
using Newtonsoft.Json.Linq;

public class units : MonoBehaviour
{
  /// <summary>
  /// This is the number of slowdown sprites created up front; the pool grows past it on demand.
  /// </summary>
  protected const int _pool_size = 8;
  /// <summary>
  /// True while the current wave still has items to spawn, as reported by the level.
  /// </summary>
  protected bool _spawn_in_process = true;
  protected List<tk2dSprite> _slowdown_buff_anims = new List<tk2dSprite>();
  protected float _anim_scale_koef = 1.5f;
  /// <summary>
  /// Stays -1 until the first start_wave records the level hp.
  /// </summary>
  protected float _hp_on_wave_start = -1;


  public delegate void on_unit_created_delegate();
  public delegate void wave_change_delegate(int wave_num);
  public delegate void on_units_past_delegate(int damage);

  public on_unit_created_delegate on_unit_created;
  public wave_change_delegate on_wave_changed;
  public on_units_past_delegate on_unit_past;


  protected unit_wave _current_wave;
  protected int _wave_index;
  protected int _current_unit_count;
  protected int _past_unit_count;
  protected int _killed_unit_count;
  protected int _next_wave_index;
  protected bool _is_waiting_for_next_wave;
  protected slowdown_buff_struct _slowdown_buff;
  protected int _in_slowdown_anim_pool;
  protected bool _is_slowdown_used;
  protected float _time_since_slowdown_start;
  protected int _spawned_units_count;

  void Awake()
  {
    // Reads the slowdown strength and length from the first buff entry whose type is
    // enemies_slowdown.
    _slowdown_buff = (slowdown_buff_struct)main.instance.buffs.First(a => a.type == base_buff_struct.buff_types.enemies_slowdown);
    GameObject buff_anim_prefab = game.instance.get_buff_anim(base_buff_struct.buff_types.enemies_slowdown.ToString());
    for (int i = 0; i < _pool_size; i++)
    {
      GameObject anim_spawn = (GameObject)Object.Instantiate(buff_anim_prefab);
      // Parenting to the game transform is what marks a sprite as free in the pool.
      anim_spawn.transform.parent = game.instance.transform;
      anim_spawn.renderer.enabled = false;
      _slowdown_buff_anims.Add(anim_spawn.GetComponent<tk2dSprite>());
    }
    _in_slowdown_anim_pool = _pool_size;

  }

	void Update () 
	{
    if (_is_slowdown_used)
    {
      _time_since_slowdown_start += Time.deltaTime;
      // The effect ends once the elapsed time exceeds slowdown_length, and the timer is reset to 0
      // for the next use.
      if (_time_since_slowdown_start > _slowdown_buff.slowdown_length)
      {
        _is_slowdown_used = false;
        _time_since_slowdown_start = 0;
        _hide_slowdown_effect();
      }
    }
    _update_wave();
	}

  protected void _hide_slowdown_effect()
  {
    // Sprites destroyed with a slowed unit that reached the base leave the pool first.
    _slowdown_buff_anims.RemoveAll(a => a == null);
    foreach (tk2dSprite sprite in _slowdown_buff_anims)
    {
      // A sprite parented elsewhere is attached to a unit, so that unit loses its frozen flag and
      // the sprite goes back to the pool.
      if (sprite.transform.parent != game.instance.transform)
      {
        sprite.transform.parent.gameObject.GetComponent<unit>().is_freezed_by_skill = false;
        _return_slowdown_animation_to_pool(sprite);
      }
    }
  }

  public void write_save_data(PFBinaryWriter writer)
  {
    // The field order here must match load_save_data exactly. It is nine scalars, then the child
    // count, then one record per unit.
    writer.Write(_spawn_in_process);
    writer.Write(_is_slowdown_used);
    writer.Write(_is_waiting_for_next_wave);
    writer.Write(_current_unit_count);
    writer.Write(_past_unit_count);
    writer.Write(_killed_unit_count);
    writer.Write(_next_wave_index);
    writer.Write(_time_since_slowdown_start);
    writer.Write(_wave_index);
    writer.Write(transform.childCount);
    foreach (Transform unit_tfm in transform)
    {
      unit_tfm.gameObject.GetComponent<unit>().write_save_data(writer);
    }
  }

  public void load_save_data(PFBinaryReader reader)
  {
    _spawn_in_process = reader.ReadBoolean();
    _is_slowdown_used = reader.ReadBoolean();
    _is_waiting_for_next_wave = reader.ReadBoolean();
    _current_unit_count = reader.ReadInt32();
    _past_unit_count = reader.ReadInt32();
    _killed_unit_count = reader.ReadInt32();
    _next_wave_index = reader.ReadInt32();
    _time_since_slowdown_start = reader.ReadSingle();
    _wave_index = reader.ReadInt32();
    // The current wave is not stored in the save; it is rebuilt from the saved index.
    _current_wave = game.instance.get_level().waves[_wave_index];
    // A battle saved between two waves waits again for the next one.
    if (_is_waiting_for_next_wave)
    {
      // This wait starts over with the full time_before_next, not the remaining time.
      main.get_timer().Add(_current_wave.time_before_next, _process_wave_start);
    }
    int readed_unit_count = reader.ReadInt32();
    Debug.Log("units readed: " + readed_unit_count);
    for (int i = 0; i < readed_unit_count; i++)
    {
      // Each unit record is read as an Int32 prefab id followed by whatever unit.load_save_data
      // consumes.
      unit.unit_prefab unit_id = (unit.unit_prefab)reader.ReadInt32();
      Debug.Log("reading units. Unit prefab: " + unit_id);
      GameObject unit_prefab = unit.enum_to_prefab(unit_id);
      GameObject u = (GameObject)Object.Instantiate(unit_prefab);
      u.transform.parent = transform;
      
      unit u_script = u.GetComponent<unit>();
      u_script.load_save_data(reader);
      u_script.start(u_script.cur_path, u_script.current_path_point);

      // Units saved while slowed get a fresh animation. Update then continues the saved slowdown
      // timer.
      if (u_script.is_freezed_by_skill)
      {
        _set_slowdown_anim(u_script);
      }
    }
  }

  public bool is_slowdown_used { get { return _is_slowdown_used; } }

  public int current_unit_count
  {
    get { return _current_unit_count; }
    set
    {
      // The value is stored before the negative check, and every set fires on_unit_created.
      _current_unit_count = value;
      if (_current_unit_count < 0)
      {
        throw new MissingReferenceException("Current unit count can't be lower then zero!");
      }
      if (on_unit_created != null)
      {
        on_unit_created();
      }
    }
  }

  public void past_unit(int hp_damage)
  {
    // This decrements the field directly, so neither the negative check nor on_unit_created runs.
    _current_unit_count--;
    _past_unit_count++;
    if (on_unit_past != null)
    {
      on_unit_past(hp_damage);
    }
  }

  public void kill_unit()
  {
    _current_unit_count--;
    _killed_unit_count++;
  }

  public int killed_unit_count
  {
    get { return _killed_unit_count; }
  }

  public int spawned_units_count
  {
    get { return _spawned_units_count; }
    set { _spawned_units_count = value; }
  }

  public List<unit> get_units_by_id(int[] ids)
  {
    List<unit> u = new List<unit>();
    // Empty input gives an empty list, but ids with no match give null.
    if (ids.Length == 0)
    {
      return u;
    }

    foreach (Transform tfm in transform)
    {
      unit unit_component = tfm.GetComponent<unit>();
      if (ids.Contains(unit_component.id))
      {
        u.Add(unit_component);
      }
    }

    if (u.Count == 0)
    {
      return null;
    }

    return u;
  }

  public unit get_units_by_id(int id)
  {
    // An id of -1 means no unit and returns null. A missing id or duplicate ids throw.
    if (id == -1)
    {
      return null;
    }
    List<unit> u = get_units_by_id(new int[] { id });
    if (u == null)
    {
      throw new MissingReferenceException("No unit with specified id");
    }
    if (u.Count > 1)
    {
      throw new UnityException("There is units with duplicated ids");
    }
    return u[0];
  }

  public void start_wave(int index)
  {
    _next_wave_index = index;
    level l = game.instance.get_level();
    if (_current_wave != null)
    {
      player_achievment_progress p = main.instance.stats.AchievmentProgress;
      // The wave counts as damage-free when hp is not below its value at the wave's start.
      if (l.hp >= _hp_on_wave_start)
      {
        p.report_progress(1, achievement_struct.achievement_types.pass_waves_without_damage);
      }
      else
      {
        p.clear_progress(achievement_struct.achievement_types.pass_waves_without_damage);
      }
      p.report_progress(1, achievement_struct.achievement_types.pass_waves);
      _hp_on_wave_start = l.hp;
      l.energy += _current_wave.money_drop;
      game.instance.ui.show_moneydrop_popup(game.instance.get_level().main_build_position, _current_wave.money_drop);
      // _update_wave stays idle from here until _process_wave_start clears this flag.
      _is_waiting_for_next_wave = true;
      if (_current_wave.time_before_next == 0)
      {
        _process_wave_start();
      }
      else
      {
        main.get_timer().Add(_current_wave.time_before_next, _process_wave_start);
      }
    }
    else
    {
      _hp_on_wave_start = l.hp;
      _process_wave_start();
    }
  }

  protected void _process_wave_start()
  { 
    _is_waiting_for_next_wave = false;
    level l = game.instance.get_level();
    // A valid index becomes the current wave, and listeners get a 1-based number. With 5 waves,
    // index 5 ends the level, but only if hp is still above 0.
    if (_next_wave_index < l.waves.Length)
    {
      _wave_index = _next_wave_index;
      _current_wave = l.waves[_next_wave_index];
      if (on_wave_changed != null)
      {
        on_wave_changed(_wave_index + 1);
      }
    }
    else
    {
      _current_wave = null;
      if (l.hp > 0)
      {
        game.instance.get_level().process_level_end(true);
      }
    }
  }

  public int current_wave { get { return _wave_index; } }

  protected tk2dSprite _get_slodown_animation_from_pool()
  {
    // When the pool is empty, a new sprite is created and returned to the pool. That sets its
    // parent and raises the counter to 1, so the lookup below finds it.
    if (_in_slowdown_anim_pool == 0)
    {
      GameObject buff_anim_prefab = game.instance.get_buff_anim(base_buff_struct.buff_types.enemies_slowdown.ToString());
      GameObject anim_spawn = (GameObject)Object.Instantiate(buff_anim_prefab);
      tk2dSprite sprite = anim_spawn.GetComponent<tk2dSprite>();
      _slowdown_buff_anims.Add(sprite);
      _return_slowdown_animation_to_pool(sprite);
    }
    _in_slowdown_anim_pool--;
    // This takes the first sprite still parented to the game transform.
    return _slowdown_buff_anims.First(a => a.gameObject.transform.parent == game.instance.transform);
  }

  protected void _return_slowdown_animation_to_pool(tk2dSprite sprite)
  {
    sprite.gameObject.transform.parent = game.instance.transform;
    sprite.renderer.enabled = false;
    sprite.scale = Vector3.one;
    _in_slowdown_anim_pool++;
  }

  public void use_slowdown(bool forced = false)
  {
    // Repeated calls during an active slowdown are ignored. Only units present now are slowed.
    if (_is_slowdown_used)
    {
      return;
    }
    _is_slowdown_used = true;
    foreach (Transform tfm in transform)
    {
      unit u = tfm.gameObject.GetComponent<unit>();
      if (u)
      {
        u.slow_down(_slowdown_buff.slowdown_strength, _slowdown_buff.slowdown_length);
        u.is_freezed_by_skill = true;
        _set_slowdown_anim(u);
      }
    }
  }

  protected void _set_slowdown_anim(unit target)
  {
    tk2dSprite sprite = _get_slodown_animation_from_pool();
    sprite.renderer.enabled = true;
    sprite.transform.parent = target.transform;
    Bounds base_bounds = target.sprite.GetBounds();
    // Fits the animation to the unit's sprite bounds. For example, diff 0.8 gives a target scale
    // of 1.2, and the tween grows from 0.3 with z kept at 1.
    float diff = sprite.GetBounds().ScaleDiff(base_bounds);
    Vector3 targetScale = new Vector3(diff * _anim_scale_koef, diff * _anim_scale_koef, 1);
    tk2dPFScaleTweener tw = sprite.GetComponent<tk2dPFScaleTweener>();
    tk2dPFColorTweener cw = sprite.GetComponent<tk2dPFColorTweener>();
    sprite.color = cw.from;
    cw.Play(true);

    tw.from = targetScale / 4;
    tw.from.z = 1;
    sprite.scale = tw.from;
    tw.to = targetScale;
    tw.Play(true);
    // Vector3.back is (0, 0, -1), which places the sprite one unit toward the camera from the
    // unit.
    sprite.transform.localPosition = Vector3.back;
    target.on_death += _on_unit_death;
  }

  protected void _on_unit_death(unit target)
  {
    if (target.is_freezed_by_skill)
    {
      target.is_freezed_by_skill = false;
      _slowdown_buff_anims.RemoveAll(a => a == null);
      // The sprite attached to the dying unit is reparented to the game transform, so it isn't
      // lost with the unit.
      tk2dSprite sprite = _slowdown_buff_anims.FirstOrDefault(a => a.transform.parent == target.transform);
      if (sprite != null)
      {
        _return_slowdown_animation_to_pool(sprite);
      }
    }
  }

  public float time_since_slowdown_start
  {
    get { return _time_since_slowdown_start; }
  }

  public float slowdown_length { get { return _slowdown_buff.slowdown_length; } }

  protected void _update_wave()
  {
    if (_is_waiting_for_next_wave)
    { 
      return;
    }
    if (_current_wave != null &&_spawn_in_process)
    {
      // The level returns false once all items of the wave have spawned.
      _spawn_in_process = _try_generate_waves();
    }
    
    // Both conditions are required: spawning must be done and no live units may remain before the
    // next wave starts.
    if (!_spawn_in_process && _current_unit_count == 0)
    {
      start_wave(_wave_index + 1);
      // Setting the flag to true makes the next wave spawn when the wait ends. After the last
      // wave, _current_wave is null, so the flag stays true and no further wave is started.
      _spawn_in_process = true;
    }
  }

  protected bool _try_generate_waves()
  {
    return game.instance.get_level().spawn_wave_items();
  }

  public unit get_closest(Vector2 position, float max_distance)
  {
    List<unit> u = get_closest(position, max_distance, 1, false);
    return u.Count > 0 ? u[0] : null;
  }

  public unit get_closest(Vector2 position, float max_distance, bool dont_include_flying)
  {
    List<unit> u = get_closest(position, max_distance, 1, dont_include_flying);
    return u.Count > 0 ? u[0] : null;
  }

  public List<unit> get_closest(Vector2 position, float max_distance, int number, bool dont_include_flying)
  {
    List<unit> result = new List<unit>();
    if (_current_unit_count == 0)
    {
      return result;
    }

    foreach (Transform child in transform)
    {
      unit u = child.gameObject.GetComponent<unit>();
      if (u == null) continue;
      if(dont_include_flying && u.is_flying) continue;
      if(u.is_not_targetable) continue;
      // The distance check is strict, so a unit exactly at max_distance is excluded.
      if (Vector2.Distance(child.position, position) < max_distance)
      {
        result.Add(u);
      }
    }
    // Ascending time_to_end, so units closest to finishing their path come first. GetRange then
    // takes at most number of them.
    result.Sort(compare_units_by_path);
    return result.GetRange(0, number > result.Count ? result.Count : number);
  }

  protected int compare_units_by_path(unit a, unit b)
  {
    if (a.time_to_end > b.time_to_end)
    {
      return 1;
    }
    else if (a.time_to_end < b.time_to_end)
    {
      return -1;
    }
    else
    {
      return 0;
    }
  }
}
