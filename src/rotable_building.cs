/*
 * Base for towers that turn in fixed animation_angle steps toward a target. The angle is kept in
 * degrees in [0, 360) and mapped to a sprite index that starts at 1 and wraps to 1 past 32.
 * Preparation aims at the target's predicted position and turns one step per rotation_speed
 * seconds until the remaining difference is under one step. After idling long enough the tower
 * wanders, turning randomly, and it leaves that state when idling ends. Target, angles and
 * rotation timer are saved in one order, and an upgrade hands the current angle to the new
 * building.
 */
using UnityEngine;

public abstract class rotable_building : building
{
    public float time_before_random_rotation_state = 2f;
    public float random_rotation_time_period_from;
    public float random_rotation_time_period_to = 0.5f;
    public float rotation_speed = 1f;

    protected unit _current_target;
    protected int _target_angle;
    protected float _since_last_rotation;
    protected float _current_angle;

    protected float _time_since_idle_state;
    protected bool _in_random_rotation_state;
    protected float _next_random_rotation_time;
    protected float _time_since_last_random_rotation;

    protected override void _child_awake()
    {
        base._child_awake();
    }

    protected override void _on_idle_state()
    {
        base._on_idle_state();

        if (_in_random_rotation_state)
        {
            return;
        }

        // Idle time accumulates only until wandering begins, which happens after
        // time_before_random_rotation_state seconds (2 by default).
        _time_since_idle_state += Time.deltaTime;
        
        if (_time_since_idle_state >= time_before_random_rotation_state)
        {
            _time_since_idle_state = 0;
            _in_random_rotation_state = true;
            // With the default lower bound of 0, waits between wander steps fall between 0 and 0.5
            // seconds.
            _next_random_rotation_time = UnityEngine.Random.Range(random_rotation_time_period_from, random_rotation_time_period_to);
        }
    }

    protected override void _on_idle_state_end()
    {
        base._on_idle_state_end();
        _in_random_rotation_state = false;
        _next_random_rotation_time = 0;
        _time_since_last_random_rotation = 0;
    }

    protected override void _child_start()
    {
        base._child_start();
        this.on_building_upgrade_complete += _on_building_upgrade_complete;
    }

    protected void _on_building_upgrade_complete(building new_grade, Vector2 tile_pos)
    {
        (new_grade as rotable_building).angle = this._current_angle;
    }

    protected override void _child_update()
    {
        base._child_update();

        if (_in_random_rotation_state)
        {
            _time_since_last_random_rotation += Time.deltaTime;
            if (_time_since_last_random_rotation >= _next_random_rotation_time)
            {
                // Integer Range(-1, 2) returns -1, 0 or 1, so on average a third of the steps
                // leave the tower still.
                var direction = UnityEngine.Random.Range(-1, 2);
                if (direction != 0)
                {
                    _current_angle += direction * animation_angle;
                    _process_angle_change();
                    _play_animation(ANIMATION_STAY, _current_sprite_index);
                }

                _time_since_last_random_rotation = 0;
                _next_random_rotation_time = UnityEngine.Random.Range(random_rotation_time_period_from, random_rotation_time_period_to);
            }

        }

        // During an attack the tower keeps turning whenever the target drifts out of the aligned
        // range.
        if (state == STATE_ATTACK && !_is_can_start_attack())
        {
            _process_rotation();
        }
    }

    protected override int _process_target_search()
    {
        // The search centre is the head point, the same point _is_target_valid and _get_angle
        // measure from.
        _current_target = game.instance.get_units().get_closest(
            ((Vector2)transform.position) + _get_head_point(),
            max_distance,
            !can_hit_flying);

        return _current_target == null ? SEARCH_NOT_FOUNDED : SEARCH_FOUNDED;
    }

    public override void read_save_data(PFBinaryReader reader)
    {
        base.read_save_data(reader);

        // The read order mirrors write_save_data; a saved -1 stands for no target.
        _target_angle = reader.ReadInt32();
        _since_last_rotation = reader.ReadSingle();
        _current_angle = reader.ReadSingle();
        int target_id = reader.ReadInt32();
        _current_target = game.instance.get_units().get_units_by_id(target_id);
    }

    public override void write_save_data(PFBinaryWriter writer)
    {
        base.write_save_data(writer);
        writer.Write(_target_angle);
        writer.Write(_since_last_rotation);
        writer.Write(_current_angle);
        if (_current_target)
        {
            writer.Write(_current_target.id);
        }
        else
        {
            writer.Write(-1);
        }
    }

    protected override int _process_attack_prepare()
    {
        _setup_target_position();
        if (_is_can_start_attack())
        {
            return PREPARING_COMPLETED;
        }
        
        _process_rotation();
        return PREPARING_PENDING;
    }

    protected void _process_rotation()
    {
        _since_last_rotation += Time.deltaTime;
        // One step is taken per whole rotation_speed interval, so a long frame can turn several
        // steps while the remainder carries over.
        while (_since_last_rotation >= rotation_speed)
        {
            _since_last_rotation -= rotation_speed;

            if (_target_angle >= 360)
            {
                _target_angle -= 360;
            }

            // delta is the difference counted upward in [0, 360), and under 180 the shorter way is
            // increasing the angle; e.g. current 350 and target 10 give 20, so the angle rises
            // past 360 and wraps.
            var delta = (_target_angle - _current_angle + 360f) % 360f;
            var is_right = delta < 180;

            if (is_right)
            {
                _current_angle += animation_angle;
            }
            else
            {
                _current_angle -= animation_angle;
            }

            _process_angle_change();
            _play_animation(ANIMATION_STAY, _current_sprite_index);
        }
    }

    protected void _process_angle_change()
    {
        // A single wrap is enough after a change of one step.
        if (_current_angle >= 360)
        {
            _current_angle -= 360;
        }

        if (_current_angle < 0)
        {
            _current_angle += 360;
        }

        _current_sprite_index = _get_sprite_index();
    }

    public float angle
    {
        get { return _current_angle; }
        set
        {
            _current_angle = value;
        }
    }

    protected int _get_sprite_index()
    {
        // E.g. with animation_angle 11.25, an angle of 348.75 gives 31 and then index 32, while
        // 355 rounds to 32, becomes 33 and wraps to 1, the same sprite as angle 0.
        var index = Mathf.RoundToInt(_current_angle / animation_angle);
        index++;
        if (index > 32)
        {
            index = 1;
        }
        return index;
    }

    protected void _setup_target_position()
    {
        // Atan2 gives -180..180 from the target to the head, and adding 180 turns that into the
        // head-to-target direction in 0..360; _process_rotation wraps a result of 360 to 0.
        _target_angle = Mathf.RoundToInt(_get_angle(_current_target.get_position_by_delta(middle_time_animation))) + 180;
    }

    protected override bool _is_target_valid()
    {
        if (_current_target)
        {
            float distance = Vector2.Distance(transform.position + (Vector3)_get_head_point(), _current_target.transform.position);
            // Only a distance strictly below max_distance counts as in range.
            return distance < max_distance;
        }

        return false;
    }

    protected bool _is_can_start_attack()
    {
        // The difference is taken around the circle, so 359 and 1 count as aligned.
        return Mathf.Abs(Mathf.DeltaAngle(_current_angle, _target_angle)) < animation_angle;
    }

    protected float _get_angle(Vector2 position)
    {
        return Mathf.Atan2(
                _transform.position.y + _get_head_point().y - position.y,
                _transform.position.x + _get_head_point().x - position.x) * 180 / Mathf.PI;
    }

}
