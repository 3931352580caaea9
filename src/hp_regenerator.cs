/*
 * Regenerates its unit's life over time and shows the effect while it does. An effect sprite is
 * parented to the unit and, while the unit is targetable and below max HP, its sprite colour
 * pulses between white and tween_to. Life rises by regen_amount for each regen_timeout that
 * passes. At full HP or when the unit is untargetable, the effect and colour are reset once and
 * regeneration pauses. The save methods store the timers, flags and effect visibility in a fixed
 * order.
 */
using UnityEngine;

[RequireComponent(typeof(unit))]
public class hp_regenerator : MonoBehaviour, i_unit_component {
	
	public float regen_timeout = 1.0f;
	public float regen_amount = 1.0f;
	public Color tween_to;
	public float tween_speed;

	public GameObject animation_effect;
	public Vector2 animation_offset;
	public AudioClip sound_effect;

	protected unit _target;
	protected float _time_since_last_regen;
	protected tk2dAnimatedSprite _animation_sprite;
	protected bool _is_was_dead;
	protected float _tween_delta;
	protected bool _is_was_max_hp;

	protected bool _is_tweening_to = true;
	
	void Awake()
	{
		_target = gameObject.GetComponent<unit>();
		// The prefab reference is replaced by its clone, placed at animation_offset under the unit
		// with z -1.
		animation_effect = (GameObject) Instantiate(animation_effect);
		_animation_sprite = animation_effect.GetComponent<tk2dAnimatedSprite>();
		animation_effect.transform.parent = _target.transform;
		animation_effect.transform.localPosition = new Vector3(animation_offset.x, animation_offset.y, -1);
		
		_animation_sprite.Play("sfx");
	}
	
	void Update ()
	{
		// _is_was_max_hp makes the reset run once per stay at full HP; it clears only when the
		// unit is below max and targetable again.
		if (_target.is_max_hp) {
			if (!_is_was_max_hp) {
				_is_was_max_hp = true;
				animation_effect.renderer.enabled = false;
				_target.sprite.color = Color.white;
				_tween_delta = 0.0f;
				_time_since_last_regen = 0.0f;
			}
			return;
		}
		if (_target.is_not_targetable) {
			// Once _is_was_dead is set, later untargetable frames fall through and do nothing.
			if (!_is_was_dead) {
				_is_was_dead = true;
				animation_effect.renderer.enabled = false;
				_target.sprite.color = Color.white;
				return;
			}
		} else {
			animation_effect.renderer.enabled = true;
			
			_is_was_max_hp = false;
			_is_was_dead = false;
			
			// While another hue is applied, the pulse is paused but regeneration still runs.
			if (_target.is_under_hue == false) {
				_tween_delta += Time.deltaTime * tween_speed;
				
				// Subtracting one keeps the overshoot, so 1.2 becomes 0.2, and flipping the
				// direction makes the colour go white to tween_to and back.
				if (_tween_delta>1.0f){
					_tween_delta--;
					_is_tweening_to = !_is_tweening_to;
				}
				
				if (_is_tweening_to) {
					_target.sprite.color = Color.Lerp(Color.white, tween_to, _tween_delta);
				} else {
					_target.sprite.color = Color.Lerp(tween_to, Color.white, _tween_delta);
				}
			}
			
			_time_since_last_regen += Time.deltaTime;
			// The loop pays out every whole timeout that has elapsed: with timeout 1, a 2.5 s
			// frame adds regen_amount twice and keeps 0.5.
			while (_time_since_last_regen >=regen_timeout){
				_target.life += regen_amount;
				_time_since_last_regen -= regen_timeout;
			}
		}
	}
	
	/// <summary>
	/// The field order here must match read_save_data exactly.
	/// </summary>
	public void write_save_data(PFBinaryWriter writer)
	{
		writer.Write(animation_effect.renderer.enabled);
		writer.Write(_time_since_last_regen);
		writer.Write(_is_was_dead);
		writer.Write(_tween_delta);
		writer.Write(_is_tweening_to);
		writer.Write(_is_was_max_hp);
	}
	
	public void read_save_data(PFBinaryReader reader)
	{
		animation_effect.renderer.enabled = reader.ReadBoolean();
		_time_since_last_regen = reader.ReadSingle();
		_is_was_dead = reader.ReadBoolean();
		_tween_delta = reader.ReadSingle();
		_is_tweening_to = reader.ReadBoolean();
		_is_was_max_hp = reader.ReadBoolean();
	}
}
