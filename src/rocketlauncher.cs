/*
 * Rotating tower that fires one rocket per attack and alternates launch points on either side of
 * the aim direction. Each rocket stays in _rockets from launch until its on_before_destroy
 * callback, and damage is dealt in _on_enemy_hit when a rocket reaches its target. The save
 * methods write the side flag and every listed rocket, and loading recreates those rockets and
 * hooks their callbacks again.
 */
using UnityEngine;
using System.Collections.Generic;

public class rocketlauncher : rotable_building
{
    public GameObject rocket_obj;
    public Vector2 attacks_radius = new Vector2();
    public Vector2 central_point = new Vector2(0, 50);

    // отвечает за какую сторону и с какой скоростью изменяется точка запуска ракеты. 
    // так, чтобы ракета заходила с краю.
    public float degrees_offset = 90;

    protected bool _is_next_rocket_left = true;
    protected List<rocket> _rockets = new List<rocket>();


    protected override void _child_awake()
    {
        base._child_awake();
        _sprite.animationCompleteDelegate += _on_anim_done;
    }

    protected void _on_anim_done(tk2dAnimatedSprite sprite, int clip_id)
    {
        _play_animation(ANIMATION_STAY, _current_sprite_index);
    }

    protected void _on_enemy_hit(rocket r, unit target)
    {
        Debug.Log("enemy hit recieved");
        _play_hit_sound();
        if (target)
        {
            target.hit(hit_strength);
        }
    }

    protected override int _process_attack()
    {
        _play_animation(ANIMATION_ATTACK, _current_sprite_index);

        var rocket_go = _create_rocket();
        // The side flips after the rocket has been placed, so consecutive rockets start on
        // opposite sides.
        _is_next_rocket_left = !_is_next_rocket_left;

        var r = rocket_go.GetComponent<rocket>();
        r.on_before_destroy += _on_rocket_before_destroy;
        _rockets.Add(r);
        r.on_enemy_hit += _on_enemy_hit;
        r.follow(_current_target);
        _play_shot_sound();

        // The attack completes at once; the hit comes later, when the rocket arrives.
        return ATTACK_COMPLETED;
    }

    protected void _on_rocket_before_destroy(rocket item)
    {
        _rockets.Remove(item);
    }

    public override void read_save_data(PFBinaryReader reader)
    {
        base.read_save_data(reader);

        _is_next_rocket_left = reader.ReadBoolean();
        int count = reader.ReadInt32();

        // Rockets are read in the order written, each consuming its own block of the stream.
        for (int i = 0; i < count; i++)
        {
            var go = (GameObject)Instantiate(rocket_obj);
            var r = go.GetComponent<rocket>();
            r.read_save_data(reader);
            _rockets.Add(r);

            r.on_enemy_hit += _on_enemy_hit;            
            r.on_before_destroy += _on_rocket_before_destroy;
        }
    }

    public override void write_save_data(PFBinaryWriter writer)
    {
        base.write_save_data(writer);

        writer.Write(_is_next_rocket_left);
        writer.Write(_rockets.Count);
        for (int i = 0; i < _rockets.Count; i++)
        {
            _rockets[i].write_save_data(writer);
        }
    } 

    protected GameObject _create_rocket()
    {
        var go = (GameObject)Instantiate(rocket_obj);
        go.transform.parent = game.instance.transform;
        go.transform.position = _rocket_start();

        // Rockets launched while the angle is 0 to 180 get z one more than the building's, and the
        // others get one less.
        float z = _current_angle >= 0 && _current_angle <= 180 ? 
            _transform.position.z + 1 : _transform.position.z - 1;
        go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, z);

        return go;
    }

    protected Vector3 _rocket_start()
    {
        // The launch point lies on an ellipse of radii attacks_radius around central_point, turned
        // by plus or minus degrees_offset from the direction toward the target's predicted
        // position. E.g. a target straight to the right gives 180 + 180 = 360; a left rocket then
        // lands at 270 degrees, directly below central_point.
        float delta = _is_next_rocket_left ? -degrees_offset : degrees_offset;
        float angle = (_get_angle(_current_target.get_position_by_delta(middle_time_animation)) + 180 + delta) * Mathf.Deg2Rad;

        return new Vector3(
            Mathf.Cos(angle) * attacks_radius.x + central_point.x + _transform.position.x,
            Mathf.Sin(angle) * attacks_radius.y + central_point.y + _transform.position.y);
    }
}
