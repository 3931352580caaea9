/*
 * Makes a walking unit take to the air once a hit drops it below fly_percent of its max HP. The
 * hit handler plays the jump animation and marks the unit flying, then schedules the switch to the
 * fly animation one second later on a Timer.
 */
using UnityEngine;

[RequireComponent(typeof(unit))]
class dorr_controller : MonoBehaviour {
	
	public float fly_percent;
	protected unit _target;
	protected Timer flyTimer;
	
	protected bool walking;

	// Use this for initialization
	void Awake () {
		_target = gameObject.GetComponent<unit>();
		
		// Plain assignment replaces any handler already set on the unit rather than adding to it.
		_target._on_hit_event = _on_hit_event_handler;
		
		flyTimer = new Timer();
		walking = true;
	}
	
	void Update ()
	{
		// Timer callbacks such as _on_ready_to_fly only fire from this per-frame update.
		flyTimer.Update();
	}
	
	private void _on_hit_event_handler()
	{
		float hp_percent = _target.life / _target.max_hp * 100;
		Debug.Log("HP LEFT: " + hp_percent);
		
		if(walking && hp_percent < fly_percent)
		{
			Debug.Log("JUMP");
			_target.animation_current = "jump";
			_target._handle_rotation(false,false);
			_target.is_flying = true;
			
			// Clearing walking makes the takeoff happen only on the first qualifying hit.
			walking = false;
			flyTimer.Add(1f,_on_ready_to_fly);
			
			Debug.Log(_target.is_flying);
		}
	}
	
	private void _on_ready_to_fly()
	{
		Debug.Log("FLY");
		Debug.Log(_target.is_flying);
		_target.animation_current = "fly";
		_target._handle_rotation(false,false);
	}
}
