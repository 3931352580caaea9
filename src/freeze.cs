/*
 * Runs the same timed sweep as a rotating tower attack. A shot aims and scales a line sprite,
 * plays the flame and attack clips, and handles the units reported by the flame's collision
 * checker. Each newly touched unit is slowed with freeze_effect_strength, freeze_effect_length and
 * effect_hue, then damaged, at most once per sweep. The flame clip's completion handler hides the
 * flame, clears the hit list and sets _is_attack_ended, so the next _process_attack returns
 * ATTACK_COMPLETED.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class freeze : rotable_building
{
	public GameObject		flame				    = null;
	public Vector2			flame_position, flame_radius;
	
	public GameObject		hit_effect;
	
	/// <summary>
	/// Set when the flame clip ends and consumed by the next _process_attack, which clears it.
	/// </summary>
	protected bool				    _is_attack_ended	= false;
	
	protected sprite_line			    _line;
	protected tk2dAnimatedSprite	    _flame_sprite;
	/// <summary>
	/// Units already slowed in the current sweep; null between sweeps, so the first batch also
	/// plays the hit sound.
	/// </summary>
	protected List<unit>				_affected_targets;
	
	protected override void _child_awake()
	{
		base._child_awake();
		
		flame = (GameObject) Instantiate(flame);
		flame.transform.parent = _transform;
		
		_line			= flame.GetComponent<sprite_line>();
		_flame_sprite	= flame.GetComponent<tk2dAnimatedSprite>();
		_flame_sprite.animationCompleteDelegate += _animation_complete;
		
		_sprite.animationCompleteDelegate += _on_sprite_animation_played;
		
		// The flame stays hidden until a shot starts.
		_flame_sprite.renderer.enabled = false;
		
		flame.GetComponent<sprite_collision_checker>().on_enemies_hitted += _set_effects_on_targets;
	}
	
	protected void _on_sprite_animation_played(tk2dAnimatedSprite sprite, int clipId)
	{
		if(_is_attack_anim_playing)
		{
			// Puts the tower back on its stay clip once the attack clip ends.
			_play_animation(ANIMATION_STAY, _current_sprite_index);
		}
	}
	
	protected override int _process_attack()
	{
		if(_is_attack_ended) {
			_is_attack_ended = false;
			return ATTACK_COMPLETED;
		}
		else {
			// A flame that is still playing means the current sweep has not finished.
			if(_flame_sprite.Playing) {
				return ATTACK_PENDING;
			}		
			
			_play_shot_sound();

			_setup_line();
			_show_flame_animation();
			_play_animation(ANIMATION_ATTACK, _current_sprite_index);
			
			return ATTACK_PENDING;
		}
	}
	
	protected void _show_flame_animation()
	{
		_flame_sprite.renderer.enabled = true;
		_flame_sprite.Play("flame");
	}
	
	protected void _setup_line()
	{
		Vector3 flame_start		= _flame_start();
		
		_line.rotate(flame_start, _current_angle);
		
		float offset = 0;
		
		// Angles from 180 through 360 put the line at local z -100, others at 0; for example, 200
		// gives -100.
		if(_current_angle >= 180 && _current_angle <= 360)
			offset = -100.0f;
		
		Vector3 position 		= _line.transform.localPosition;
		_line.transform.localPosition = new Vector3(position.x, position.y, offset);
		
		// The line is scaled to 1.2 times max_distance, including any main-tile bonus.
		_line.set_scale(max_distance*1.2f);
	}
	
	protected void _set_effects_on_targets(List<unit> targets)
	{
		targets = ( from b in targets
			where b.is_not_targetable == false
			select b ).ToList();
		
		// Flying units are dropped unless the stats allow hitting them.
		if(can_hit_flying == false)
		{
			targets = ( from b in targets
			where b.is_flying == false
			select b ).ToList();
		}

		List<unit> already_affected = new List<unit>();
		
		foreach(unit a in targets)
		{
			// Units already in the list are skipped, so overlapping reports slow and damage each
			// unit only once per sweep.
			if(_affected_targets != null && _affected_targets.IndexOf(a) >= 0)
			{
				already_affected.Add(a);	
			}else{
				a.slow_down(stats.freeze_effect_strength, stats.freeze_effect_length, effect_hue);
				a.hit(stats.damage);
			}
		}

		targets = targets.Except(already_affected).ToList();

		// The first batch of a sweep plays the hit sound and starts the list.
		if(_affected_targets == null) {
			_play_hit_sound();
			_affected_targets = targets;
		} else {
			_affected_targets.AddRange(targets);
		}
	}
	
	protected override void _child_update()
	{
		base._child_update();
	}
	
	protected void _animation_complete(tk2dAnimatedSprite sprite, int clipId)
	{
		_flame_sprite.renderer.enabled = false;
		// Clearing the list lets the next sweep affect the same units again.
		_affected_targets = null;
		_is_attack_ended = true;
	}
	
	protected Vector3 _flame_start()
	{
		// Aims at where the target will be after middle_time_animation, turned 180 degrees, and
		// offsets the start on an ellipse of flame_radius from flame_position.
		float angle =  ((_get_angle(_current_target.get_position_by_delta(middle_time_animation)) + 180.0f) * Mathf.Deg2Rad);
		return new Vector3( Mathf.Cos(angle) * flame_radius.x + flame_position.x + _transform.position.x,
							Mathf.Sin(angle) * flame_radius.y + flame_position.y + _transform.position.y,
		                            0);
	}

    public override void read_save_data(PFBinaryReader reader)
    {
        base.read_save_data(reader);
        _is_attack_ended = reader.ReadBoolean();
        // Unlike the write order in fire, line state comes before flame state here, matching
        // write_save_data below.
        _line.read_save_data(reader);
        _flame_sprite.LoadState(reader);
        int[] target_ids = reader.ReadIntArray();
        _affected_targets = game.instance.get_units().get_units_by_id(target_ids);
    }

    public override void write_save_data(PFBinaryWriter writer)
    {
        base.write_save_data(writer);
        writer.Write(_is_attack_ended);
        _line.write_save_data(writer);
        _flame_sprite.SaveState(writer);
        if(_affected_targets != null && _affected_targets.Count > 0)
        {            
            // Only ids are stored; loading resolves them back to units.
            writer.Write(( from a in _affected_targets select a.id ).ToArray());
        }else{
            writer.Write(0);
        }
    }
}
