/*
 * Homing rocket projectile with a separate trail object. follow launches it toward a unit, aiming
 * first at the unit's predicted position, or toward a fixed point. Update then moves it each frame
 * until it arrives or its target becomes untargetable, and both paths end in _destroy, which plays
 * the explosion and the trail's end clip. Clip-complete callbacks notify on_before_destroy and
 * then either destroy the rocket and trail or, with is_suppress_destroy, only hide them. Nothing
 * moves while _holded is true, and the save methods write and read the same fields in the same
 * order.
 */
using UnityEngine;
using System;

[RequireComponent(typeof (sprite_line))]
public class rocket : MonoBehaviour 
{
    public delegate void on_before_destroy_delegate(rocket target);
    public delegate void on_explosion_frame_change_deleagte(rocket target);

    public on_before_destroy_delegate on_before_destroy;
    public on_explosion_frame_change_deleagte on_explosion_frame_change;

    public GameObject trail;

    public Action<rocket, unit> on_enemy_hit;

    public float speed = 10;
    public bool is_suppress_destroy;

    protected sprite_line _line;
    protected unit _target;
    protected Transform _transform;
    protected float _speed;
    protected float _acc_delta;
    protected tk2dAnimatedSprite _sprite;
    /// <summary>
    /// Starts true so a rocket that has not been launched stays still; follow clears it, and
    /// arrival or target loss set it again.
    /// </summary>
    protected bool _holded = true;

    protected GameObject _trail;
    protected sprite_line _trail_line;
    protected tk2dAnimatedSprite _trail_sprite;
    protected Vector2 _trail_start;

    protected Vector2 _target_pos;

    private void Awake()
    {
        renderer.enabled = false;
        _line = GetComponent<sprite_line>();
        _sprite = GetComponent<tk2dAnimatedSprite>();
        _transform = gameObject.transform;

        _trail = (GameObject)Instantiate(trail);
        _trail.renderer.enabled = false;
        _trail_line = _trail.GetComponent<sprite_line>();
        _trail_sprite = _trail.GetComponent<tk2dAnimatedSprite>();

        // The trail is parented to the game object, not to the rocket, so it does not follow the
        // rocket's transform and outlives Destroy of the rocket until its own end clip completes.
        _trail.transform.parent = game.instance.transform;
    }

    private void Update()
    {
        if (!_holded)
        {
            // A destroyed unit is false in Unity's bool check, so only a live target that has
            // become untargetable ends the flight early.
            if (_target && _target.is_not_targetable)
            {
                _on_target_lose();
            }
            else
            {
                _process_movement();
            }
        }
    }

    protected void _on_target_lose()
    {
        _holded = true;
        _destroy();
    }

    public bool is_holded
    {
        get
        {
            return _holded;
        }
    }

    public void follow(unit target)
    {
        _target = target;
        // The first aim uses the time to cover the straight distance at speed; e.g. 200 away at
        // speed 10 passes 20 to get_position_by_delta.
        follow(_target.get_position_by_delta(Vector2.Distance(_transform.position, target.transform.position) / speed));
    }

    public void follow(Vector2 destination)
    {
        _sprite.Play("rocket");
        renderer.enabled = true;
        _trail.renderer.enabled = true;
        _holded = false;
        _target_pos = destination;
        // Adding 180 turns the target-to-rocket direction from _get_angle into the rocket's
        // heading.
        var angle = Mathf.RoundToInt(_get_angle(_target_pos) + 180);
        _line.rotate(gameObject.transform.position, angle);

        _trail_sprite.Play("loop");
        // _trail_start anchors the trail, which is stretched each frame to the distance flown.
        _trail_start = _transform.position;
        _trail.transform.rotation = _transform.rotation;
        // Moving once right away makes the launch frame already advance.
        _process_movement();
    }

    protected void _destroy()
    {
        if (_target)
        {
            _transform.position = new Vector3(_transform.position.x, _transform.position.y, _target.transform.position.z - 15);
        }
        else
        {
            _transform.position = new Vector3(_transform.position.x, _transform.position.y, -200);
        }

        // Integer Range excludes the upper bound, so the tilt is -30 to 29 degrees.
        var angle = UnityEngine.Random.Range(-30, 30);
        _transform.rotation = Quaternion.identity;
        _transform.RotateAround(_transform.position, Vector3.forward, angle);

        _sprite.Play("explosion");
        // Removing before adding keeps a single subscription even if _destroy runs more than once.
        _sprite.animationCompleteDelegate -= _on_anim_done;
        _sprite.animationCompleteDelegate += _on_anim_done;

        // The event hook is added only if a listener exists at this moment; a listener assigned
        // later is not wired.
        if (on_explosion_frame_change != null)
        {
            _sprite.animationEventDelegate -= _on_explosion_frames_trigger;
            _sprite.animationEventDelegate += _on_explosion_frames_trigger;
        }
        

        _trail_sprite.animationCompleteDelegate -= _on_trail_anim_done;
        _trail_sprite.animationCompleteDelegate += _on_trail_anim_done;
        _trail_sprite.Play("end");
    }

    protected void _on_explosion_frames_trigger(tk2dAnimatedSprite sprite,
        tk2dSpriteAnimationClip clip,
        tk2dSpriteAnimationFrame frame,
        int frameNum)
    {
        on_explosion_frame_change(this);
    }

    protected void _on_trail_anim_done(tk2dAnimatedSprite sprite, int clip_id)
    {
        // sprite is the trail's sprite here, so this destroys the trail object.
        if (!is_suppress_destroy)
        {
            Destroy(sprite.gameObject);
        }
        else
        {
            _trail.renderer.enabled = false;
        }
    }

    protected void _on_anim_done(tk2dAnimatedSprite sprite, int clip_Id)
    {
        // Listeners such as rocketlauncher removing the rocket from its list run before the object
        // is destroyed or hidden.
        if (on_before_destroy != null)
        {
            on_before_destroy(this);
        }
        
        if (!is_suppress_destroy)
        {
            Destroy(gameObject);
        }
        else
        {
            renderer.enabled = false;
        }
    }

    protected void _process_movement()
    {
        // The target is re-read each frame so the rocket homes in; with no target it heads for the
        // fixed _target_pos.
        if (_target != null)
        {
            _target_pos = _target.transform.position;
        }

        var distance = Vector2.Distance(_transform.position, _target_pos);
        // part is the fraction of the remaining distance covered this frame; e.g. speed 10,
        // distance 50 and deltaTime 0.02 give 0.004. It grows as the distance shrinks, and at zero
        // distance it becomes infinity, which Lerp clamps to 1.
        var part = speed / distance * Time.deltaTime;
        
        _transform.position = (Vector3.Lerp(_transform.position, _target_pos, part));
        _trail.transform.position = new Vector3(_transform.position.x, _transform.position.y, _transform.position.z - 1);
        _trail_line.set_scale(Vector2.Distance(_trail_start, _transform.position));
        
        // On arrival on_enemy_hit fires only when there is a target; a rocket sent to a point just
        // explodes.
        if (part > 0.99)
        {
            _holded = true;

            if (on_enemy_hit != null && _target != null)
            {
                on_enemy_hit(this, _target);
            }

            _destroy();
        }
    }

    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write(is_suppress_destroy);
        writer.Write(speed);
        _line.write_save_data(writer);

        // -1 marks no target; read_save_data resolves the value through get_units_by_id.
        if (_target)
        {
            writer.Write(_target.id);
        }
        else
        {
            writer.Write(-1);
        }


        writer.Write(renderer.enabled);
        writer.Write(transform.position);
        writer.Write(transform.rotation);
        
        writer.Write( _speed);
        writer.Write( _acc_delta);
        _sprite.SaveState(writer);
        writer.Write(_holded);
        writer.Write(_target_pos);
        writer.Write(_trail_start);
        _trail_line.write_save_data(writer);
        _trail_sprite.SaveState(writer);
        writer.Write(_trail.transform.position);
        writer.Write(_trail.renderer.enabled);
        writer.Write(_trail.transform.rotation);
    }

    public void read_save_data(PFBinaryReader reader)
    {
        is_suppress_destroy = reader.ReadBoolean();
        speed = reader.ReadSingle();
        _line.read_save_data(reader);
        int target_id = reader.ReadInt32();
        _target = game.instance.get_units().get_units_by_id(target_id);

        renderer.enabled = reader.ReadBoolean();
        transform.position = reader.ReadVector3();
        transform.rotation = reader.ReadQuaternion();
        _speed = reader.ReadSingle();
        _acc_delta = reader.ReadSingle();
        _sprite.LoadState(reader);
        _holded = reader.ReadBoolean();
        _target_pos = reader.ReadVector2();
        _trail_start = reader.ReadVector2();
        _trail_line.read_save_data(reader);
        _trail_sprite.LoadState(reader);
        _trail_sprite.transform.position = reader.ReadVector3();
        _trail_sprite.renderer.enabled = reader.ReadBoolean();
        _trail.transform.rotation = reader.ReadQuaternion();

        // A rocket saved mid-explosion needs the hooks _destroy gave it again, since _destroy is not
        // rerun on load.
        if (_holded && renderer.enabled)
        {
            _sprite.animationCompleteDelegate += _on_anim_done;
            if (on_explosion_frame_change != null)
            {
                _sprite.animationEventDelegate += _on_explosion_frames_trigger;
            }
            _trail_sprite.animationCompleteDelegate += _on_trail_anim_done;
        }
    }

    protected float _get_angle(Vector2 position)
    {
        return Mathf.Atan2(
            _transform.position.y - position.y,
            _transform.position.x - position.x) * 180 / Mathf.PI;
    }
}
