/*
 * Runs one battle level. Awake and Start set hit points, energy, a pool of speed-up animations and
 * a hidden hex tile overlay. After that, spawn_wave_items is called repeatedly to walk each path's
 * packs of units in query_position order and release them on timers. Changes to hp, energy and
 * speed go through property setters that clamp or record values and notify listeners, and
 * speed_state drives Time.timeScale. Buildings are kept in a dictionary keyed by tile; upgrade,
 * sell and the speed-up buff move animations between towers and the pool the level owns. When hp
 * reaches zero, or process_level_end is called with a win, the run is scored, player stats and
 * achievements are updated, and the result screen is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class level : MonoBehaviour
{
    public delegate void on_speed_change_delegate(speed_states new_state);

    public enum speed_states
    {
        NORMAL,
        PAUSED,
        SPEEDUP
    }

    public delegate void on_hp_chage_delegate(int new_value);

    public delegate void on_energy_change_delegate(int new_value);

    /// <summary>
    /// Number of speed-up animations created in Awake; when all of them are attached, the pool
    /// grows by cloning.
    /// </summary>
    protected const int _pool_size = 6;

    /// <summary>
    /// Building objects keyed by tile coordinate; after an upgrade completes, the tile's value is
    /// replaced with the new building.
    /// </summary>
    public Dictionary<Vector2, GameObject> buildings = new Dictionary<Vector2, GameObject>();
    public on_speed_change_delegate on_speed_changed;
    public on_hp_chage_delegate on_hp_changed;
    public on_energy_change_delegate on_energy_changed;
    public int start_energy = 2000;
    public tk2dSprite back;
    public hexmap tiles;
    public path[] paths;
    public unit_wave[] waves;
    public Vector2 main_build_tile_pos;
    public int main_build_tile_radius_bonus;

    [SerializeField]
    protected Vector2 _main_build_position;

    [SerializeField]
    protected int _hp;

    protected int _max_hp;

    protected GameObject _tilemap;

    protected GameObject[] _tilemap_tiles;

    protected int _energy;

    protected speed_states _speed_state;

    /// <summary>
    /// Running total of every decrease made through the energy setter; it is saved and restored
    /// with the level.
    /// </summary>
    protected int _energy_spended;

    /// <summary>
    /// The value -1 never equals a wave index, so the first spawn_wave_items call always runs
    /// process_reset.
    /// </summary>
    protected int _prev_wave_index = -1;

    /// <summary>
    /// Advanced in Update by scaled Time.deltaTime, so it stops while paused and runs twice as fast
    /// at SPEEDUP.
    /// </summary>
    protected float _time_since_speedup_buff_start;

    protected bool _is_under_buff;

    /// <summary>
    /// One entry per path: the query_position of the pack currently waiting or releasing on that
    /// path.
    /// </summary>
    protected int[] _current_query_position;

    protected speedup_buff_struct _speedup_buff;

    /// <summary>
    /// Count of pooled animations that are parented to the level and so free to attach to a tower.
    /// </summary>
    protected int _in_speedup_anim_pool;

    protected List<tk2dAnimatedSprite> _speedup_buffs_anims = new List<tk2dAnimatedSprite>();

    protected sub_mission_struct _current_sub_mis;

    protected bool _is_first_wave_after_loading;

    private void Awake()
    {
        this._current_sub_mis = main.instance.get_submission(main.instance.stats.CurrentSubmissionId);
        // Adds the main building's hp bonus for the highest available grade to the serialized base
        // hp; max hp starts equal to the result.
        this._hp += main.instance.main_build_grades_hp[main.instance.stats.GetHighestAvaibleGrade(game.towers_name.main_build)];
        this._max_hp = this._hp;
        this._current_query_position = new int[this.paths.Length];
        base.audio.mute = !main.instance.stats.IsMusicEnabled;

        // Goes through the setter; _energy is still 0 here, so this is an increase and does not
        // count as spent.
        if (main.is_in_tutorial)
            this.energy = 0;
        else
            this.energy = this.start_energy;

        if (this._current_sub_mis.is_additional)
        {
            // An additional submission gets a single hit point, so the first passing unit that
            // deals any damage ends the battle as a loss.
            this._hp = 1;
            this._max_hp = 1;
        }

        // Takes the first towers_speedup buff from the list; First throws if there is none.
        this._speedup_buff =
            (speedup_buff_struct) main.instance.buffs.First(a => a.type == base_buff_struct.buff_types.towers_speedup);
        var towers_speedup_buff = game.instance.get_buff_anim(base_buff_struct.buff_types.towers_speedup.ToString());
        // Pre-creates the pool. Each animation is a hidden child of the level, and that parenting
        // is what marks it as free.
        for (var i = 0; i < _pool_size; i++)
        {
            var buff_anim = (GameObject) Instantiate(towers_speedup_buff);
            buff_anim.transform.parent = base.gameObject.transform;
            buff_anim.renderer.enabled = false;
            this._speedup_buffs_anims.Add(buff_anim.GetComponent<tk2dAnimatedSprite>());
        }
        
        this._in_speedup_anim_pool = _pool_size;

        // Applied after the tutorial or normal starting value, and counted as an increase.
        if (main.instance.is_test_mode_activated)
            this.energy += 1000;
    }

    private void Start()
    {
        var bounds = get_bounds();
        base.transform.parent = base.gameObject.transform;
        // Moves the level by the scaled background's half-width and half-height before the tile
        // overlay is built.
        base.transform.Translate(bounds.extents.x, bounds.extents.y, 0f);
        this._generate_tilemap();

        if (main.is_in_tutorial)
        {
            // The tutorial sums the damage of every unit in every wave and adds one more point.
            // Example: packs of 5 units costing 2 and 3 units costing 4 add 23, so hp stays at
            // least one above the base even if all of them pass.
            int total_tutorial_player_hp_damage = 0;
            foreach (unit_wave wave in waves)
                foreach (unit_wave_item pack in wave.items)
                    total_tutorial_player_hp_damage +=
                        unit.enum_to_prefab(pack.unit_prefab).GetComponent<unit>().hp_cost*pack.count;

            this._hp += total_tutorial_player_hp_damage + 1;
            this._max_hp += total_tutorial_player_hp_damage + 1;
        }

        // Re-assigns through the setter so hp is clamped to max_hp and on_hp_changed fires with
        // the starting value.
        this.hp = _hp;
    }

    public Vector2 main_build_position
    {
        get { return this._main_build_position + (Vector2) base.transform.position; }
    }

    /// <summary>
    /// Hands out a free animation. The caller must re-parent it away from the level; otherwise the
    /// next call finds the same sprite while the count says it is taken.
    /// </summary>
    protected tk2dAnimatedSprite _get_speedup_animation_from_pool()
    {
        if (this._in_speedup_anim_pool == 0)
        {
            // With none free, clones an existing animation and registers it through the return
            // method, which parents it to the level and raises the free count to 1 just before it
            // is taken.
            var clone = (GameObject) Instantiate(this._speedup_buffs_anims[0].gameObject);
            var sprite = clone.GetComponent<tk2dAnimatedSprite>();
            this._speedup_buffs_anims.Add(sprite);
            this._return_speedup_animation_to_pool(sprite);
        }

        this._in_speedup_anim_pool--;
        return
            this._speedup_buffs_anims.First(
                a => (a.gameObject.transform.parent == game.instance.get_level().transform));
    }

    protected void _return_speedup_animation_to_pool(tk2dAnimatedSprite sprite)
    {
        // Being parented to the level already means the sprite is free; returning early keeps a
        // second return from inflating the count.
        if (sprite.gameObject.transform.parent == game.instance.get_level().transform)
            return;

        sprite.gameObject.transform.parent = game.instance.get_level().transform;
        sprite.renderer.enabled = false;
        _in_speedup_anim_pool++;
    }

    protected void _return_speedup_animation_to_pool(building b)
    {
        // Finds the animation parented to this building and throws if none is attached.
        var sprite = _speedup_buffs_anims.FirstOrDefault(a => a.gameObject.transform.parent == b.transform);

        if(sprite == null)
            throw new System.ArgumentNullException("Specified building doesn't have attached speed up animation");

        this._return_speedup_animation_to_pool(sprite);
    }

    public bool is_hp_max
    {
        get { return this._max_hp == this._hp; }
    }

    /// <summary>
    /// Returns the smallest query_position among this wave's packs on the path, or int.MinValue
    /// when the path has none. In that case spawn_wave_items finds no pack, steps once to
    /// MinValue+1, and skips the path from then on because it exceeds the max of int.MinValue.
    /// </summary>
    protected int _find_min_for_path(int path_id, unit_wave wave)
    {
        var minimum = int.MaxValue;
        foreach (var pack in wave.items)
        {
            if (pack.path != this.paths[path_id])
                continue;
            if (pack.query_position < minimum)
                minimum = pack.query_position;
        }

        if (minimum == int.MaxValue)
            minimum = int.MinValue;
        return minimum;
    }


    public void on_unit_passed(int hp_damage)
    {
        // The check reads back the clamped hp, so damage that overshoots below zero still ends the
        // level as a loss.
        this.hp -= hp_damage;
        if (this.hp <= 0)
            process_level_end(false);
    }

    /// <summary>
    /// Returns int.MinValue when no pack in the wave uses this path.
    /// </summary>
    protected int _find_max_query_pos_for_path_id(int path_id, unit_wave cur_wave)
    {
        var max_query_pos = int.MinValue;
        foreach (var pack in cur_wave.items)
        {
            if (pack.path == this.paths[path_id])
                if (pack.query_position > max_query_pos)
                    max_query_pos = pack.query_position;
        }
        return max_query_pos;
    }

    public speed_states speed_state
    {
        get { return this._speed_state; }
        set
        {
            // Maps PAUSED, NORMAL and SPEEDUP to timeScale 0, 1 and 2, then notifies listeners
            // with the new state.
            this._speed_state = value;
            if (value == speed_states.PAUSED)
                Time.timeScale = 0f;
            if (value == speed_states.NORMAL)
                Time.timeScale = 1f;
            if (value == speed_states.SPEEDUP)
                Time.timeScale = 2f;

            if (this.on_speed_changed != null)
                this.on_speed_changed(this._speed_state);
        }
    }

    public int energy
    {
        get { return this._energy; }
        set
        {
            // Only decreases count as spending. Example: energy 500 set to 350 adds 150 to
            // _energy_spended; increases add nothing.
            if (value < this._energy)
                this._energy_spended += (energy - value);
            this._energy = value;

            if (this.on_energy_changed != null)
                this.on_energy_changed(this._energy);
        }
    }

    /// <summary>
    /// Called when the wave changes. It sets every path back to its first query_position and shows
    /// a warning for each flying path of the new wave.
    /// </summary>
    public void process_reset()
    {
        var wave = waves[game.instance.get_units().current_wave];
        for (var path_id = 0; path_id < this._current_query_position.Length; path_id++)
        {
            this._current_query_position[path_id] = this._find_min_for_path(path_id, wave);
        }
        foreach (var flying_path in wave.flying_units_paths)
        {
            game.instance.ui.show_flying_warning(flying_path);
        }
    }

    /// <summary>
    /// Uses Time.deltaTime, so it is meant to be called every frame. It returns true while any path
    /// has a pack waiting, releasing or just reached, and false once every path is past its last
    /// query_position.
    /// </summary>
    public bool spawn_wave_items()
    {
        var is_spawning = false;
        var current_wave = game.instance.get_units().current_wave;
        // The wave index is read from the units controller; any change resets the per-path
        // positions before spawning.
        if (current_wave != this._prev_wave_index)
        {
            this.process_reset();
            this._prev_wave_index = current_wave;
        }

        var cur_wave = waves[current_wave];
        for (var path_id = 0; path_id < this._current_query_position.Length; path_id++)
        {
            var wave_query_pos = this._current_query_position[path_id];
            var max_query_pos = this._find_max_query_pos_for_path_id(path_id, cur_wave);
            // Beyond the highest query_position on this path, nothing is left to spawn in this
            // wave.
            if (wave_query_pos > max_query_pos)
                continue;
            var wave_item = this._try_find_current_pack(cur_wave, wave_query_pos, path_id);
            // No unfinished pack sits at this position, either because all its units are released
            // or because none has it. The path advances one position and reports spawning only if
            // a pack waits there. Example: with packs at 0 and 1, the path moves to 1 on the frame
            // pack 0 has no units left.
            if (wave_item == null)
            {
                wave_query_pos = ++this._current_query_position[path_id];
                var next_pack = this._try_find_current_pack(cur_wave, wave_query_pos, path_id);
                if (next_pack == null)
                    continue;
                is_spawning = true;
            }
            else
            {
                is_spawning = true;
                // Counts the wait since the pack became current at this position.
                wave_item.time_since_waiting_start += Time.deltaTime;
                if (wave_item.time_since_waiting_start > wave_item.timeout_before_start)
                {
                    // The first unit goes out on the frame the wait exceeds timeout_before_start,
                    // with no spacing check.
                    if (wave_item.units_released == 0)
                        this._release_pack_unit(wave_item, this.paths[path_id]);
                    else
                    {
                        wave_item.time_since_last_unit_release += Time.deltaTime;
                        // The loop releases several units in one frame after a long frame; each
                        // release subtracts one interval from the accumulated time, and the loop
                        // stops at the pack's count.
                        while (wave_item.units_released < wave_item.count && wave_item.time_since_last_unit_release > wave_item.timeout_between_units)
                            this._release_pack_unit(wave_item, this.paths[path_id]);
                    }
                }
            }
        }
        return is_spawning;
    }

    public bool is_under_buff
    {
        get { return this._is_under_buff; }
    }

    /// <summary>
    /// While the buff is active, another call does nothing unless forced. A forced call attaches
    /// animations to towers that lack one but does not reset the elapsed time, so the buff still
    /// ends on its original schedule.
    /// </summary>
    public void use_speedup_buff(bool is_forced = false)
    {
        if (this._is_under_buff)
            if (!is_forced)
                return;
        this._is_under_buff = true;
        this._set_speedup_buff();
    }

    protected void _set_speedup_buff()
    {
        foreach (var tower in this.buildings.Values)
        {
            var building = tower.GetComponent<building>();
            // Upgrading towers get no animation; upgrade() already returned theirs to the pool. A
            // tower that already holds one (a forced re-apply) keeps it and gets no second.
            if (building.is_upgrading || this._speedup_buffs_anims.Any(a => a.transform.parent == tower.transform))
                continue;
            var buff_anim = this._get_speedup_animation_from_pool();

            buff_anim.gameObject.transform.parent = tower.transform;
            buff_anim.gameObject.renderer.enabled = true;
            // Centers the animation on the tower with a z offset of 1.
            buff_anim.gameObject.transform.localPosition = new Vector3(0f, 0f, 1f);
            buff_anim.Play("sfx");
            // upgrade and sell check this flag to return the tower's animation to the pool first.
            building.is_under_buff = true;
        }
    }

    /// <summary>
    /// Hides the path's flying warning if one is shown and subtracts one interval only when enough
    /// time has built up, which a pack's first unit usually lacks. It then counts the unit in the
    /// pack and in the units controller and creates it on the path.
    /// </summary>
    protected void _release_pack_unit(unit_wave_item pack, path cur_path)
    {
        var ui = game.instance.ui;
        if (ui.path_to_pointer.ContainsKey(cur_path))
            ui.hide_flying_warning(cur_path);
        if (pack.time_since_last_unit_release >= pack.timeout_between_units)
            pack.time_since_last_unit_release -= pack.timeout_between_units;
        pack.units_released++;
        game.instance.get_units().current_unit_count++;
        unit.create(game.instance.get_units().gameObject, cur_path, pack.unit_prefab);
    }
     
    protected unit_wave_item _try_find_current_pack(unit_wave cur_wave,int wave_query_pos, int path_id)
    {
        // Matches a pack on this path at this query_position that still has units to release;
        // fully released packs are skipped so the caller advances.
        return cur_wave.items.FirstOrDefault<unit_wave_item>(delegate(unit_wave_item a)
        {
            if (a.path != this.paths[path_id])
                return false;
            else if (a.units_released == a.count)
                return false;
            else if (a.query_position != wave_query_pos)
                return false;
            return true;
        });
    }

    public int max_hp
    {
        get { return this._max_hp; }
    }

    public int hp
    {
        get { return this._hp; }
        set
        {
            // Clamps to the range 0..max_hp before notifying. Example: with max 20, setting -3
            // stores 0 and setting 25 stores 20.
            this._hp = value;
            if (this._hp <= 0)
                this._hp = 0;
            if (this._hp > this._max_hp)
                this._hp = this._max_hp;
            if (this.on_hp_changed != null)
                this.on_hp_changed(this._hp);
        }
    }

    public void toggle_pause()
    {
        // Pausing from SPEEDUP and then unpausing returns to NORMAL, so the speed-up is not kept.
        if (speed_state == speed_states.NORMAL || speed_state == speed_states.SPEEDUP)
            speed_state = speed_states.PAUSED;
        else
            speed_state = speed_states.NORMAL;
    }

    public void toggle_speed()
    {
        // From PAUSED this goes straight to SPEEDUP, which also unpauses.
        if (speed_state == speed_states.NORMAL || speed_state == speed_states.PAUSED)
            speed_state = speed_states.SPEEDUP;
        else
            speed_state = speed_states.NORMAL;
    }

    public bool is_paused
    {
        get { return this.speed_state == speed_states.PAUSED; }
    }

    /// <summary>
    /// Builds hidden filler sprites under a new container at z -1. Odd hex rows have one extra
    /// slot, and their first and last slots stay null. The slot index is width*row + row/2 + col;
    /// with width 5, row 0 uses 0..4, row 1 uses 5..10, row 2 uses 11..15 and row 3 uses 16..21.
    /// </summary>
    protected void _generate_tilemap()
    {
        this._tilemap = new GameObject();
        this._tilemap.transform.position = new Vector3(0f, 0f, -1.0f);
        this._tilemap_tiles = new GameObject[this.tiles.tiles.Length];
        for (var row = 0; row < this.tiles.height; row++)
        {
            var is_even_row = row%2 == 0;
            var slot_count = is_even_row ? tiles.width : tiles.width + 1;
            for (var col = 0; col < slot_count; col++)
            {
                if (!is_even_row)
                {
                    if (col == 0 || col == slot_count - 1)
                    {
                        this._tilemap_tiles[tiles.width*row + row/2 + col] = null;
                        continue;
                    }
                }
                var tile = new Vector2(col, row);
                var tile_val = tiles.get_tile_val(tile);
                // Fillers are created only for tiles whose value is true and only when a game
                // instance exists; other slots stay null.
                if (game.instance && tile_val)
                {
                    var filler = (GameObject) Instantiate(game.instance.tilemap_filler);
                    filler.transform.parent = this._tilemap.transform;
                    filler.transform.position = tiles.get_tile_pos(tile);
                    // Keeps the world x and y as the local position with z 0, so the filler sits
                    // at the container's z of -1.
                    filler.transform.localPosition = new Vector3(filler.transform.position.x,
                                                                  filler.transform.position.y, 0);
                    filler.renderer.enabled = false;
                    this._tilemap_tiles[tiles.width*row + row/2 + col] = filler;
                }
            }
        }
    }

    /// <summary>
    /// Upper bound on the energy the player can collect. It adds each pack's unit drop times its
    /// count, the drop of every item its mob_spawner lists (once per unit in the pack), each wave's
    /// bonus and the starting energy. Example: start 2000 plus one wave with bonus 100 and 10 units
    /// dropping 15 gives 2250.
    /// </summary>
    protected int _calculate_max_energy_drop()
    {
        var max_drop = 0;
        foreach (var unit_wave in waves)
        {
            foreach (var pack in unit_wave.items)
            {
                var prefab_unit = unit.enum_to_prefab(pack.unit_prefab).GetComponent<unit>();
                max_drop += prefab_unit.money_drop*pack.count;
                var spawner = prefab_unit.GetComponent<mob_spawner>();
                if (spawner != null)
                {
                    foreach (var spawned_item in spawner.spawned_items)
                    {
                        max_drop += spawned_item.unit.GetComponent<unit>().money_drop*pack.count;
                    }
                }
            }
            max_drop += unit_wave.money_drop;
        }
        max_drop += this.start_energy;
        return max_drop;
    }

    /// <summary>
    /// Scores the run, then updates achievements, research money, real money and submission
    /// progress. It pauses the game, erases the save, stores battle_result_data and switches to the
    /// result screen. Hp reaching zero in on_unit_passed calls it with false.
    /// </summary>
    public void process_level_end(bool is_win)
    {
        player_achievment_progress player_achievment_progress = main.instance.stats.AchievmentProgress;
        if (is_win)
        {
            player_achievment_progress.report_progress(1f, achievement_struct.achievement_types.pass_submissions_total);
            // Uses the bonus-submission achievement whose value parses to this submission's id;
            // First throws if none matches.
            if (this._current_sub_mis.is_additional)
                player_achievment_progress.report_progress(100f,
                    main.instance.achievments.First<achievement_struct>(
                        (a => a.type == achievement_struct.achievement_types.pass_bonus_submission && float.Parse(a.value) == this._current_sub_mis.id)));
            // The lowest grade of the towers standing; an upgrade_all_towers_to_grade achievement
            // is met only if its value is at or below that, and with no tower standing never.
            float minimum = buildings.Count > 0 ? float.MaxValue : float.MinValue;
            foreach (var tower in buildings.Values)
            {
                building building = tower.GetComponent<building>();
                if (building.stats.grade < minimum)
                    minimum = building.stats.grade;
            }
            var achievements = from a in main.instance.achievments
                               where a.type == achievement_struct.achievement_types.upgrade_all_towers_to_grade
                               select a;
            foreach(achievement_struct achiev in achievements)
            {
                if (float.Parse(achiev.value) <= minimum)
                {
                    player_achievment_progress.report_progress(100f, achiev);
                }
            }
        }
        // Sets timeScale to 0 and erases any existing saved battle data.
        this.speed_state = speed_states.PAUSED;
        if (game_saved_data.is_save_data_exists)
            game_saved_data.erase();
        var result = 0;
        var researsch_earned = 0;
        var max_energy_drop = _calculate_max_energy_drop();
        if (_current_sub_mis.is_additional)
        {
            // Additional submissions score by waves reached, weighted by a factor chosen by the
            // mission's query_position. Example: factor 2, wave 3 of 5 gives 3*4=12 research and a
            // maximum of 5*16=80, so the result is round(12/0.8)=15.
            var additional_mis = main.instance.get_mission(_current_sub_mis.id);
            float focus_koeff = main.instance.additional_submissions_koeffs[additional_mis.query_position];
            var wave_pos = game.instance.get_units().current_wave;
            researsch_earned = Mathf.RoundToInt(wave_pos*PFExtensions.PFExtension.Pow(focus_koeff, wave_pos - 1));
            float max_research = Mathf.RoundToInt(waves.Length*PFExtensions.PFExtension.Pow(focus_koeff, waves.Length - 1));
            result = Mathf.RoundToInt(researsch_earned/(max_research/100f));
            result = Mathf.Clamp(result, 0, 100);
            Debug.Log("Calculated for passing: " + wave_pos + " waves. research money earned : " + researsch_earned +
                      " max avaible money: " + max_research + " result: " + result + " result level: " +
                      (int) (result/20f));
        }
        else if(is_win)
        {
            // Example: 300 energy left of a 1500 maximum gives 20.
            var energy_saved = Mathf.RoundToInt(this._energy/(float) max_energy_drop*100f);
            Debug.Log("energy saved: "+energy_saved);
            var one_percent_hp = this._max_hp/100f;
            // The hp share is in percent, and the energy share is added after integer division by
            // the factor. Example: 15 of 20 hp gives 75, and 20/4 adds 5, for a result of 80. A
            // regular loss keeps result 0.
            result = Mathf.RoundToInt(this._hp/one_percent_hp) + (energy_saved/main.instance.reward_calculation_koeff);
            result = Mathf.Min(100, result);
        }
        // Stars are whole steps of 20 percent, from 0 to 5; a result of 80 gives 4.
        var earned_stars = (int) (result/20.0f);
        var stars_already_earned = 0;
        if (main.instance.stats.IsCompletedSubmission(this._current_sub_mis.id))
            stars_already_earned =
                main.instance.stats.GetSubmissionProgress(this._current_sub_mis.id).score_in_percents/20;
        // Research is paid only for stars above the best already recorded. Otherwise
        // researsch_earned keeps its earlier value: 0 for regular submissions and the formula
        // value for additional ones.
        if (earned_stars > stars_already_earned)
        {
            // Indexed by star count, so a result of 100 reads index 5.
            researsch_earned = this._current_sub_mis.research_point_reward[earned_stars];
            main.instance.stats.ResearchMoney += researsch_earned;
        }
        if (is_win)
        {
            // The third argument is 1 for a win and 0 for a loss.
            main.pfsapi.EventStart(PFEvent.E_MISSION_FINISH, main.instance.stats.CurrentSubmissionId, 1, 0, 0, 0);
        }
        else
        {
            main.pfsapi.EventStart(PFEvent.E_MISSION_FINISH, main.instance.stats.CurrentSubmissionId, 0, 0, 0, 0);
        }
        // Ends false only when no progress entry existed yet. An improved score replaces the
        // entry; a score that is not better leaves it unchanged.
        var newrecord = true;
        var cur_submis_id = main.instance.stats.CurrentSubmissionId;
        var progress = main.instance.stats.SubmissionsProgress.FirstOrDefault<player_submission_progress>(a=>a.submission_id == cur_submis_id);
        if (progress == null)
        {
            main.instance.stats.SubmissionsProgress.Add(new player_submission_progress
            {
                submission_id = main.instance.stats.CurrentSubmissionId,
                score_in_percents = result
            });
            newrecord = false;
        }
        else if (progress.score_in_percents < result)
        {
            main.instance.stats.SubmissionsProgress.Remove(progress);
            main.instance.stats.SubmissionsProgress.Add(new player_submission_progress()
            {
                submission_id = main.instance.stats.CurrentSubmissionId,
                score_in_percents = result
            });
            newrecord = true;
        }
        var mis = main.instance.get_mission(cur_submis_id);
        int real_reward = 0;
        // Only on the first recorded finish of a won mission's last submission: pays the
        // real-money reward and reports the mission achievement.
        if (!newrecord && is_win && this._current_sub_mis == mis.last_submission)
        {
            real_reward = mis.real_money_reward;
            main.instance.stats.RealMoney += real_reward;
            player_achievment_progress.report_progress(100f,
                main.instance.achievments.First<achievement_struct>(
                    (a => a.type == achievement_struct.achievement_types.pass_mission && float.Parse(a.value) == mis.id)));
            int biggest_query_position = -1;
            foreach (var other_mis in main.instance.missions)
            {
                if (other_mis.query_position > biggest_query_position)
                    biggest_query_position = other_mis.query_position;
            }
            // The mission with the highest query_position also completes the game achievement.
            if (biggest_query_position == mis.query_position)
            {
                player_achievment_progress.report_progress(100f,
                    main.instance.achievments.First<achievement_struct>(
                        (a => a.type == achievement_struct.achievement_types.complete_game)));
            }
        }   
        main.instance.last_battle_result_data = new battle_result_data
        {
            hp_left = this._hp,
            hp_total = this._max_hp,
            stars_earned = earned_stars,
            currency_earned = researsch_earned,
            is_win = is_win,
            result_in_procents = result,
            money_saved = this.energy,
            money_total = max_energy_drop,
            real_money_reward = real_reward,
            submis_struct = this._current_sub_mis
        };
        main.instance.screen = main.Screens.battle_result;
    }

    /// <summary>
    /// Does nothing if energy cannot cover the next grade's price or an upgrade is already running.
    /// Otherwise it frees the tower's buff animation, charges the price, and has the completion
    /// callback swap the building stored for the tile.
    /// </summary>
    public void upgrade(Vector2 tile)
    {
        var building = this.buildings[tile].GetComponent<building>();
        var cur_price = main.instance.get_tower_info(building.next_grade).buy_price;
        if (cur_price > this.energy)
            return;
        if (building.is_upgrading)
            return;
        if (building.is_under_buff)
            _return_speedup_animation_to_pool(building);
        this.energy -= cur_price;
        building.on_building_upgrade_complete += _on_building_upgrade_complete;
        building.upgrade();
    }

    /// <summary>
    /// Frees the tower's buff animation and marks the tile's value true again. It shows a popup at
    /// the top of the sprite, then refunds sell_price, which is an increase and not counted as
    /// spending.
    /// </summary>
    public void sell(Vector2 tile)
    {
        var building = this.buildings[tile].GetComponent<building>();
        if (building.is_under_buff)
            _return_speedup_animation_to_pool(building);
        this.tiles.set_tile_val(tile, true);
        var bounds = building.GetComponent<tk2dAnimatedSprite>().GetComponent<Renderer>().bounds;
        game.instance.ui.show_moneydrop_popup((Vector2)building.transform.position + new Vector2(0f, bounds.extents.y), building.sell_price);
        this.buildings.Remove(tile);
        this.energy += building.sell_price;
        Destroy(building.gameObject);
        main.instance.stats.AchievmentProgress.report_progress(1f, achievement_struct.achievement_types.sell_tower);
    }

    /// <summary>
    /// Hit-tests each building's renderer bounds at the bounds' own depth. When several overlap the
    /// point, the building whose position is nearest wins, and the first hit wins a tie. Returns
    /// null when nothing is hit.
    /// </summary>
    public GameObject get_building(Vector2 mouse_coord)
    {
        var hits = new List<GameObject>();
        foreach (var key in this.buildings.Keys)
        {
            var bounds = this.buildings[key].GetComponent<tk2dAnimatedSprite>().GetComponent<Renderer>().bounds;
            if (bounds.Contains(new Vector3(mouse_coord.x, mouse_coord.y, bounds.center.z)))
                hits.Add(this.buildings[key]);
        }
        GameObject closest;
        if (hits.Count > 1)
        {
            closest = hits[0];
            foreach (var hit in hits)
            {
                if (Vector2.Distance(hit.transform.position, mouse_coord) < Vector2.Distance(closest.transform.position, mouse_coord))
                    closest = hit;
            }
        }
        else if (hits.Count != 0)
            closest = hits[0];
        else
            return null;

        return closest;
    }

    public void show_tilemap()
    {
        // The index matches the slots _generate_tilemap filled. Fillers are shown only where the
        // tile's value is currently true.
        for (var i = 0; i < this.tiles.tiles.Length; i++)
        {
            if (this._tilemap_tiles[i] == null)
                continue;
            var filler = this._tilemap_tiles[i];
            if (this.tiles.tiles[i])
            {
                filler.renderer.enabled = true;
            }
        }
    }

    public void hide_tilemap()
    {
        foreach (Transform filler in this._tilemap.transform)
        {
            filler.gameObject.renderer.enabled = false;
        }
    }

    public bool is_tilemap_visible
    {
        // Judged from the first filler child alone.
        get { return this._tilemap.transform.GetChild(0).renderer.enabled; }
    }
    /// <summary>
    /// Subscribed in upgrade. It stores the new building under its tile and tells the building its
    /// position.
    /// </summary>
    public void _on_building_upgrade_complete(building new_building, Vector2 tile_pos)
    {
        this.buildings[tile_pos] = new_building.gameObject;
        new_building.tile_pos = tile_pos;
    }

    private void Update()
    {
        // Timing runs only while the buff is active; after effect_length of scaled time the buff
        // is removed.
        if (!this._is_under_buff)
            return;
        this._time_since_speedup_buff_start += Time.deltaTime;
        if (this._time_since_speedup_buff_start > this._speedup_buff.effect_length)
            this._remove_speedup_buff();
    }

    /// <summary>
    /// Walks every animation, free ones included. A free one's parent is the level, which has no
    /// building component, and returning it again does nothing.
    /// </summary>
    protected void _remove_speedup_buff()
    {
        Debug.Log("removing speedup buffs");
        this._time_since_speedup_buff_start = 0f;
        this._is_under_buff = false;
        foreach (var speedUp in this._speedup_buffs_anims)
        {
            var building =
                speedUp.gameObject.transform.parent.gameObject.GetComponent<building>();
            if (building != null)
            {
                building.is_under_buff = false;
            }
            _return_speedup_animation_to_pool(speedUp);
        }
    }

    /// <summary>
    /// Background bounds with their size scaled by the game object's local scale; the center is not
    /// scaled.
    /// </summary>
    public Bounds get_bounds()
    {
        var size = this.back.GetBounds().size;
        size.Scale(game.instance.transform.localScale);
        var result = this.back.GetBounds();
        result.size = size;
        return result;
    }

    /// <summary>
    /// The field order must match the read order in load_save_data.
    /// </summary>
    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write(this.hp);
        writer.Write(this.energy);
        writer.Write(this._energy_spended);
        writer.Write(this._prev_wave_index);
        writer.Write(this._time_since_speedup_buff_start);
        writer.Write(this._is_under_buff);
        writer.Write(this._current_query_position);
    }

    public void load_save_data(PFBinaryReader reader)
    {
        // Writes go through the setters, so listeners fire. Loading energy lower than the current
        // value also adds to _energy_spended before the saved value replaces it.
        this.is_first_wave_after_loading = true;
        this.hp = reader.ReadInt32();
        this.energy = reader.ReadInt32();
        this._energy_spended = reader.ReadInt32();
        this._prev_wave_index = reader.ReadInt32();
        this._time_since_speedup_buff_start = reader.ReadSingle();
        this._is_under_buff = reader.ReadBoolean();
        this._current_query_position = reader.ReadIntArray();
    }

    public bool is_first_wave_after_loading
    {
        get { return _is_first_wave_after_loading; }
        set { _is_first_wave_after_loading = value; }
    }
}
