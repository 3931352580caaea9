/*
 * A rotating building whose attack launches an orb at the current target and applies damage and a
 * hue effect when the orb reports hits. Each orb is kept in _orbs and wired to _on_enemy_hitted
 * and _cleanup, both when fired and when restored from a save; _cleanup drops the orb and hides
 * the hue on the last hit targets. Saves write the base data, the hit target ids, then each orb,
 * and loading reads them back in that order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class bfg : rotable_building
{
    protected List<bfg_orb> _orbs = new List<bfg_orb>();
    public Vector2 head_point;
    public Vector2 attacks_radius;
    public GameObject orb;
    /// <summary>
    /// Units last hit by an orb, whose hit effect is hidden when an orb is destroyed; saved by id.
    /// </summary>
    protected List<unit> _targets_to_hue_remove;
	
	protected override int _process_attack_prepare()
	{
		return base._process_attack_prepare();
	}
	
	protected override int _process_attack()
	{
        _play_animation(ANIMATION_ATTACK, _current_sprite_index);
        GameObject orbObject = _generate_orb();
        bfg_orb orb = orbObject.GetComponent<bfg_orb>();
        _orbs.Add(orb);
        orb.follow(_current_target);
        orb.on_enemy_hitted += _on_enemy_hitted;
        orb.on_before_destroy += _cleanup;
		_play_shot_sound();
		return ATTACK_COMPLETED;
	}

    protected void _cleanup(bfg_orb orb)
    {
        _orbs.Remove(orb);
        if (_targets_to_hue_remove != null && _targets_to_hue_remove.Count > 0)
        {
            foreach (unit u in _targets_to_hue_remove)
            {
                u.hide_hit_effect();
            }
        }
    }

    public override void write_save_data(PFBinaryWriter writer)
    {
        base.write_save_data(writer);
        // Writes the id array, or the int 0 when there are no targets; read_save_data reads this
        // slot with ReadIntArray.
        if (_targets_to_hue_remove != null && _targets_to_hue_remove.Count != 0)
        {
            int[] targets = _targets_to_hue_remove.Select(a => a.id).ToArray(); 
            writer.Write(targets);
        }
        else
        {
            writer.Write(0);
        }
        writer.Write(_orbs.Count);
        foreach (bfg_orb o in _orbs)
        {
            o.write_save_data(writer);
        }
    }

    public override void read_save_data(PFBinaryReader reader)
    {
        base.read_save_data(reader);
        int[] target_ids = reader.ReadIntArray();
        _targets_to_hue_remove = game.instance.get_units().get_units_by_id(target_ids);
        int orb_count = reader.ReadInt32();
        for (int i = 0; i < orb_count; i++)
        {
            // Restored orbs get the same handlers as fired ones but no follow call; their own
            // saved data restores their state.
            GameObject orbObj = (GameObject)GameObject.Instantiate(orb);
            bfg_orb bfg_orb = orbObj.GetComponent<bfg_orb>();
            _orbs.Add(bfg_orb);
            bfg_orb.read_save_data(reader);
            bfg_orb.on_before_destroy += _cleanup;
            bfg_orb.on_enemy_hitted += _on_enemy_hitted;
        }
    }
	
	protected void _on_enemy_hitted(List<unit> targets)
	{
		_play_hit_sound();
		// A lazy filter: untargetable units are skipped, and flying ones too when this building
		// cannot hit them.
		var affected = targets.Where(a => a.is_not_targetable == false);
		if(!can_hit_flying)
		{
			affected = affected.Where(a => a.is_flying == false);
		}
		foreach(unit t in affected)
		{
			t.hit(this.hit_strength);
            t.show_hit_effect(effect_hue);
		}
        // Re-runs the filter after the hits, keeping units still targetable, for _cleanup to
        // reset.
        _targets_to_hue_remove = affected.Where(a => !a.is_not_targetable).ToList();
	}
	
	protected GameObject _generate_orb()
	{
		GameObject orbObject = (GameObject)GameObject.Instantiate(this.orb);
		orbObject.transform.parent = game.instance.transform;
		orbObject.transform.position = _calculate_orb_start();
		// Angles from 0 to 180 inclusive put the orb one unit above the building's z, any other
		// angle one unit below; at 90 it gets z + 1.
		float z_pos = _current_angle >= 0f && _current_angle <= 180f ? _transform.position.z+1 : _transform.position.z - 1;
		orbObject.transform.position = new Vector3(orbObject.transform.position.x, orbObject.transform.position.y, z_pos);
		return orbObject;
	}
	
	protected Vector3 _calculate_orb_start()
	{
		// Adds 180 degrees to the angle toward the target's predicted position and converts to
		// radians; the start lies on an ellipse with radii attacks_radius around head_point,
		// offset from the building.
		float angle = (_get_angle(_current_target.get_position_by_delta(this.rotation_speed)) + 180) * Mathf.Deg2Rad;
		// With attacks_radius (2, 1) and a final angle of 180 degrees the offset is (-2, 0), added
		// to head_point and the building position.
		return new Vector3(Mathf.Cos(angle)*attacks_radius.x + head_point.x + _transform.position.x, Mathf.Sin(angle)*attacks_radius.y + head_point.y + _transform.position.y, 0f);
	}
}
