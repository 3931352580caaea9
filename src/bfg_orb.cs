/*
 * Moves a projectile each frame toward a unit, or toward a fixed point once no target is set, and
 * explodes when it arrives. The explosion collects the children of the units holder within
 * damage_radius and passes them to on_enemy_hitted. It then plays the explosion clip and destroys
 * itself when that clip completes. follow needs Awake to have cached the sprite first. The save
 * methods write and read destination, target id, clip, clip time, hit ids, the exploding flag and
 * position in one fixed order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class bfg_orb : MonoBehaviour
{
    /// <summary>
    /// Raised once per explosion with the units found inside damage_radius; the list may be empty.
    /// </summary>
    public delegate void on_enemy_hitted_delegate(List<unit> targets);
    public on_enemy_hitted_delegate on_enemy_hitted;

    public delegate void before_destroy_delegate(bfg_orb target);
    public before_destroy_delegate on_before_destroy;

    public float fly_speed;
    public float damage_radius;

    protected Vector2       _destination        = Vector2.zero;
    protected unit          _target             = null;
    protected tk2dAnimatedSprite _sprite        = null;
    /// <summary>
    /// Set by _explode; it freezes movement in Update while the explosion clip plays, and tells
    /// read_save_data to re-attach the completion handler.
    /// </summary>
    protected bool          _is_destroying      = false;
    protected List<unit>    _hitted_targets     = null;

    private void Awake()
    {
        _sprite = GetComponent<tk2dAnimatedSprite>();
    }

    public void follow(unit target)
    {
        _target = target;
        _destination = _target.transform.position;
        _sprite.Play("sfx");
    }

    private void Update()
    {
        if(_is_destroying)
        {
            return;
        }

        if(_target != null)
        {
            // Re-reads the target each frame so a moving unit is chased; with no target the orb
            // flies to the last stored destination.
            _destination = _target.transform.position;
        }

        // Pins z one below the units holder's z each frame; only x and y take part in the
        // movement.
        float z = game.instance.get_units().transform.position.z - 1;

        Vector2 new_pos = Vector2.MoveTowards(transform.position, _destination, fly_speed * Time.deltaTime);

        transform.position = new Vector3(new_pos.x, new_pos.y, z);

        // MoveTowards returns the destination itself once the remaining distance fits in one step,
        // so this comparison does become true; the cast drops z.
        if((Vector2)transform.position == _destination)
        {
            _explode();
        }
    }

    protected void _explode()
    {
        _is_destroying = true;

        List<unit> hitted_targets = new List<unit>();

        foreach(Transform t in game.instance.get_units().transform)
        {
            // Only x and y count toward distance, and a unit exactly at damage_radius is left out.
            if(Vector2.Distance((Vector2)t.position, (Vector2)transform.position) < damage_radius)
            {
                hitted_targets.Add( t.GetComponent<unit>() );
            }
        }

        if(on_enemy_hitted != null)
        {
            on_enemy_hitted(hitted_targets);
        }

        _hitted_targets = hitted_targets;

        _sprite.Play("explosion");
        // The handler is added after the explosion clip starts, so that clip's completion runs
        // _on_explosion_played and removes the orb.
        _sprite.animationCompleteDelegate += _on_explosion_played;
    }

    protected void _on_explosion_played(tk2dAnimatedSprite sprite, int clip_id)
    {
        // Listeners receive the orb before Destroy so they can drop their references to it.
        if(on_before_destroy != null)
        {
            on_before_destroy(this);
        }

        Destroy(gameObject);
    }

    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write(_destination);

        // Read back with get_units_by_id on load; the field order here must match read_save_data
        // exactly. -1 marks a target that is gone.
        writer.Write(_target ? _target.id : -1);
        writer.Write(_sprite.clipId);
        writer.Write(_sprite.ClipTimeSeconds);

        if(_hitted_targets != null && _hitted_targets.Count > 0)
        {
            // Only unit ids are written; read_save_data turns them back into units.
            int[] ids = ( from a in _hitted_targets select a.id ).ToArray();
            writer.Write(ids);
        }else{
            writer.Write(0);
        }

        writer.Write(_is_destroying);
        writer.Write(transform.position);
    }

    public void read_save_data(PFBinaryReader reader)
    {
        _destination = reader.ReadVector2();

        _target = game.instance.get_units().get_units_by_id( reader.ReadInt32() );

        int clipId  = reader.ReadInt32();    
        float clipTime = reader.ReadSingle();

        // Restores both clip and playback time, so an orb saved mid-explosion resumes that clip
        // rather than the flight clip.
        _sprite.Play(clipId, clipTime);

        _hitted_targets = game.instance.get_units().get_units_by_id( reader.ReadIntArray() );

        _is_destroying = reader.ReadBoolean();
        transform.position = reader.ReadVector3();

        if(_is_destroying)
        {
            // _explode never runs again for a restored exploding orb because Update returns early,
            // so without this handler it would never be destroyed.
            _sprite.animationCompleteDelegate += _on_explosion_played;
        }
    }
}
