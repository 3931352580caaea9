/*
 * Runs an airstrike from a fixed pool of rockets. Awake builds hidden rockets from the airstrike
 * buff's settings. play places the launcher away from the target by spawn_angle, scatters the
 * rockets within the area and gives each one a random launch delay. Update shows and sends each
 * rocket once its delay passes, and ends the strike when every rocket has reported completion.
 * Explosion frames damage nearby units, each at most once per rocket. The save methods write and
 * read the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class airstrike_animation : MonoBehaviour
{
    public float spawn_angle;
    public GameObject rocket_obj;

    /// <summary>
    /// Distance from the target at which the launcher is placed; Awake sets it to the screen
    /// height.
    /// </summary>
    protected int _spawn_at_distance;

    protected bool _is_playing;

    protected rocket[] _rockets;

    /// <summary>
    /// Rockets still waiting to launch, mapped to their delay in seconds since play; each entry is
    /// removed when its rocket launches.
    /// </summary>
    protected Dictionary<rocket, float> _rockets_delays;

    protected Vector2 _destination;

    protected float _time_since_animation_start;
    protected int rockets_count;
    protected float area;

    /// <summary>
    /// Units already hit by each rocket, so that repeated explosion frames of one rocket damage a
    /// unit only once; cleared when the strike finishes.
    /// </summary>
    protected Dictionary<rocket, List<unit>> _hitted_targets = new Dictionary<rocket, List<unit>>();
    
    protected airstrike_buff _skill;

    protected float _delay_range_from, _delay_range_to;

    /// <summary>
    /// Counts before-destroy notifications; the strike ends when it reaches rockets_count.
    /// </summary>
    protected int _rockets_exploded;

    void Awake()
    {
        _skill = (airstrike_buff)main.instance.get_buff(base_buff_struct.buff_types.airstrike);
        _delay_range_from = _skill.delay_range_from;
        _delay_range_to = _skill.delay_range_to;
        rockets_count = _skill.rockets_count;
        area = _skill.real_attack_radius;

        _rockets = new rocket[rockets_count];
        _spawn_at_distance = Screen.height;

        // Prepare rockets for instantiation
        for(int i = 0; i < rockets_count; ++i)
        {
            var rocket = (GameObject)Instantiate(rocket_obj);
            rocket.transform.parent = gameObject.transform; // For scalling
            rocket.transform.localPosition = new Vector3(0.0f, 0.0f, -200.0f); // Back for rocket explosions to overlay their aoe damage. Other values won't go.
            rocket.renderer.enabled = false;

            var rocket_struct = rocket.GetComponent<rocket>();
            // Explosion frame changes apply damage, and the before-destroy notification counts one
            // finished rocket.
            rocket_struct.on_explosion_frame_change += _on_rocket_destroy;
            rocket_struct.on_before_destroy += _on_rocket_animation_complete;
            rocket_struct.is_suppress_destroy = true;

            _rockets[i] = rocket_struct;
            _hitted_targets.Add(rocket_struct, new List<unit>());
        }
    }

    /// <summary>
    /// Builds a fresh delay table for each play. Each rocket gets a random local offset within
    /// ±area on x and y, and a random delay between the two range bounds.
    /// </summary>
    protected void _reset_rockets()
    {
        _rockets_delays = new Dictionary<rocket, float>();

        foreach (var rocket in _rockets)
        {
            rocket.gameObject.transform.position = Vector3.zero;
            rocket.gameObject.transform.localPosition = new Vector3(UnityEngine.Random.Range(-area, area), UnityEngine.Random.Range(-area, area), -1.0f);
            _rockets_delays.Add(rocket, UnityEngine.Random.Range(_delay_range_from, _delay_range_to));
        }
    }

    public bool is_playing
    {
        get
        {
            return _is_playing;
        }
    }

    protected void _on_rocket_animation_complete(rocket target)
    {
        ++_rockets_exploded;
    }

    /// <summary>
    /// Damages every targetable unit that is within the explosion radius of this rocket and not yet
    /// hit by it. Vector2.Distance ignores z, so only x and y count.
    /// </summary>
    protected void _on_rocket_destroy(rocket target)
    {
        var damage = _skill.rocket_damage;
        var explosion_radius = _skill.rocket_damage_radius;
        var position = (Vector2)target.gameObject.transform.position;

        foreach (Transform child in game.instance.get_units().transform)
        {
            var child_unit = child.gameObject.GetComponent<unit>();
            if (child_unit.is_not_targetable || _hitted_targets[target].Contains(child_unit) == true)
            {
                continue;
            }

            if (Vector2.Distance(child.position, position) < explosion_radius)
            {
                child_unit.hit(damage);
                _hitted_targets[target].Add(child_unit);
            }
        }

    }


    public void play(Vector2 attack_center)
    {
        // A play request is ignored while a strike is running.
        if (_is_playing == true)
        {
            return;
        }

        _destination = attack_center;

        _reset_rockets();

        // sin(90 - |a|) / sin 90 equals cos a, so the height is D·cos a and the x shift is D·cos
        // a·tan a = D·sin a. The launcher therefore sits D away, rotated a degrees from straight
        // up. Example: D 600 and angle 30 give y +519.6 and x +300.
        float shift_height_dist = Mathf.Sin((90 - Mathf.Abs(spawn_angle)) * Mathf.Deg2Rad) * _spawn_at_distance / Mathf.Sin(90 * Mathf.Deg2Rad);
        float y = attack_center.y + shift_height_dist;

        float shift_x_dist = Mathf.Tan(spawn_angle * Mathf.Deg2Rad) * shift_height_dist;
        float x = attack_center.x + shift_x_dist;

        transform.position = new Vector3(x, y);
        _is_playing = true;
    }

    void Update()
    {
        if (_is_playing == true)
        {
            // Resets the timer, the counter and the hit lists so that the next play starts clean.
            if (_rockets_exploded >= rockets_count)
            {
                _time_since_animation_start = 0.0f;
                _is_playing = false;
                _rockets_exploded = 0;
                foreach(var key in _hitted_targets.Keys)
                {
                    _hitted_targets[key].Clear();
                }
                return;
            }

            _time_since_animation_start += Time.deltaTime;


            // Keys are collected first and removed afterward, because a Dictionary cannot be
            // modified while its keys are being enumerated.
            var removeList = new List<rocket>();
            foreach (var rocket in _rockets_delays.Keys)
            {
                if (_rockets_delays[rocket] < _time_since_animation_start)
                {
                    rocket.renderer.enabled = true;
                    // The target is the strike center shifted by the rocket's current local
                    // offset.
                    rocket.follow(_destination + (Vector2)rocket.transform.localPosition);
                    removeList.Add(rocket);
                }
            }

            foreach (var rocket in removeList)
            {
                _rockets_delays.Remove(rocket);
            }
        }
    }

    /// <summary>
    /// Layout: the playing flag, and only while playing: destination, delays, elapsed time, one
    /// unit-id array per rocket, each rocket's own data, exploded count and launcher position.
    /// </summary>
    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write(_is_playing);
        if(_is_playing)
        {
            writer.Write(_destination);
            // One delay per rocket in array order; -1 marks a rocket that has already launched.
            writer.Write(_rockets.Select(a => _rockets_delays.ContainsKey(a) ? _rockets_delays[a] : -1.0f).ToArray());
            writer.Write(_time_since_animation_start);
            // Both this method and load_save_data index _hitted_targets by position with
            // ElementAt, relying on the same key order at save and load time.
            for(int i = 0; i < _hitted_targets.Keys.Count; ++i)
            {
                writer.Write(_hitted_targets.ElementAt(i).Value.Select(a => a.id).ToArray());
            }
            for(int i = 0; i < _rockets.Length; ++i)
            {
                _rockets[i].write_save_data(writer);
            }
            writer.Write(_rockets_exploded);
            writer.Write(transform.position);
        }
    }

    /// <summary>
    /// Reads the fields in write order and matches the saved data to the Awake-built rockets by
    /// index, so the pool must have the same count as when the data was saved.
    /// </summary>
    public void load_save_data(PFBinaryReader reader)
    {
        _is_playing = reader.ReadBoolean();
        if (_is_playing)
        {
            _rockets_delays = new Dictionary<rocket, float>();
            _destination = reader.ReadVector2();
            Debug.Log("destination: " + _destination );
            var rocket_delays = reader.ReadFloatArray();
            for(int i = 0; i < rocket_delays.Length; ++i)
            {
                // Saved delays are given to rockets in array order, skipping rockets already launched.
                if (rocket_delays[i] >= 0)
                {
                    _rockets_delays[_rockets[i]] = rocket_delays[i];
                }
            }
         
            _time_since_animation_start = reader.ReadSingle();
            for(int i = 0; i < rockets_count; ++i)
            {
                var target_ids = reader.ReadIntArray();
                var key = _hitted_targets.ElementAt(i).Key; // Because we mean what we create them at Awake
                // Ids that all match no unit any more (destroyed since) give null: no unit hit.
                _hitted_targets[key] = game.instance.get_units().get_units_by_id(target_ids) ?? new List<unit>();
            }
            for (int i = 0; i < _rockets.Length; ++i)
            {
                _rockets[i].read_save_data(reader);
            }
            _rockets_exploded = reader.ReadInt32();
            transform.position = reader.ReadVector3();
        }
    }
}
