/*
 * Makes a unit stop every cycle, play a "spawn" clip and then release copies of configured prefabs
 * at its own spot on its path. Awake hooks the unit's death and builds two Timer instances, which
 * Update advances each frame. cooldownTimer fires _on_timer_tick, which halts the unit and queues
 * a one-shot stopTimer call to _on_spawn_animation_complete after spawn_duration. Death drops both
 * timers, so no pending tick or spawn runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(unit))]
class timed_mob_spawner : MonoBehaviour
{
    protected unit _target;
    public mob_spawner_item[] spawned_items;
    public float spawn_cooldown;
    public float spawn_duration;
    public float time_invulnerable = 0.1f;
    protected List<GameObject> _spawns;

    protected Timer cooldownTimer;
    protected Timer stopTimer;

    private void Awake()
    {
        _target = gameObject.GetComponent<unit>();
        _target.on_death += _on_target_death;

        stopTimer = new Timer();
        cooldownTimer = new Timer();
        // The interval covers the cooldown plus the spawn clip. The fourth argument fills the
        // elapsed-time slot that unit.load_save_data also restores, so the first tick comes
        // spawn_cooldown after Awake.
        cooldownTimer.Add(spawn_cooldown + spawn_duration, _on_timer_tick, 0, spawn_duration, 0);
    }

    private void Update()
    {
        if (cooldownTimer != null) {
            cooldownTimer.Update();
        }

        if (stopTimer != null) {
            stopTimer.Update();
        }
    }

    protected void _on_timer_tick()
    {
        if (_target.is_freezed_by_skill)
        {
            // While the unit is frozen by a skill, no spawn happens this cycle.
            return;
        }
        stopTimer.Add(spawn_duration, _on_spawn_animation_complete, 1);
        _target.setRun(false);
        _target.animation_current = "spawn";
        _target._handle_rotation(false, false);
    }

    protected void _on_spawn_animation_complete()
    {
        _target.animation_current = "walk";
        _target._handle_rotation(false, false);
        _target.setRun(true);

        for (var i = 0; i < spawned_items.Length; i++ )
        {
            game.instance.get_units().current_unit_count++;
            var item = spawned_items[i];

            if (item.unit == null) {
                throw new ArgumentNullException("for " + i + " item spawn item not set!");
            }

            var spawn_go = (GameObject)Instantiate(item.unit);

            spawn_go.transform.parent = _target.transform.parent;
            var spawn_unit = spawn_go.GetComponent<unit>();
            spawn_unit.set_invulnerability(time_invulnerable);

            var path = _target.cur_path;
            spawn_go.transform.localPosition = _target.transform.localPosition;
            // Spawns head toward the spawner's current path point. At point 0, unit.start instead
            // moves them to the path's first point.
            spawn_unit.start(path, _target.current_path_point);
            spawn_go.SetActive(true);
        }
    }

    protected void _on_target_death(unit target)
    {
        cooldownTimer = null;
        stopTimer = null;
    }
}
