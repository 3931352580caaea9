/*
 * Machine-gun tower that deals continuous damage in the attack state rather than one hit per shot.
 * Each update turns the accumulated _check_attack_time into whole hits, and a repeating invoke
 * plays the hit sound until the target is lost.
 */
using UnityEngine;

public class machinegun : rotable_building 
{
    public Vector2 head_point = new Vector2();
    public Vector2 attack_radius = new Vector2();
    public float degrees_offset = 0;

    protected bool _is_hit_sound_playing;

    protected override void _child_update()
    {
        base._child_update();

        // STATE_ATTACK is the attack state used by rotable_building as well; with timeScale 0
        // (paused) no damage is done.
        if (state == STATE_ATTACK && _check_attack_time >= attack_timeout && Time.timeScale != 0)
        {
            if (_current_target == null)
            {
                _process_target_lose();
            }
            else if (_current_target.life <= 0)
            {
                _process_target_lose();
            }
            else
            {
                if (!_is_hit_sound_playing)
                {
                    _is_hit_sound_playing = true;
                    // The sound repeats at the clip length while firing, and the flag keeps it
                    // from being scheduled twice.
                    InvokeRepeating("_play_hit_sound", 0, hit_sound.length);
                }
                // Whole timeouts elapsed become hits in one batch; e.g. 0.25 accumulated with
                // attack_timeout 0.1 gives 2 hits and keeps 0.05, so a slow frame loses no damage.
                int times_hit = Mathf.FloorToInt(_check_attack_time / attack_timeout);
                _current_target.hit(hit_strength * times_hit);
                _check_attack_time -= attack_timeout * times_hit;
            }
        }
    }

    protected override void _play_hit_sound()
    {
        if (state == STATE_ATTACK)
        {
            base._play_hit_sound();   
        }
    }

    protected override void _process_target_lose()
    {
        base._process_target_lose();
        _current_target = null;
        _play_animation(ANIMATION_STAY, _current_sprite_index);   
        _is_hit_sound_playing = false;
        // Cancelling the repeat and clearing the flag lets the next target start the sound again.
        CancelInvoke("_play_hit_sound");
    }

    protected override int _process_attack()
    {
        // Calling the preparation step here keeps the turret tracking while it fires; this method
        // always reports pending.
        _process_attack_prepare();
        if (!_is_attack_anim_playing)
        {
            _play_animation(ANIMATION_ATTACK, _current_sprite_index);
        }

        return ATTACK_PENDING;
    }
}
