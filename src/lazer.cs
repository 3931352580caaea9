/*
 * Laser tower that can hit several units at once, with one beam object per target.
 * _process_target_search fills _targets, and _process_attack starts the attack clip once and then
 * waits for its completion flag. Frame events named "start" and "end" in the clip damage the
 * targets and show the beams, then hide them. While beams are active, _child_update re-aims and
 * stretches each beam toward its target every frame. The save methods write and read the flags,
 * the flare state, the target ids and the per-beam state in one fixed order.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class lazer : standing_building 
{
    public GameObject laser_explosion;
    public GameObject laser_flare;
    public GameObject beam;
    public Vector2 attack_point = new Vector2();

    protected tk2dAnimatedSprite _flare_sprite;

    /// <summary>
    /// Beam i belongs to target i; the two arrays are indexed in step.
    /// </summary>
    protected GameObject[] _beams;
    protected List<unit> _targets;
    protected bool _is_animation_completed;
    protected bool _is_attack_started;
    protected bool _is_lasers_active;

    protected override void _child_start()
    {
        base._child_start();

        // The null checks skip creation when the objects already exist, since read_save_data
        // creates beams and flare as well.
        if (_beams == null)
        {
            _create_beams();
        }

        if (_flare_sprite == null)
        {
            _create_flare();
        }

        _sprite.animationEventDelegate += _on_sprite_animation_event;
        _sprite.animationCompleteDelegate += _on_sprite_animation_completed;
    }

    protected void _on_sprite_animation_completed(tk2dAnimatedSprite sprite, int clip_id)
    {
        // Completion of any clip while an attack runs ends that attack; _process_attack then
        // returns ATTACK_COMPLETED on its next call.
        if (_is_attack_started)
        {
            _play_animation(ANIMATION_STAY, 1);
            _is_animation_completed = true;
        }
    }

    public override void read_save_data(PFBinaryReader reader)
    {
        base.read_save_data(reader);

        // Fields are read in exactly the order write_save_data writes them, so any change to one
        // side must be mirrored in the other.
        _is_animation_completed = reader.ReadBoolean();
        _is_attack_started = reader.ReadBoolean();
        _is_lasers_active = reader.ReadBoolean();
        _create_flare();
        _flare_sprite.LoadState(reader);
        int[] target_ids = reader.ReadIntArray();
        _targets = game.instance.get_units().get_units_by_id(target_ids);
        // Beams are rebuilt from targets_count, which must equal the count that was written, or
        // the loop below reads the wrong bytes.
        _create_beams();


        foreach (GameObject beam in _beams)
        {
            beam.renderer.enabled = reader.ReadBoolean();
            beam.GetComponent<tk2dAnimatedSprite>().LoadState(reader);
            beam.transform.rotation = reader.ReadQuaternion();
            beam.GetComponent<sprite_line>().read_save_data(reader);
            beam.transform.localPosition = reader.ReadVector3();
        }
    }

    public override void write_save_data(PFBinaryWriter writer)
    {
        base.write_save_data(writer);

        writer.Write(_is_animation_completed);
        writer.Write(_is_attack_started);
        writer.Write(_is_lasers_active);
        _flare_sprite.SaveState(writer);

        // Saved as ids, not references, so targets can be found again after loading.
        // No target search has run yet while _targets is null: no ids.
        int[] target_ids = _targets == null ? new int[0] : _targets.Select(a => a.id).ToArray();
        writer.Write(target_ids);

        foreach (GameObject beam in _beams)
        {
            writer.Write(beam.renderer.enabled);
            beam.GetComponent<tk2dAnimatedSprite>().SaveState(writer);
            writer.Write(beam.transform.rotation);
            beam.GetComponent<sprite_line>().write_save_data(writer);
            writer.Write(beam.transform.localPosition);
        }
    }

    protected void _on_sprite_animation_event(tk2dAnimatedSprite sprite, tk2dSpriteAnimationClip clip, tk2dSpriteAnimationFrame frame, int frame_num)
    {
        // Strings set on the clip frames drive the timing: "start" deals damage and shows the
        // beams, "end" hides them.
        if (frame.eventInfo == "start")
        {
            _show_lasers();
        }

        if (frame.eventInfo == "end")
        {
            _hide_lasers();
        }
    }

    protected void _show_lasers()
    {
        _is_lasers_active = true;
        _play_hit_sound();
        _play_flare();
        // Each live target takes hit_strength once per "start" event; destroyed units fail Unity's
        // bool check and are skipped.
        foreach (unit target in _targets)
        {
            if (!target)
            {
                continue;
            }

            target.hit(hit_strength);
            target.show_hit_effect(effect_hue, laser_explosion);
        }

        // The first aim happens here so the beams appear already pointed; later frames aim through
        // _child_update.
        _update_lasers();
    }

    protected void _play_flare()
    {
        _flare_sprite.Play("effect");
        _flare_sprite.renderer.enabled = true;
    }

    protected override void _child_update()
    {
        base._child_update();

        if (_is_lasers_active)
        {
            _update_lasers();
        }
    }

    protected void _update_lasers()
    {
        // _beams is indexed by target position, so _targets must not hold more entries than
        // _beams.
        for (int i = 0; i < _targets.Count; i++)
        {
            if (_targets[i] == null)
            {
                continue;
            }

            GameObject beam = _beams[i];
            beam.renderer.enabled = true;
            sprite_line line = beam.GetComponent<sprite_line>();
            // Atan2 gives -180..180, so angle lies in 90..450; e.g. a target straight to the right
            // gives Atan2(0, negative) = 180, and 180 + 270 = 450.
            float angle = Mathf.RoundToInt(_get_angle(_targets[i].transform.position) + 270);
            line.rotate(beam.transform.position, angle);

            float distance = Vector2.Distance(line.transform.position, _targets[i].transform.position);
            line.set_scale(distance);

            // Angles from 270 to 450 are targets level with or below the attack point, which get
            // local z -1; targets above it get +1.
            float delta = 1;
            if (angle >= 270 && angle <= 450)
            {
                delta = -1;
            }

            beam.transform.localPosition = new Vector3(beam.transform.localPosition.x, beam.transform.localPosition.y, delta);
        }
    }

    protected float _get_angle(Vector2 position)
    {
        // The difference is the attack point minus the target, so the angle is the direction from
        // the target to the attack point, in degrees.
        return Mathf.Atan2(
            _transform.position.y + attack_point.y - position.y,
            _transform.position.x + attack_point.x - position.x) * 180 / Mathf.PI;
    }

    protected void _hide_lasers()
    {
        _is_lasers_active = false;
        // Every beam is hidden, including beams with no target, and alpha is reset to 1 for the
        // next show.
        for (int i = 0; i < _beams.Length; i++)
        {
            _beams[i].renderer.enabled = false;
            tk2dAnimatedSprite beam_sprite = _beams[i].GetComponent<tk2dAnimatedSprite>();
            Color color = beam_sprite.color;
            color.a = 1;
            beam_sprite.color = color;
        }

        foreach (unit target in _targets)
        {
            if (target)
            {
                target.hide_hit_effect();
            }
        }
    }

    protected void _create_beams()
    {
        // The beam count is fixed by targets_count at creation.
        _beams = new GameObject[targets_count];
        for (int i = 0; i < _beams.Length; i++)
        {
            _beams[i] = _generate_beam();
            _beams[i].name = "beam" + (i + 1);
        }
    }

    protected override int _process_target_search()
    {
        // The search centre is the building position plus range_center, the same point
        // _is_target_valid measures from.
        _targets = game.instance.get_units().get_closest(
            ((Vector2) transform.position + range_center),
            max_distance,
            targets_count,
            !can_hit_flying);

        // SEARCH_FOUNDED means targets were found, SEARCH_NOT_FOUNDED means keep searching.
        return _targets == null || _targets.Count == 0 ? SEARCH_NOT_FOUNDED : SEARCH_FOUNDED; 
    }

    protected override bool _is_target_valid()
    {
        if (_targets == null || _targets.Count == 0)
        {
            return false;
        }

        // Each target is measured from the search centre, and a single target beyond max_distance
        // fails the whole set.
        foreach (unit target in _targets)
        {
            if (target)
            {
                var distance = Vector2.Distance(transform.position + (Vector3)range_center, target.transform.position);
                if (distance > max_distance)
                {
                    return false;
                }
            }
            else
            {
                // если один из целей уже нет тогда считаем настройку цели не правильной.
                return false;
            }
        }

        return true;
    }

    protected override int _process_attack_prepare()
    {
        // Preparation completes immediately; nothing is aimed before the attack.
        return PREPARING_COMPLETED; 
    }

    protected override int _process_attack()
    {
        // _start_attack runs only on the first call of an attack; later calls just poll the
        // completion flag.
        if (!_is_attack_started)
        {
            _start_attack();
        }

        if (_is_animation_completed)
        {
            // Both flags are cleared so the next attack plays its clip again.
            _is_attack_started = false;
            _is_animation_completed = false;
            return ATTACK_COMPLETED;
        }

        // ATTACK_PENDING keeps the attack state going until the clip completes.
        return ATTACK_PENDING;
    }

    protected void _start_attack()
    {
        _is_attack_started = true;
        _play_animation(ANIMATION_ATTACK, 1);
    }

    protected GameObject _generate_beam()
    {
        var beam_go = (GameObject)Instantiate(beam);
        beam_go.renderer.enabled = false;
        beam_go.transform.parent = transform;
        // A beam starts at the attack point in local space with z 0 and stays hidden until
        // _update_lasers shows it.
        beam_go.transform.localPosition = new Vector3(attack_point.x, attack_point.y);
        
        return beam_go;
    }

    protected void _create_flare()
    {
        GameObject flare_go = (GameObject)Instantiate(laser_flare);
        _flare_sprite = flare_go.GetComponent<tk2dAnimatedSprite>();
        _flare_sprite.transform.parent = transform;
        // The flare sits at the attack point with local z -2 and hides itself when its clip
        // completes.
        _flare_sprite.transform.localPosition = new Vector3(attack_point.x, attack_point.y, -2);
        _flare_sprite.renderer.enabled = false;
        _flare_sprite.animationCompleteDelegate += _on_flare_sprite_animation_done;
    }

    protected void _on_flare_sprite_animation_done(tk2dAnimatedSprite sprite, int clip_id)
    {
        _flare_sprite.renderer.enabled = false;
    }
}
