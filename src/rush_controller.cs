/*
 * Speeds up its unit when it takes damage. The damage handler subscribed in Awake plays the effect
 * and sound and applies speed_up_amount. When fading is on, Update removes the boost after
 * speed_up_length seconds. With limit_speed_ups_to_one set, only the first boost ever happens. The
 * save methods keep the effect animation and boost state, so a loaded game resumes mid-boost.
 */
using UnityEngine;

[RequireComponent(typeof(unit))]
[RequireComponent(typeof(AudioSource))]
public class rush_controller : MonoBehaviour, i_unit_component {

	public float speed_up_amount = 10;
	public float speed_up_length;
	public bool is_speed_up_fade = true;

	public GameObject effect_animation;
	public Vector2 animation_offset;
	public AudioClip effect_sound;
	public bool limit_speed_ups_to_one = true;

	protected unit _target;
	
	protected bool _is_under_speed_up;
	protected float _time_since_speedup_start;
	
	protected tk2dAnimatedSprite _animation_sprite;
	protected AudioSource _audio_player;
	protected int _times_speeduped;
	
	// Use this for initialization
	void Awake ()
	{
		_target = gameObject.GetComponent<unit>();
		_target.on_damage_recieved += _on_target_hit;
		
		effect_animation = (GameObject) Instantiate(effect_animation);
		_animation_sprite = effect_animation.GetComponent<tk2dAnimatedSprite>();
		effect_animation.transform.parent = _target.transform;
		effect_animation.renderer.enabled = false;
		effect_animation.transform.localPosition = new Vector3(animation_offset.x, animation_offset.y, 1);
		_audio_player = GetComponent<AudioSource>();
	}
	
	public bool is_under_speedup {
		get { return _is_under_speed_up; }
	}
	
	protected void _on_target_hit(float damage)
	{
		// Hits during an active boost are ignored, so boosts never stack and the timer is not
		// restarted.
		if (!_is_under_speed_up) {
			// _times_speeduped counts boosts; once it reaches 1 with the limit set, further hits
			// do nothing.
			if (_times_speeduped == 1 && limit_speed_ups_to_one) {
				return;
			}
			if (main.instance.stats.IsSoundEnabled)
			{
				_audio_player.PlayOneShot(effect_sound);
			}
			
			_times_speeduped++;
			
			Debug.Log("target hitted. rush activated");
			effect_animation.renderer.enabled = true;
			
			_animation_sprite.Play("sfx");
			
			_is_under_speed_up = true;
			_target.speed_up(speed_up_amount);
		}
	}
	
	void Update ()
	{
		// With fading off, a boost once applied is never removed here.
		if (!is_speed_up_fade) {
			return;
		}
		if (_is_under_speed_up) {
			_time_since_speedup_start += Time.deltaTime;
			// With speed_up_length 2, the boost ends in the first frame where accumulated time
			// exceeds 2.
			if (_time_since_speedup_start > speed_up_length) {
				
				// While a skill freezes the unit, the speed and flags are left as they are, so
				// removal is retried each frame until the freeze ends; the effect is hidden in
				// either case.
				if (!_target.is_freezed_by_skill) {
					_target.remove_speed_up(speed_up_amount);
					
					_time_since_speedup_start = 0;
					_is_under_speed_up = false;
				}
				
				Debug.Log("speed up ended");
				_animation_sprite.renderer.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// The write order must match read_save_data.
	/// </summary>
	public void write_save_data(PFBinaryWriter writer)
	{
		_animation_sprite.SaveState(writer);
		
		writer.Write(effect_animation.renderer.enabled);
		writer.Write(_is_under_speed_up);
		writer.Write(_time_since_speedup_start);
		writer.Write(_times_speeduped);
	}
	
	public void read_save_data(PFBinaryReader reader)
	{
		_animation_sprite.LoadState(reader);
		effect_animation.renderer.enabled = reader.ReadBoolean();
		_is_under_speed_up = reader.ReadBoolean();
		_time_since_speedup_start = reader.ReadSingle();
		_times_speeduped = reader.ReadInt32();
	}
}
