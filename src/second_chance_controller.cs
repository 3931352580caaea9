/*
 * Lets its unit be restored to full HP up to times_to_rewind times. trigger plays the sound and
 * effect, refills life, counts the use and returns true; it returns false once the uses run out.
 * The effect is hidden again when its animation completes. Only the animation state and the use
 * count are saved.
 */
using UnityEngine;

[RequireComponent(typeof(unit))]
[RequireComponent(typeof(AudioSource))]
public class second_chance_controller : MonoBehaviour, i_unit_component {
	
    public int times_to_rewind;
	public GameObject effect_animation;
	public Vector2 animation_offset;
	public AudioClip sound_effect;

	protected unit _target;

    protected int _times_rewinded;
	
    protected tk2dAnimatedSprite _animation_sprite;
	protected AudioSource _audio_player;
	
	void Awake()
	{
		_target = gameObject.GetComponent<unit>();
		
		effect_animation = (GameObject) Instantiate(effect_animation);
		_animation_sprite = effect_animation.GetComponent<tk2dAnimatedSprite>();
		effect_animation.transform.parent = _target.transform;
		effect_animation.transform.localPosition = new Vector3(animation_offset.x, animation_offset.y, -1);
		effect_animation.renderer.enabled = false;
		
		// Without an AudioSource, one is added and then Awake throws, so setup ends here.
		if (audio == null) {
			gameObject.AddComponent<AudioSource>();
			throw new MissingReferenceException ("No audio source component attached");
		}
	}
	
	protected void _on_animation_done(tk2dAnimatedSprite sprite, int clip_id)
	{
		Debug.Log("anim done");
		effect_animation.renderer.enabled = false;
	}

	public bool trigger() {
		
		// With times_to_rewind 2, the first two calls succeed and the third returns false.
		if (times_to_rewind > _times_rewinded) {
			audio.PlayOneShot(sound_effect);
			
			effect_animation.renderer.enabled = true;
			_animation_sprite.Play("sfx");
			_animation_sprite.animationCompleteDelegate += _on_animation_done;
			
			_target.life = _target.max_hp;
			
			_times_rewinded++;

			return true;
		}
		return false;
	}
	
	public void write_save_data(PFBinaryWriter writer)
	{
		_animation_sprite.SaveState(writer);
		
		writer.Write(_times_rewinded);
	}
	
	public void read_save_data(PFBinaryReader reader)
	{
		_animation_sprite.LoadState(reader);
		
		_times_rewinded = reader.ReadInt32();
	}
}
