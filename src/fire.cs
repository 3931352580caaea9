/*
 * Turns a rotating tower's attack into a timed flame sweep. Each shot aims and scales a line
 * sprite, plays the flame clip and the attack clip, and lets the flame's collision checker report
 * the units it touches. Each touched unit is hit once per sweep, receiving the hit effect and
 * damage. When the flame clip ends, the effects are hidden, the hit list is cleared and
 * _is_attack_ended is set, so the next _process_attack reports completion to the base state
 * machine.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class fire : rotable_building
{
	public GameObject		flame			    = null;
	public Vector2	    	flame_position, flame_radius;
	
	public GameObject		hit_effect;
	
	/// <summary>
	/// Set by the flame clip's completion handler and cleared by the next _process_attack.
	/// </summary>
	protected bool				_is_attack_ended = false;
	
	protected sprite_line				_line;
	protected tk2dAnimatedSprite 		_flame_sprite;
	/// <summary>
	/// Units already hit in the current sweep; null between sweeps, which marks the first batch of
	/// a sweep.
	/// </summary>
	protected List<unit> 	            _affected_targets;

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
			// Returns the tower to its stay clip when the attack clip ends.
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
			// A flame that is still playing means a sweep is in progress, so nothing restarts.
			if(_flame_sprite.Playing) {
				return ATTACK_PENDING;
			}

			_setup_line();
			_show_flame_animation();
			_play_animation(ANIMATION_ATTACK, _current_sprite_index);
			_play_shot_sound();
			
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
		
		// Angles from 180 through 360 get local z -100 and all others get 0; for example, 270
		// gives -100 and 90 gives 0.
		if(_current_angle >= 180 && _current_angle <= 360)
			offset = -100.0f;
		
		Vector3 new_pos = _line.transform.localPosition;		
		_line.transform.localPosition = new Vector3(new_pos.x, new_pos.y, offset);
		
		// The line is 1.2 times the range, so it includes the main-tile bonus from max_distance.
		_line.set_scale(max_distance * 1.2f);
	}
	
	protected void _set_effects_on_targets(List<unit> targets)
	{
		targets = ( from b in targets
			where b.is_not_targetable == false
			select b ).ToList();
		
		if(can_hit_flying == false)
		{
			targets = ( from b in targets
			where b.is_flying == false
			select b ).ToList();
		}

		List<unit> already_affected = new List<unit>();
		
		foreach(unit a in targets)
		{
			// Units seen earlier in this sweep are skipped, so repeated collision reports damage a
			// unit only once.
			if(_affected_targets != null && _affected_targets.IndexOf(a) >= 0)
			{
				already_affected.Add(a);	
			}else{
				a.show_hit_effect(effect_hue, hit_effect);
				a.hit(stats.damage);
			}	
		}
		
		targets = targets.Except(already_affected).ToList();
		
		// The first batch of a sweep starts the list and plays the hit sound once.
		if(_affected_targets == null) {
			_affected_targets = targets;
			_play_hit_sound();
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
		if(_affected_targets != null && _affected_targets.Count > 0)
		{
			foreach(unit u in _affected_targets)
			{
				// Removes the effect each unit received from show_hit_effect during the sweep.
				u.hide_hit_effect();
			}
		}

		_affected_targets = null;
		
		_is_attack_ended = true;
	}
	
	protected Vector3 _flame_start()
	{
		// Aims at the target's position after middle_time_animation, turned 180 degrees, and
		// places the start on an ellipse of flame_radius around the tower offset by
		// flame_position.
		float angle =  ((_get_angle(_current_target.get_position_by_delta(middle_time_animation)) + 180.0f) * Mathf.Deg2Rad);
		return new Vector3( Mathf.Cos(angle) * flame_radius.x + flame_position.x + _transform.position.x,
							Mathf.Sin(angle) * flame_radius.y + flame_position.y + _transform.position.y,
		                            0);
	}

    public override void read_save_data(PFBinaryReader reader)
    {
        base.read_save_data(reader);
        _is_attack_ended = reader.ReadBoolean();
        _flame_sprite.LoadState(reader);
        int[] target_ids = reader.ReadIntArray();
        _affected_targets = game.instance.get_units().get_units_by_id(target_ids);        
        _line.read_save_data(reader);
    }

    public override void write_save_data(PFBinaryWriter writer)
    {
        // Fields follow the base data in the order read_save_data reads them: flag, flame state,
        // hit ids, line.
        base.write_save_data(writer);
        writer.Write(_is_attack_ended);        
        _flame_sprite.SaveState(writer);        
        if(_affected_targets != null && _affected_targets.Count > 0)
        {
            // Only ids are written; read_save_data resolves them through get_units_by_id.
            writer.Write((from a in _affected_targets select a.id).ToArray());
        }else{
            writer.Write(0);
        }
        _line.write_save_data(writer);
    }
}
