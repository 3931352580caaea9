using UnityEngine;

/// <summary>
/// Poison cloud that plays start, loop and end clips and damages ground units within radius every
/// damage_period.
/// </summary>
public class damage_cloud_item : MonoBehaviour, i_unit_component {
	
	private const int animation_start_id = 0;
	private const int animation_loop_id = 1;
	private const int animation_end_id = 2;
	
	protected int _id;
	
	protected float _duration;
	protected float _damage;
	protected float _damage_period;
	protected float _radius;
	
	protected tk2dAnimatedSprite _animation_sprite;
	protected float _delta_duration;
	protected float _last_damage_time;
	
	void Awake()
	{
		_animation_sprite = GetComponent<tk2dAnimatedSprite>();
		_animation_sprite.animationCompleteDelegate += _animation_complete;
		
		_animation_sprite.Play("cloud_start");
	}
	
	public void load(int id, float duration, float damage, float damage_period, float radius)
	{
		this._id = id;
		
		this._duration = duration;
		this._damage = damage;
		this._damage_period = damage_period;
		this._radius = radius;
	}
	
	protected void _animation_complete(tk2dAnimatedSprite sprite, int clip_id)
	{
		if (clip_id == animation_start_id) {
			_animation_sprite.Play("cloud");
		} else
		if (clip_id == animation_end_id) {
			// Hiding the renderer is what stops Update from ticking; it marks the cloud as
			// finished, so the units it still holds are untagged here for other clouds to claim.
			renderer.enabled = false;
			foreach (Transform item in game.instance.get_units().transform) {
				unit target = item.gameObject.GetComponent<unit>();
				if (target.cloud_id == _id) {
					target.cloud_id = -1;
				}
			}
		}
	}
	
	void Update()
	{
		if (!renderer.enabled) {
			// dirty. need some event from animation cloud end not from renderer.enabled = false
			return;
		}
		
		_delta_duration += Time.deltaTime;
		if (_delta_duration > _duration) {
			_animation_sprite.Stop();
			_animation_sprite.Play("cloud_end");
			
			// Timer reset so cloud_end is started only once rather than every frame while it
			// plays.
			_delta_duration = 0;
			return;
		}
		
		_last_damage_time += Time.deltaTime;
		if (_last_damage_time > _damage_period) {
			_set_damage();
			_last_damage_time = 0;
		}
	}
	
	protected void _set_damage()
	{
		Vector2 poison_position = transform.position;
		
		foreach (Transform item in game.instance.get_units().transform) {
			unit target = item.gameObject.GetComponent<unit>();
			
			// Flying and untargetable units are skipped and keep any cloud_id they had.
			if (target.is_not_targetable || target.is_flying) {
				continue;
			}
			
			if (Vector2.Distance(item.position, poison_position) < _radius) {
				// A unit is tagged by the first cloud that reaches it and untagged when it leaves
				// that same cloud or that cloud ends.
				if (target.cloud_id == -1) {
					target.cloud_id = _id;
				}
				target.cloud_hit(_damage, _id);
			} else {
				if (target.cloud_id == _id) {
					target.cloud_id = -1;
				}
			}
		}
	}
	
	/// <summary>
	/// Field order must match read_save_data exactly.
	/// </summary>
	public void write_save_data(PFBinaryWriter writer)
	{
		_animation_sprite.SaveState(writer);
		
		writer.Write(_id);
		writer.Write(_duration);
		writer.Write(_damage);
		writer.Write(_damage_period);
		writer.Write(_radius);
		writer.Write(_delta_duration);
		writer.Write(_last_damage_time);
		
		// World position is saved because clouds are not parented to units.
		writer.Write(transform.position);
	}
	
	public void read_save_data(PFBinaryReader reader)
	{
		_animation_sprite.LoadState(reader);
		
		_id = reader.ReadInt32();
		_duration = reader.ReadSingle();
		_damage = reader.ReadSingle();
		_damage_period = reader.ReadSingle();
		_radius = reader.ReadSingle();
		_delta_duration = reader.ReadSingle();
		_last_damage_time = reader.ReadSingle();
		
		transform.position = reader.ReadVector3();
	}
}
