/*
 * Puts a regenerating shield on its unit that absorbs damage. take_damage subtracts each hit from
 * the shield and returns the part that passes through. When the shield breaks, it hides the
 * effect, plays the sound and lets Update rebuild it after shield_regeneration_time. A slider bar
 * parented to the unit shows the remaining capacity and fades through its TweenAlpha, whose finish
 * handler deactivates the bar.
 */
using UnityEngine;
using PFExtensions;

[RequireComponent(typeof(unit))]
[RequireComponent(typeof(AudioSource))]
public class shield_controller : MonoBehaviour, i_unit_component {
	
	public float shield_capacity = 300;
	public float current_shield_capacity;
 
	public float shield_regeneration_time = 3.0f;
	public bool is_shield_activated_on_start = true;
	
	public GameObject shield_bar;
	public GameObject effect_animation;
	public Vector2 animation_offset;
	public AudioClip sound_effect;
	
	
	protected unit _target;
	
	protected float _time_since_shield_destroy;
	protected bool _is_under_shield;
	
	protected UISlider _shiled_bar_com;
	protected TweenAlpha _shield_bar_tweener;
	
	protected tk2dAnimatedSprite _animation_sprite;
	protected AudioSource _audio_player;
	
	void Awake()
	{
		_target = gameObject.GetComponent<unit>();
		
		shield_bar = (GameObject) Instantiate(shield_bar);
		shield_bar.transform.parent = _target.transform;
		
		_shiled_bar_com = shield_bar.GetComponent<UISlider>();
		_shield_bar_tweener = shield_bar.GetComponent<TweenAlpha>();
		
		_shield_bar_tweener.onFinished += _on_shield_bar_hided;
		
		NGUITools.SetActive(shield_bar, false);		
		
		effect_animation = (GameObject) Instantiate(effect_animation);
		_animation_sprite = effect_animation.GetComponent<tk2dAnimatedSprite>();
		effect_animation.transform.parent = _target.transform;
		effect_animation.transform.localPosition = new Vector3(animation_offset.x, animation_offset.y, -1);
		
		if (is_shield_activated_on_start) {
			_animation_sprite.Play("sfx");
		} else {
			effect_animation.renderer.enabled = false;
		}
		
		_target.fit_bar(shield_bar, 6);
		
		// The shield starts up or down depending on is_shield_activated_on_start, but it always
		// starts at full capacity.
		_is_under_shield = is_shield_activated_on_start;
		
		current_shield_capacity = shield_capacity;
		
		_audio_player = GetComponent<AudioSource>();
	}
	
	protected void _update_shieldbar(bool is_show)
	{
		// The division chain reduces to capacity / shield_capacity: 75 of 300 gives 0.25.
		_shiled_bar_com.sliderValue = current_shield_capacity / (shield_capacity / 100f) / 100f;
		
		// A broken shield always shows the bar, even when is_show is false.
		if (current_shield_capacity > 0) {
			NGUITools.SetActive(shield_bar, is_show);
		} else {
			NGUITools.SetActive(shield_bar, true);
		}

		_target.trigget_healthbar(is_show);
		
		// Restarting the alpha tween on every update makes the bar fade out again, and
		// _on_shield_bar_hided then deactivates it.
		_shield_bar_tweener.Reset();
		_shield_bar_tweener.Play(true);
	}
	
	protected void _on_shield_bar_hided(UITweener shield_bar_tweener)
	{
		NGUITools.SetActive(shield_bar_tweener.gameObject, false);
	}
	
	void Update()
	{
		// The unit check stops regeneration once the unit object has been destroyed.
		if (!_is_under_shield && _target) {
			_time_since_shield_destroy += Time.deltaTime;
			if (_time_since_shield_destroy > shield_regeneration_time) {
				_generate_shield();
			}
		}
	}
	
	public float take_damage(float value)
	{
		if (!_is_under_shield) {
			// With no shield, the whole hit passes through unchanged.
			return value;
		}

		current_shield_capacity -= value;
		
		_update_shieldbar(current_shield_capacity > 0);
		
		if (current_shield_capacity <= 0) {
			effect_animation.renderer.enabled = false;
			
			_is_under_shield = false;
			
			if (main.instance.stats.IsSoundEnabled)
			{
				_audio_player.PlaySFX(sound_effect);
			}
			
			// The overflow passes through: with 50 left, a 120 hit leaves -70, so 70 reaches the
			// unit; at exactly 0 nothing passes.
			return Mathf.Abs(current_shield_capacity);
		}
		
		return 0;
	}
	
	protected void _generate_shield()
	{
		current_shield_capacity = shield_capacity;
		_is_under_shield = true;
		_time_since_shield_destroy = 0;
		
		effect_animation.renderer.enabled = true;
		_animation_sprite.Play("sfx");
	}
	
	public void write_save_data(PFBinaryWriter writer)
	{
		_animation_sprite.SaveState(writer);
		
		writer.Write(current_shield_capacity);
		writer.Write(_time_since_shield_destroy);
		writer.Write(_is_under_shield);
	}
	
	public void read_save_data(PFBinaryReader reader)
	{
		_animation_sprite.LoadState(reader);
		
		current_shield_capacity = reader.ReadSingle();
		_time_since_shield_destroy = reader.ReadSingle();
		_is_under_shield = reader.ReadBoolean();
		// Effect visibility is not stored; it is rebuilt from the shield flag.
		effect_animation.renderer.enabled = _is_under_shield;
	}
}
