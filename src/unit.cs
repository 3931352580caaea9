/*
 * Drives one enemy along a path, applies damage, and handles its death, rewards, status effects
 * and save state. Movement lerps localPosition from _start to _end as _run_time goes from 0 to 1,
 * at _run_multiplier (speed over segment length) per second. _to_position starts each segment and
 * carries overshoot into it, and _move_to_next_point advances along the path or ends it. Slows,
 * hue tints and deferred speed-ups run as callbacks on the shared main timer. write_save_data
 * stores these by method name and load_save_data rebinds them through _string_to_void_method.
 * Awake must run _init before start or load_save_data, since both use the sprite, transform and
 * health bar it sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class unit : MonoBehaviour
{
    /* delegates, enums */
    public enum unit_types
    {
        boss,
        mob
    }

    public enum unit_sizes
    {
        small,
        medium,
        large
    }

    public delegate void on_death_deleagate(unit target);

    public delegate void on_damage_recieved_deleagte(float recieved_amount);

    /// <summary>
    /// Shared by all units. Each Awake increments it and takes the new value as _id, so ids run 1,
    /// 2, 3 in spawn order until load_save_data overwrites _id.
    /// </summary>
    public static int last_spawned_id;
    public unit_types unit_type = unit_types.mob;
    public unit_sizes size;
    /// <summary>
    /// Raised from hit when life drops to 0 or below and no second chance triggers, before rewards
    /// are paid.
    /// </summary>
    public on_death_deleagate on_death;
    public on_damage_recieved_deleagte on_damage_recieved;
    public float speed = 10;


    /// <summary>
    /// _handle_rotation divides the travel heading in degrees by this to pick one of the direction
    /// frames numbered 01 to 16.
    /// </summary>
    public float animation_angle = 22.5f; // dafult is 360 / 16 units
    public bool is_flying;
    public GameObject health_bar;

    /// <summary>
    /// Clip name prefix; _handle_rotation appends the two-digit direction frame, for example
    /// "walk05".
    /// </summary>
    public string animation_current = "walk";

    /* when unit dies - how much hp it takes from user */
    public int hp_cost = 1;

    /* money drop */
    public int money_drop;
    public int research_drop;
    public int research_chance;
    public bool is_use_tween_on_dead;
    public float tween_timeout;
    public float tween_time;

    /// <summary>
    /// Base clip rate that slow_down scales from and speed_up raises; _fps holds the rate currently
    /// in effect.
    /// </summary>
    protected float _default_fps = 30;
    protected Transform _transform;
    /// <summary>
    /// Speed with no slow applied. It is copied from speed in _init and moved only by speed_up and
    /// remove_speed_up.
    /// </summary>
    protected float _default_speed;
    protected bool _run;
    /// <summary>
    /// Progress along the current segment, 0 at _start and 1 at _end. A value above 1 is overshoot
    /// that _to_position carries into the next segment.
    /// </summary>
    protected float _run_time;
    protected int _prev_index = -1;
    /// <summary>
    /// Segment progress per second: speed divided by segment length.
    /// </summary>
    protected float _run_multiplier;
    protected tk2dAnimatedSprite _unit_sprite;
    protected tk2dAnimatedSprite _hit_sprite;

    [SerializeField]
    protected float _life = 100;

    [SerializeField]
    protected unit_prefab _prefab;

    protected Vector3 _start;
    protected Vector3 _end;
    protected int _current_point;
    protected path _path;
    /// <summary>
    /// Number of hue tints still active; the sprite colour goes back to white only when this
    /// returns to 0.
    /// </summary>
    protected int _hue_recieved_times;
    protected float _fps;
    protected UISlider _healtbar_com;
    protected TweenAlpha _healthbar_tweener;
    protected float _max_hp;
    protected float _time_since_dead;
    /// <summary>
    /// Maps names to timer callbacks so load_save_data can rebind saved timers. If a saved callback
    /// name is missing here, that lookup throws.
    /// </summary>
    protected Dictionary<string, Action> _string_to_void_method = new Dictionary<string, Action>();
    /// <summary>
    /// Percent of the strongest slow in effect, 0 when none; slow_down ignores any weaker slow.
    /// </summary>
    protected float _slowdown_strength;
    protected bool _is_passed;
    protected shield_controller _shield;
    protected second_chance_controller _second_chance;
    protected bool _is_invulnerable;
    protected float _time_since_invulnerability_start;
    protected float _invulnerability_time;

    public AudioClip death_sound;
    public AudioClip snarl_sound;

    protected AudioSource _sound_player;

    [NonSerialized]
    public bool is_freezed_by_skill;
    /// <summary>
    /// Delta kept for the parameterless speed_up that runs after a skill freeze ends. A later
    /// deferred call overwrites it.
    /// </summary>
    protected float _speedup_delta;
    protected int _id;
    protected float __start_time;
    /// <summary>
    /// Static caches shared by every unit: loaded prefabs, and each unit_prefab value's name, used
    /// as its resource name.
    /// </summary>
    protected static List<GameObject> _loaded_prefabs = new List<GameObject>();
    protected static Dictionary<unit_prefab, string> _enum_to_prefab_name = new Dictionary<unit_prefab, string>();
    public Action _on_hit_event;
    /// <summary>
    /// -1 means no cloud; cloud_hit only deals damage when its id matches this.
    /// </summary>
    protected int _cloud_id = -1;
    
    /// <summary>
    /// Runs once per type, before first use, and maps every unit_prefab value to its identifier
    /// text, for example Hound to "Hound".
    /// </summary>
    static unit()
    {
        foreach (unit_prefab value in Enum.GetValues(typeof(unit_prefab)))
        {
            _enum_to_prefab_name.Add(value, value.ToString());
        }
    }

    /**
     * constructor methods
     * */
    private void Awake()
    {
        // Flying units sit at z -199, the same depth that _set_position and _to_position give
        // them. Ground units take z from their y through game.get_z.
        if (is_flying)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, -199);
        }

        _init();
        last_spawned_id++;
        _id = last_spawned_id;
        __start_time = Time.realtimeSinceStartup;
    }

    private void Start()
    {
        if (snarl_sound != null) {
            _sound_player.PlaySFX(snarl_sound);
        }
    }


    /// <summary>
    /// Each frame counts down invulnerability, then either fades a dead unit or moves a living one.
    /// Movement stops on the first frame that life is 0 or below.
    /// </summary>
    private void Update()
    {
        if (_is_invulnerable) {
            _time_since_invulnerability_start += Time.deltaTime;

            // The test is strictly greater, so set_invulnerability(0.1f) ends on the first frame
            // the summed deltas pass 0.1 seconds.
            if (_time_since_invulnerability_start > _invulnerability_time) {
                _is_invulnerable = false;
                _time_since_invulnerability_start = 0;
                _invulnerability_time = 0;
            }
        }

        if (_life <= 0) {
            _time_since_dead += Time.deltaTime;
            _on_dead_tween();
        }
        else {
            _update_position();
        }
    }

    public unit_prefab prefab
    {
        get { return _prefab; }
    }

    public int id
    {
        get { return _id; }
    }

    /// <summary>
    /// Once the unit has been dead longer than tween_timeout, alpha drops by tween_time every
    /// frame, not every second. The object is destroyed when alpha is at or below tween_time; with
    /// tween_time 0.1 and alpha 1 that takes about nine frames.
    /// </summary>
    protected virtual void _on_dead_tween()
    {
        if (_time_since_dead > tween_timeout && is_use_tween_on_dead) {
            var current_color = _unit_sprite.color;
            current_color.a -= tween_time;
            _unit_sprite.color = current_color;

            if (current_color.a <= tween_time) {
                Destroy(gameObject);
            }
        }
    }

    /**
     * is unit under hue? 
     * */
    public bool is_under_hue
    {
        get { return _hue_recieved_times != 0; }
    }

    /// <summary>
    /// Elapsed time is not reset here; Update zeroes it when a period ends.
    /// </summary>
    public void set_invulnerability(float time) {
        _is_invulnerable = true;
        _invulnerability_time = time;
    }

    /*
     * initialize unit
     */
    protected void _init()
    {
        _fill_string_to_method_dict();
        _default_speed = speed;
        _sound_player = GetComponent<AudioSource>();
        _transform = gameObject.transform;
        _shield = gameObject.GetComponent<shield_controller>();
        _second_chance = gameObject.GetComponent<second_chance_controller>();
        _max_hp = _life;
        _unit_sprite = GetComponent<tk2dAnimatedSprite>();
        _fps = _default_fps;

        // health_bar starts as the inspector prefab and is replaced by its instance. The instance
        // is parented to this unit and stays hidden until _update_healthbar shows it.
        health_bar = (GameObject)Instantiate(health_bar);
        _healtbar_com = health_bar.GetComponent<UISlider>();
        health_bar.transform.parent = _transform;
        _healthbar_tweener = health_bar.GetComponent<TweenAlpha>();
        // When the bar's alpha tween finishes, _on_healthbar_hided deactivates it, so each hit
        // shows the bar only briefly.
        _healthbar_tweener.onFinished += _on_healthbar_hided;
        NGUITools.SetActive(health_bar, false);
        fit_bar(health_bar);
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key; _init calls this once per instance.
    /// </summary>
    protected void _fill_string_to_method_dict()
    {
        _string_to_void_method.Add("_reset_speed", _reset_speed);
        _string_to_void_method.Add("hide_hit_effect", hide_hit_effect);
        _string_to_void_method.Add("speed_up", speed_up);
    }

    protected void _on_healthbar_hided(UITweener healthbar)
    {
        NGUITools.SetActive(healthbar.gameObject, false);
    }

    /// <summary>
    /// True when dead or past the path's end. The implicit bool operator and _handle_rotation both
    /// treat such units as gone.
    /// </summary>
    public bool is_not_targetable
    {
        get { return _life <= 0 || _is_passed; }
    }

    /**
     * fit progress bar, bastard... 
     */
    public void fit_bar(GameObject target, int y_offset = 0)
    {
        // get progress bar component, force update to find out original width
        UISlider healtbar_com = target.GetComponent<UISlider>();
        healtbar_com.ForceUpdate();

        // final scale 
        var bounds = _unit_sprite.GetBounds();
        float healtbar_target_size = 0;

        switch (size) {
            case unit_sizes.small:
                healtbar_target_size = game.instance.small_progress_bar_size;
                break;
            case unit_sizes.medium:
                healtbar_target_size = game.instance.medium_progress_bar_size;
                break;
            case unit_sizes.large:
                healtbar_target_size = game.instance.large_progress_bar_size;
                break;
        }

        // Example: target width 40 and slider full width 80 give scale 0.5. A Background x scale
        // of 100 becomes 50, the Foreground becomes 46, and the bar's x is -(80 * 0.5) / 2 = -20.
        float healtbar_scale = healtbar_target_size / healtbar_com.fullSize.x;
        Transform bg_transform = target.transform.Find("Background");
        Transform fg_transform = target.transform.Find("Foreground");

        bg_transform.localScale = new Vector3(bg_transform.localScale.x * healtbar_scale, bg_transform.localScale.y, 1);
        fg_transform.localScale = new Vector3(bg_transform.localScale.x - 4, fg_transform.localScale.y, 1);

        target.transform.localPosition = new Vector3(-((healtbar_com.fullSize.x * healtbar_scale) / 2),
                                                bounds.extents.y + y_offset, -1);
    }

    /*
     * update unit position 
     */
    protected void _update_position()
    {
        // When not running (set by setRun or _set_position), the unit stays put and _run_time
        // keeps its value.
        if (!_run || _life <= 0) {
            return;
        }

        if (_run_time <= 1) {
            _transform.localPosition = Vector3.Lerp(_start, _end, _run_time);

            // Keeps the unit in front of the level, at a z at least one lower than the level's
            // transform.
            if (_transform.position.z >= game.instance.get_level().transform.position.z) {
                _transform.position = new Vector3(
                    _transform.position.x,
                    _transform.position.y,
                    game.instance.get_level().transform.position.z - 1
                );
            }

            // Advanced after placing, so on the frame _run_time passes 1 the unit still stands
            // short of _end, and the next frame switches segment. With speed 10 on a 50-unit
            // segment the step is 0.2 per second, 5 seconds per segment.
            _run_time += Time.deltaTime * _run_multiplier;
            return;
        }

        _move_to_next_point();        
    }

    /// <summary>
    /// The multiplier is speed over segment length, for example 10 / 50 = 0.2. A zero-length
    /// segment has no rate, so the unit snaps to _end and goes straight on to the next point.
    /// </summary>
    protected void _recalculate_run_multiplayer()
    {
        var distance = Vector2.Distance(_start, _end);

        if (distance > 0) {
            _run_multiplier = 1 / Vector2.Distance(_start, _end) * speed;
        }
        else {
            _transform.localPosition = _end;
            _move_to_next_point();
        }
    }

    /**
     * move to next point of current path
     */
    protected void _move_to_next_point()
    {
        _current_point++;

        if (_current_point >= _path.point_count()) {
            _is_passed = true;
            game.instance.get_units().past_unit(hp_cost);
            Destroy(gameObject);
        }

        _to_position(_path.get_path_point(_current_point));
    }

    /**
     * slow unit down by delta and reset after time
     */
    public void slow_down(float delta, float time)
    {
        if (_is_invulnerable) {
            return;
        }

        if (delta < _slowdown_strength) {
            return;
        }

        // delta is a percentage of the unslowed speed, so a stronger slow replaces a weaker one
        // rather than compounding it. Example: speed 10 and delta 30 gives new_speed 7 and
        // fps_progress 0.7, so a 30 fps clip plays at 21 fps.
        var new_speed = _default_speed - (_default_speed / 100) * delta;

        /* progress persent as 0.5 = 50% */
        float fps_progress = new_speed / _default_speed;

        /* progress is more than some other slowdown applied to this unit. our will be more significant. recalculate */
        if (delta > _slowdown_strength) {
            speed = new_speed;
            _slowdown_strength = delta;
            _recalculate_run_multiplayer();
        }


        _fps = _default_fps * fps_progress;

        // A delta of 100 or more gives fps of 0 or less and pauses the clip; _reset_speed resumes
        // it.
        if (_fps <= 0) {
            _unit_sprite.Pause();
        }

        _unit_sprite.ClipFps = _fps;

        // Every accepted slow schedules its own reset; a pending reset of an earlier slow is
        // pushed back so it does not restore full speed before this one ends.
        foreach (var pending in main.get_timer().GetCallbackInfo(this)) {
            if (pending.callback.Method.Name == "_reset_speed") {
                // Example: a reset with interval 3 and 2.5 seconds elapsed, then a 2-second slow.
                // currentTime becomes min(2.5, 3 - 2) = 1, leaving 2 seconds, the same as the new
                // reset.
                pending.currentTime = Mathf.Min(pending.currentTime, pending.interval - time);
            }
        }
        // Count 1 makes this a single reset.
        main.get_timer().Add(time, _reset_speed, 1);
    }

    /**
     * reset speed to default. used when slowdown time expired
     */
    protected void _reset_speed()
    {
        _unit_sprite.Resume();
        _fps = _default_fps;
        _unit_sprite.ClipFps = _fps;
        speed = _default_speed;
        _slowdown_strength = 0;
        _recalculate_run_multiplayer();
    }

    /// <summary>
    /// Only gates _update_position; segment progress is kept, so running again resumes mid-segment.
    /// </summary>
    public void setRun(bool run)
    {
        _run = run;
    }

    /**
     * slow unit down by delta and reset after specified time + add temporary color hue
     */
    public void slow_down(float delta, float time, Color hue)
    {
        slow_down(delta, time);

        // Ends the earlier hues' pending timers on the next frame, so stronger slows replace the
        // colour instead of stacking counts, and each count is removed once.
        if (delta >= _slowdown_strength && _hue_recieved_times != 0) {
            foreach (var pending in main.get_timer().GetCallbackInfo(this)) {
                if (pending.callback.Method.Name == "hide_hit_effect") {
                    pending.currentTime = pending.interval;
                }
            }
        }

        // The tint and its count apply even when slow_down rejected the slow, and each tint gets
        // its own hide_hit_effect timer.
        show_hit_effect(hue);
        main.get_timer().Add(time, hide_hit_effect);
    }

    /*
     * temporary increase speed by specified delta
     * recalculate fps to match speed and progress
    */
    public void speed_up(float delta)
    {
        if (is_freezed_by_skill) {
            var units = game.instance.get_units();
            var speedup_time_left = units.slowdown_length - units.time_since_slowdown_start;
            _speedup_delta = delta;
            main.instance.timer.Add(speedup_time_left + 0.05f, speed_up);
            return;
        }

        // Delta as a percent of base speed. Example: base speed 10 and delta 2 give 20, so base
        // and current speed rise by 2, _fps rises by 6 when base fps is 30, and base fps becomes
        // 36.
        var delta_percent = delta / (_default_speed / 100);

        _default_speed += delta;
        speed += delta;

        _fps += _default_fps * (delta_percent / 100);
        _unit_sprite.ClipFps = _fps;

        _default_fps = _default_fps + _default_fps * (delta_percent / 100);
        _recalculate_run_multiplayer();
    }

    /**
     * speed up unit by cached delta
     */
    public void speed_up()
    {
        speed_up(_speedup_delta);
    }

    /**
     * save stuff
    */
    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write(_prefab);

        writer.Write(speed);
        writer.Write(_default_speed);
        writer.Write(_run);
        writer.Write(_run_time);
        writer.Write(_run_multiplier);
        writer.Write(_life);
        writer.Write(_start);
        writer.Write(_end);
        writer.Write(_current_point);
        writer.Write(_hue_recieved_times);
        writer.Write(_fps);
        writer.Write(_default_fps);
        writer.Write(_prev_index);
        writer.Write(_time_since_dead);
        writer.Write(_slowdown_strength);
        writer.Write(_is_passed);
        writer.Write(_is_invulnerable);
        writer.Write(_time_since_invulnerability_start);
        writer.Write(_invulnerability_time);
        writer.Write(is_freezed_by_skill);
        writer.Write(_speedup_delta);
        // The path is saved as its index in the level's paths; Array.IndexOf gives -1 for a path
        // not in that array.
        writer.Write(Array.IndexOf(game.instance.get_level().paths, _path));
        _unit_sprite.SaveState(writer);
        writer.Write(_id);
      
        // Each i_unit_component writes its type name and then its own data; load_save_data uses
        // the name to match it.
        var components = convert_to_array<i_unit_component>(GetComponents(typeof(i_unit_component)));

        foreach (var com in components) {
            writer.Write(com.GetType().Name);
            com.write_save_data(writer);
        }

        writer.Write(transform.position);

        // Only this unit's timers. Each is written as interval, callback method name, repeat
        // count, elapsed time and completed count.
        var baked_timers = main.instance.timer.GetCallbackInfo(this);
        writer.Write(baked_timers.Count);

        foreach (var timer in baked_timers) {
            writer.Write(timer.interval);
            writer.Write(timer.callback.Method.Name);
            writer.Write(timer.count);
            writer.Write(timer.currentTime);
            writer.Write(timer.currentCount);
        }

        writer.Write(_cloud_id);
    }

    /**
     * load stuff
     */
    public void load_save_data(PFBinaryReader reader)
    {
        speed = reader.ReadSingle();
        _default_speed = reader.ReadSingle();
        _run = reader.ReadBoolean();
        _run_time = reader.ReadSingle();
        _run_multiplier = reader.ReadSingle();
        _life = reader.ReadSingle();
        _start = reader.ReadVector3();
        _end = reader.ReadVector3();
        _current_point = reader.ReadInt32();
        _hue_recieved_times = reader.ReadInt32();
        _fps = reader.ReadSingle();
        _unit_sprite.ClipFps = _fps;
        _default_fps = reader.ReadSingle();
        _prev_index = reader.ReadInt32();
        _time_since_dead = reader.ReadSingle();
        _slowdown_strength = reader.ReadSingle();
        _is_passed = reader.ReadBoolean();
        _is_invulnerable = reader.ReadBoolean();
        _time_since_invulnerability_start = reader.ReadSingle();
        _invulnerability_time = reader.ReadSingle();
        is_freezed_by_skill = reader.ReadBoolean();
        _speedup_delta = reader.ReadSingle();

        _path = game.instance.get_level().paths[reader.ReadInt32()];
        _unit_sprite.LoadState(reader);

        _id = reader.ReadInt32();

        var components = convert_to_array<i_unit_component>(GetComponents(typeof(i_unit_component)));

        // Loops once per current component and finds the one whose type name was read; First
        // throws if none matches.
        foreach (var com in components)
        {
            var com_name = reader.ReadString();
            components.First(a => a.GetType().Name == com_name).read_save_data(reader);
        }

        transform.position = reader.ReadVector3();

        var count = reader.ReadInt32();

        for (var i = 0; i < count; i++)
        {
            var interval = reader.ReadSingle();
            var method_name = reader.ReadString();
            var call_count = reader.ReadInt32();
            var current_time = reader.ReadSingle();
            var current_count = reader.ReadInt32();

            // Timers are rebuilt from saved method names, with their interval, repeat count,
            // elapsed time and completed count restored. Bound to this unit and method, so a later
            // save finds them again by target and name.
            Timer.timerDelegate callback = (Timer.timerDelegate)Delegate.CreateDelegate(typeof(Timer.timerDelegate), this, _string_to_void_method[method_name].Method);
            main.get_timer().Add(interval, callback, call_count, current_time, current_count);
        }

        _cloud_id = reader.ReadInt32();
    }

    /// <summary>
    /// Copies a non-generic list, such as the result of GetComponents, into a typed array; every
    /// element must be assignable to T.
    /// </summary>
    protected static T[] convert_to_array<T>(System.Collections.IList list)
    {
        T[] ret = new T[list.Count];
        list.CopyTo(ret, 0);
        return ret;
    }

    /**
     * is max hp? 
     * */
    public bool is_max_hp
    {
        get { return _max_hp == _life; }
    }

    /**
     * remove temporary speed up effect
     */
    public void remove_speed_up(float delta)
    {
        _default_speed -= delta;
        speed -= delta;

        // Base fps is divided back by the same ratio speed_up raised it by, before the percent is
        // taken from the already reduced speed.
        _default_fps = _default_fps * _default_speed / (_default_speed + delta);
        var delta_percent = delta / (_default_speed / 100);
        _fps -= _default_fps * (delta_percent / 100);
        _unit_sprite.ClipFps = _fps;

        _recalculate_run_multiplayer();
    }

    /**
     * recalculate position based on a time delta
     */
    public Vector3 get_position_by_delta(float delta)
    {
        if (delta == 0) {
            return transform.position;
        }

        var time = delta * _run_multiplier + _run_time;
        Vector2 pos;

        if (time > 1) {
            time--;
            pos = Vector2.Lerp(_end, _path.get_path_point(_current_point + 1), time);
        }
        else {
            pos = Vector2.Lerp(_start, _end, time);
        }

        return new Vector3(pos.x, pos.y, game.instance.get_z(pos.y));
    }

    /*
     * fit current healthbar to current hp 
     */

    public float life
    {
        get { return _life; }
        set
        {
            if (value >= _max_hp) {
                if (_life > _max_hp) {
                    throw new Exception("Current life can't be more than max hp");
                }

                if (_life != _max_hp) {
                    _life = _max_hp;
                    _update_healthbar(true);
                }

                return;
            }

            _life = value;
            _update_healthbar(_life > 0);
        }
    }

    /// <summary>
    /// The slider value is life / max, written as a percent over 100: life 25 of 100 gives 0.25.
    /// The alpha tween restarts each time, so the bar fades and hides again.
    /// </summary>
    protected void _update_healthbar(bool is_show)
    {
        _healtbar_com.sliderValue = (_life / (_max_hp / 100)) / 100;
        NGUITools.SetActive(health_bar, is_show);
        _healthbar_tweener.Reset();
        _healthbar_tweener.Play(true);
    }

    public void trigget_healthbar(bool is_show)
    {
        _update_healthbar(is_show);
    }

    /*
     * initialize starting point and run 
    */
    public void start(path p)
    {
        start(p, 0);
    }

    /**
      * start unit on path, at specified point
      * */
    public void start(path p, int goto_point)
    {
        game.instance.get_units().spawned_units_count++;
        _run_time = 0;
        _path = p;
        _current_point = goto_point;

        if (goto_point == 0) {
            _set_position(_path.get_path_point(0));
        }
        else {
            _set_position(transform.position);
        }

        _to_position(_path.get_path_point(_current_point));
        _handle_rotation(true, true);
    }

    /**
     * max hp getter
     */
    public float max_hp
    {
        get { return _max_hp; }
    }

    /**
     * animated sprite getter
     */
    public tk2dAnimatedSprite sprite
    {
        get { return _unit_sprite; }
    }

    public int cloud_id
    {
        get { return _cloud_id; }
        set { _cloud_id = value;}
    }

    /// <summary>
    /// Cloud damage only lands on units tagged with that cloud's id.
    /// </summary>
    public void cloud_hit(float strength, int cloud_id)
    {
        if (_cloud_id == cloud_id) {
            hit(strength);
        }
    }

    /*
     * take damage 
     */
    public float hit(float strength)
    {
        if (_is_invulnerable) {
            return 0;
        }

        if (_life <= 0) {
            throw new ArgumentException("trying to attack unit with hp 0 or below!");
        }

        if (_shield) {
            var passed_strength = _shield.take_damage(strength);

            // Only damage the shield lets through goes on; a result of 0 or less means it absorbed
            // everything.
            if (passed_strength > 0) {
                strength = passed_strength;
            }
            else  {
                return 0;
            }
        }

        if (on_damage_recieved != null) {
            on_damage_recieved(strength);
        }
        life -= strength;

        /* current unit have only one life =( */
        if (_life <= 0) {
            // A triggered second chance ends the hit here, skipping the death steps and
            // _on_hit_event.
            if (_second_chance != null && _second_chance.trigger())
            {
                return 0;
            }

            // Registered before the dead clip plays, so its completion destroys the unit unless
            // the fade tween handles removal.
            _unit_sprite.animationCompleteDelegate += _on_dead_animation_played;

            if (on_death != null) {
                on_death(this);
            }

            game.instance.get_level().energy += money_drop;

            System.Random rnd = new System.Random();
            // Next(0, 100) returns 0 to 99, so a chance of 10 succeeds on 10 of the 100 values.
            var research_points_drop = rnd.Next(0, 100) < research_chance ? research_drop : 0;
            main.instance.stats.ResearchMoney += research_points_drop;

            _show_money_popup();
            _show_research_points_popup(research_points_drop);
            _cleanup();
            game.instance.get_units().kill_unit();
            // Resumes first, because a slow of 100 percent or more may have paused the clip.
            _unit_sprite.Resume();
            _unit_sprite.Play("dead");

            if (death_sound != null) {
                _sound_player.PlaySFX(death_sound);
            }

            _handle_achievement_progress();
            _on_dead();
        }

        // Fires for each hit that reaches life without triggering a second chance, including the
        // killing one.
        if (_on_hit_event != null) {
            _on_hit_event();
        }

        return strength;
    }

    protected void _handle_achievement_progress()
    {
        if (unit_type == unit_types.boss) {
            main.instance.stats.AchievmentProgress.report_progress(1, achievement_struct.achievement_types.bosses_kill);
        }
    }

    /**
     * path getter 
     * */
    public path cur_path
    {
        get { return _path; }
    }

    /**
     * handle unit dead 
     * */
    protected virtual void _on_dead()
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, -1);
    }

    /**
     * on dead animation complete event
     * */
    protected void _on_dead_animation_played(tk2dAnimatedSprite sprite, int clip_id)
    {
        if (!is_use_tween_on_dead) {
            Destroy(gameObject);
        }
    }

    /*
     * cleanup 
     */
    protected void _cleanup()
    {
    }

    /// <summary>
    /// The money popup sits at the top of the sprite's renderer bounds; the research popup sits 30
    /// units lower.
    /// </summary>
    protected void _show_money_popup()
    {
        var bounds = _unit_sprite.GetComponent<Renderer>().bounds;
        game.instance.ui.show_moneydrop_popup((Vector2)_transform.position + new Vector2(0, bounds.extents.y), money_drop);
    }

    protected void _show_research_points_popup(int value)
    {
        var bounds = _unit_sprite.GetComponent<Renderer>().bounds;
        game.instance.ui.show_research_drop_popup((Vector2)_transform.position + new Vector2(0, bounds.extents.y - 30), value);
    }

    /*
     * show effect on hit 
     */
    public void show_hit_effect(Color hue, GameObject effect)
    {
        show_hit_effect(hue);

        GameObject hit_effect_go = null;

        foreach (Transform child in transform)
        {
            if (child.gameObject.name == effect.name + "(Clone)") {
                hit_effect_go = child.gameObject;
                break;
            }
        }

        if (hit_effect_go != null) {
            hit_effect_go.renderer.enabled = true;
        }
        else {
            hit_effect_go = (GameObject)Instantiate(effect);
            hit_effect_go.transform.parent = _transform;
            hit_effect_go.transform.localPosition = new Vector3(0, 0, -1);
        }

        var this_hit_sprite = hit_effect_go.GetComponent<tk2dAnimatedSprite>();
        this_hit_sprite.animationCompleteDelegate += _on_effect_anim_done;
        this_hit_sprite.Play("fire");
    }

    /// <summary>
    /// Hidden rather than destroyed, so the next show_hit_effect can reuse the instance.
    /// </summary>
    protected void _on_effect_anim_done(tk2dAnimatedSprite sprite, int clip_id)
    {
        sprite.gameObject.renderer.enabled = false;
    }

    /*
    * show given shader effect
    */
    public void show_hit_effect(Color hue)
    {
        _unit_sprite.color = hue;
        _hue_recieved_times++;
    }

    /*
     * reset all hue effects  
    */
    public void hide_hit_effect()
    {
        _hue_recieved_times--;

        if (_hue_recieved_times == 0) {
            _unit_sprite.color = Color.white;
        }
    }

    /// <summary>
    /// Stops running and sets _start and _end to the same point, a zero-length segment. Ground
    /// units take z from y through game.get_z; flying units get -199.
    /// </summary>
    protected void _set_position(Vector2 position)
    {
        _run = false;

        _start.x = position.x;
        _start.y = position.y;

        if (!is_flying) {
            _start.z = game.instance.get_z(position.y);
        }
        else {
            _start.z = -199f;
        }

        _end.x = _start.x;
        _end.y = _start.y;
        _end.z = _start.z;
        _transform.localPosition = _start;
    }

    /// <summary>
    /// Index of the path point the unit is walking toward.
    /// </summary>
    public int current_path_point
    {
        get { return _current_point; }
    }

    /*
     * rotate unit to specific point, recalculate speed 
     */
    protected void _to_position(Vector2 position)
    {
        var prev_distance = Vector2.Distance(_start, _end);
        _run = true;
        _start.x = _transform.localPosition.x;
        _start.y = _transform.localPosition.y;
        _start.z = _transform.localPosition.z;
        _end.x = position.x;
        _end.y = position.y;
        var next_distance = Vector2.Distance(_start, _end);

        /* calculate relation between scews */
        var delta = next_distance / prev_distance;

        if (_run_time > 1) {
            _run_time = (_run_time - 1) / delta;
        }
        else {
            _run_time = 0;
        }

        _recalculate_run_multiplayer();

        if (!is_flying) {
            _end.z = game.instance.get_z(position.y);
        }
        else {
            _end.z = -199f;
        }

        // Turns to the new heading while keeping the current frame.
        _handle_rotation(false, true);

        /* move hp bar */
        var hp_position = health_bar.transform.localPosition;
        health_bar.transform.localPosition = new Vector3(
                                            hp_position.x,
                                            _unit_sprite.GetBounds().extents.y,
                                            hp_position.z
        );


        /* move shield (if it's exists) */
        var shield_bar = transform.Find("shield_bar(Clone)");

        if (shield_bar != null) {
            hp_position = shield_bar.localPosition;
            shield_bar.localPosition = new Vector3(
                hp_position.x,
                _unit_sprite.GetBounds().extents.y + 6f,
                hp_position.z);
        }
    }

    /*
     * handle unit rotation based on his position 
     */
    public void _handle_rotation(bool use_random_frame, bool frame_transfer = true)
    {
        // Heading in degrees, from 0 to 360, with 0 along +x.
        var rotation_angle = Mathf.Atan2(_start.y - _end.y, _start.x - _end.x) * 180 / Mathf.PI + 180;

        // Example with sectors of 22.5: moving along +y gives -90 + 180 = 90 and frame 5. Moving
        // along +x gives 360 or 0, so frame 17 or 1, and 17 is clamped to 1.
        var frame_id = Mathf.RoundToInt(rotation_angle / animation_angle) + 1;

        /* special case for near-zero angle, when it sometimes rotates back */
        if (frame_id > 16 || frame_id < 1) {
            frame_id = 1;
        }

        // Dead or passed units keep their clip, so the dead animation is not replaced.
        if (frame_id == _prev_index || is_not_targetable) {
            return;
        }

        // Pads the frame to two digits, so 5 becomes "05".
        var frame_id_str = frame_id < 10 ? "0" + frame_id : frame_id.ToString();
        /* it's done this way, to not reset current animation every time */
        _unit_sprite.Play(animation_current + frame_id_str, use_random_frame, frame_transfer);
        _unit_sprite.ClipFps = _fps;
    }

    /**
     * return current distance to the next point
     */
    protected float _distance_to_next_point
    {
        get { return Vector2.Distance(_transform.localPosition, _path.get_path_point(_current_point)); }
    }

    /*
     * time to end getter
     * */
    public float time_to_end
    {
        // Seconds to finish: the distance to the next point plus the path's length from that
        // point, divided by current speed, so slows lengthen it.
        get { return (_distance_to_next_point + _path.get_path_length(_current_point)) / speed; }
    }

    /*
     * create unit instance, start it on target path, on path point = 0 
     */
    public static GameObject create(GameObject parent, path p, unit_prefab prefab)
    {
        // Parents the instance under parent and starts it at path point 0.
        var unit_prefab = enum_to_prefab(prefab);
        var spawned = (GameObject)Instantiate(unit_prefab);
        spawned.transform.parent = parent.transform;
        spawned.GetComponent<unit>().start(p);

        return spawned;
    }

    /**
     * return current unit prefab for enum value
     * */
    public static GameObject enum_to_prefab(unit_prefab prefab)
    {
        // The first request for a prefab loads it from Resources at units_prefabs_path plus its
        // name. Later requests reuse the cached object, found by name.
        var prefab_name = _enum_to_prefab_name[prefab];
        var cached = _loaded_prefabs.FirstOrDefault(a => a.name == prefab_name);

        if (cached == null) {
            var loaded = (GameObject)Resources.Load(game.instance.units_prefabs_path + prefab_name);
            _loaded_prefabs.Add(loaded);

            return loaded;
        }
        
        return cached;
    }

    public static implicit operator bool(unit input)
    {
        // UnityEngine.Object's == treats null and destroyed objects alike, and dead or passed
        // units also give false, so if (u) checks for a live target.
        if (input == null) {
            return false;
        }

        if (input.is_not_targetable) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each name is also the resource name that enum_to_prefab loads.
    /// </summary>
    public enum unit_prefab
    {
        BIOTANK,
        Brute,
        Butterfly,
        Corpse,
        Crosslinked,
        DREAD,
        FURIOUS,
        Hound,
        MOTHER,
        Ramper,
        Slinger,
        Spider,
        ZEUS,
        Zombie,
        Zombie2,
        DREAD_SPAWN,
        Manticore,
        Torturer,
        LIZARD,
        spawner,
        larva,
        DORR
    }
    ;
}
