/*
 * Runs each tower through a per-frame state machine. Idle counts time and then searches. A found
 * target leads to preparing and then to attacking, while upgrading fills a progress bar until a
 * timer fires. Subclasses supply target search, validity, preparation and attack, and report
 * progress with the SEARCH_, PREPARING_ and ATTACK_ codes. Awake caches the sprite and transform,
 * runs _child_awake, clones the progress bar and loads stats by object name; OnEnable starts the
 * build of grade 1 towers. An upgrade spawns the next-grade prefab, hands it to
 * on_building_upgrade_complete and destroys the current tower.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using PFExtensions;

/// <summary>
/// Class that implement any building in game.
/// It also has a state machine.
/// </summary>
[RequireComponent (typeof (AudioSource))]
public abstract class building : MonoBehaviour
{
	// Defines for state machine
	// Building states
	protected const int STATE_IDLE            = 0;
	/// <summary>
	/// Values of state. After a state change, Update often calls itself at once, so several
	/// transitions can happen in a single frame.
	/// </summary>
	protected const int STATE_SEARCHING       = 1;
	protected const int STATE_ATTACK_PREPARING = 2;
	protected const int STATE_ATTACK          = 3;
	protected const int STATE_UPGRADING       = 4;
	
	// Search states
	protected const int SEARCH_FOUNDED        = 0;
	protected const int SEARCH_NOT_FOUNDED    = 1;
	
	// Preparing states
	protected const int PREPARING_COMPLETED   = 0;
	protected const int PREPARING_PENDING     = 1;
	
	// Attack states
	protected const int ATTACK_COMPLETED      = 0;
	protected const int ATTACK_PENDING        = 1;
	
	// Animations
	protected const string ANIMATION_STAY     = "stay";
	protected const string ANIMATION_ATTACK   = "attack";

	public float animation_angle        = 15.0f;
	/// <summary>
	/// Seconds spent idle between target searches.
	/// </summary>
	public float unit_check_timeout     = 1.0f;
	
	public delegate void building_upgrade_delegate(building new_building, Vector2 tile_pos);
	
	public Vector2  range_center;
	public Color    effect_hue;
	public string   next_grade          = string.Empty;
	
	/// <summary>
	/// Seconds counted toward the next shot. Awake seeds it with attack_timeout, so the first frame
	/// in STATE_ATTACK fires without waiting.
	/// </summary>
	protected float _check_attack_time  = 5.0f;
	protected int   state               = 0;
	
	public  GameObject                    upgrade_progressbar      = null;
	public  building_upgrade_delegate     on_building_upgrade_complete;
	
	public float upgrade_time {
		get { return this.stats.upgrade_time; }
	}
	
	public bool can_hit_flying {
		get { return this.stats.can_hit_flying; }
	}
	
	public float max_distance {
		get {
			float radius = this.stats.radius;
			
			level lvl = game.instance.get_level();
			
			// Towers on the level's main build tile get a percentage bonus: radius 200 with a
			// bonus of 25 gives 200 + 2 * 25 = 250.
			if( this.tile_pos == lvl.main_build_tile_pos ) {
				return radius + (radius / 100.0f) * lvl.main_build_tile_radius_bonus;
			} else {
				return radius;
			}
		}
	}

	public int targets_count {
		get { return this.stats.targets_count; }
	}
	
	public float middle_time_animation;
	
	/// <summary>
	/// Specified building info.
	/// </summary>
	[NonSerialized]
	public tower_struct stats;

	/// <summary>
	/// The attack sound.
	/// </summary>
	public AudioClip hit_sound;
	public AudioClip shot_sound;
	
	// Cach transform and sprite
	protected Transform                 _transform               = null;
	protected tk2dAnimatedSprite        _sprite                  = null;
	
	/// <summary>
	/// Current check period time.
	/// </summary>
	protected float                     _check_target_time       = 0.0f;

	protected Vector2                   _tile_pos;
	protected UISlider                  _progressbar_com;
	protected float                     _time_since_upgrade_start;
	protected float                     _progress_bar_target;
	protected bool                      _is_builded;
	protected bool                      _is_under_buff            = false;
	
	protected speedup_buff_struct       _speedup_buff;
	protected float                     _buff_tween_delta         = 0.0f;
	protected bool                      _is_buff_tweening_to      = false;
	protected int                       _current_sprite_index     = 1;

	protected AudioSource				_audio_player;
	
	public speedup_buff_struct speedup_buf {
		get {
		    // Fetched once on first access and cached afterwards.
		    if(_speedup_buff == null)
			{
                _speedup_buff = (speedup_buff_struct)main.instance.get_buff(base_buff_struct.buff_types.towers_speedup);
			}

			return _speedup_buff;
		}
	}

	public float hit_strength {
		get {
			return this.stats.damage;
		}
	}
	
	public float attack_timeout {
		get {
			if(!_is_under_buff)
			{
			    return stats.attack_timeout;
			}

			float original_attack_timeout = stats.attack_timeout;			
			// The buff shortens the interval: a 1.0 s timeout with a 50 percent effect gives 1.0 /
			// 1.5, about 0.67 s.
			float modifier = (100 + speedup_buf.effect_in_percents) / 100.0f;
			
			return original_attack_timeout / modifier;
		}
	}
	
	public bool is_under_buff {
		get {
			return _is_under_buff;
		}
		set {
			// Any assignment, on or off, resets the tint to white and restarts the pulse from the
			// start.
			_sprite.color				= Color.white;				
			_is_buff_tweening_to		= false;
			_buff_tween_delta			= 0.0f;
			_is_under_buff				= value;
		}
	}
	
	public int buy_price {
		get { return stats.buy_price; }
	}
	
	public int sell_price {
		get { return stats.sell_price; }
	}
	
	private void Awake()
	{
		_transform	= this.gameObject.transform;
		_sprite		= GetComponent<tk2dAnimatedSprite>();
	
		// Subclass setup runs before stats are loaded below, so stats are still unset inside
		// _child_awake.
		_child_awake();
		
		this.upgrade_progressbar = (GameObject)Instantiate(this.upgrade_progressbar);
		Destroy(this.upgrade_progressbar.GetComponent<UITweener>());
		
		_progressbar_com = this.upgrade_progressbar.GetComponent<UISlider>();

		this.upgrade_progressbar.transform.parent = _transform;
		_fit_progressbar();
		
		// Stats are looked up by this object's name and must be loaded before attack_timeout is
		// read on the next line.
		this.stats = main.instance.get_tower_info(this.name);

		_check_attack_time = this.attack_timeout;
		
		_audio_player	= GetComponent<AudioSource>();

		
		NGUITools.SetActive(upgrade_progressbar, false);
	}

	private void OnEnable()
	{
		// Grade 1 towers that are not yet built start their build timer here; every other case
		// counts as already built.
		if(game.instance.get_grade(this.name) == 1 && !_is_builded)
		{
			_build_tower();
		}else{
			_is_builded = true;
		}
	}

	public virtual void write_save_data(PFBinaryWriter writer)
	{
		// Cuts the name at the first '(' to drop the suffix that Unity adds to clones.
		// read_save_data does not read this string: buildings.load_save_data reads it first to
		// choose the prefab.
		var clear_name = name.Remove(name.IndexOf('('));
		writer.Write(clear_name);
		writer.Write(state);
		writer.Write(_check_target_time);
		writer.Write(_check_attack_time);
		writer.Write(_tile_pos);
		writer.Write(_current_sprite_index);
		writer.Write(_time_since_upgrade_start);
		writer.Write(_progress_bar_target);
		writer.Write(_is_builded);
		writer.Write(_is_under_buff);
		writer.Write(_buff_tween_delta);
		writer.Write(_is_buff_tweening_to);
		writer.Write(_sprite.color);
		writer.Write(_sprite.clipId);
		writer.Write(_sprite.ClipTimeSeconds);
		writer.Write(_transform.position);
	}

	public virtual void read_save_data(PFBinaryReader reader)
	{
		state = reader.ReadInt32();
		_check_target_time = reader.ReadSingle();
		_check_attack_time = reader.ReadSingle();
		_tile_pos = reader.ReadVector2();
		// Registers the tower in the level's buildings under its saved tile as soon as the tile is
		// known.
		game.instance.get_level().buildings.Add(_tile_pos, gameObject);
		_current_sprite_index = reader.ReadInt32();
		_time_since_upgrade_start = reader.ReadSingle();
		_progress_bar_target = reader.ReadSingle();
		_is_builded = reader.ReadBoolean();
		_is_under_buff = reader.ReadBoolean();
		_buff_tween_delta = reader.ReadSingle();
		_is_buff_tweening_to = reader.ReadBoolean();
		_sprite.color = reader.ReadColor();
		int clipId = reader.ReadInt32();
		float clipTime = reader.ReadSingle();
		_sprite.Play(clipId, clipTime);
		transform.position = reader.ReadVector3();
		// A tower saved mid-upgrade finishes it after the time it had left.
		if(is_upgrading && _is_builded)
		{
			// Delegates are not saved, so the level's handler is attached again before the
			// remaining timer is scheduled.
			on_building_upgrade_complete += game.instance.get_level()._on_building_upgrade_complete;
			NGUITools.SetActive(upgrade_progressbar, true);
			// Schedules only the time left: a 10 s target with 4 s elapsed gives 6 s.
			main.get_timer().Add(_progress_bar_target - _time_since_upgrade_start, _on_upgrade_complete);
		}
	}
	protected void _build_tower()
	{
		NGUITools.SetActive(upgrade_progressbar, true);

		// The build length also serves as the progress bar's full value.
		_progress_bar_target = this.upgrade_time;
		
		this.state = STATE_UPGRADING;
		
		// The timer ends the build, not Update; Update only advances the bar in the meantime.
		main.get_timer().Add(this.upgrade_time, _on_build_complete);
	}
	
	protected void _on_build_complete()
	{
		_is_builded = true;

		if(upgrade_progressbar != null && upgrade_progressbar.transform != null)
		{
		  NGUITools.SetActive(upgrade_progressbar, false);
		}
		
		// Resets elapsed time so the next upgrade's bar starts from zero.
		_time_since_upgrade_start = 0;
		
		this.state = STATE_IDLE;
	}
	
	protected void _fit_progressbar()
	{
		Bounds spriteBounds = _sprite.GetBounds();

		float bar_size = game.instance.towers_progress_bar_size;

		_progressbar_com.ForceUpdate();
		
		Transform bg = this.upgrade_progressbar.transform.Find("Background");
		Transform fg = this.upgrade_progressbar.transform.Find("Foreground");
		
		bg.localScale = new Vector3(bar_size, bg.localScale.y, 1);
        fg.localScale = new Vector3(bar_size - 4, fg.localScale.y, 1);
		
		
		// Centres the bar horizontally over the tower at the sprite's height, one z unit below the
		// units holder.
		this.upgrade_progressbar.transform.localPosition = new Vector3(-bar_size/2, spriteBounds.size.y, game.instance.units_holder.transform.position.z - 1);
	}

	protected void _update_progressbar()
	{
		_time_since_upgrade_start += Time.deltaTime;
		
		// Fraction elapsed: 3 s of a 12 s target gives (3 / 0.12) / 100 = 0.25.
		_progressbar_com.sliderValue = (_time_since_upgrade_start / (_progress_bar_target / 100.0f)) / 100.0f;
	}

	/// <summary>
    ///   Override standard Start function.
	/// </summary>
	public virtual void Start()
	{
		this._play_animation(ANIMATION_STAY, _current_sprite_index);
		
		this._child_start();
	}
	
	/// <summary>
	///   Override standard Update function.
	/// </summary>
	private void Update()
	{
		
		if(is_under_buff) {
			
			// The delta runs from 0 to 1 at tween_time per second and then resets while the
			// direction flips, so the tint pulses between white and the buff colour.
			_buff_tween_delta += Time.deltaTime * speedup_buf.tween_time;
			
			if(_buff_tween_delta > 1)
			{
				_buff_tween_delta = 0;
				_is_buff_tweening_to = !_is_buff_tweening_to;				
			}
			
			if(_is_buff_tweening_to) {
				// Reading _speedup_buff directly works because the speedup_buf call above has
				// already filled it.
				_sprite.color = Color.Lerp(Color.white, _speedup_buff.tween_to, _buff_tween_delta);
			}
			else {				
				_sprite.color = Color.Lerp(_speedup_buff.tween_to, Color.white, _buff_tween_delta);				
			}
		}						
		
		switch(state)
		{
			// Building makes upgrade
			case STATE_UPGRADING: {
				this._play_animation(ANIMATION_STAY, _current_sprite_index);
				this._update_progressbar();
				break;
			}
			// Building in idle mode
			case STATE_IDLE: {
				_check_target_time += Time.deltaTime;
				
				// Returning here skips _child_update, so subclasses get no update on frames spent
				// counting in idle.
				if(_check_target_time < this.unit_check_timeout) {
					this._on_idle_state();
					return;
				}
				else {
					// Set to searching mode (check for targets in range)
					this.state = STATE_SEARCHING;
					_check_target_time = 0.0f;
					// Recursing lets the search run in this same frame rather than the next one.
					Update();
					break;
				}
			}
			// Building in searching mode
			case STATE_SEARCHING: {
				switch(_process_target_search()){
					case SEARCH_FOUNDED:
						this.state = STATE_ATTACK_PREPARING;
						this._on_idle_state_end();
						Update();
						break;
					case SEARCH_NOT_FOUNDED:
						this.state = STATE_IDLE;
						break;
				}
				break;
			}
			// Building prepare for attack
			case STATE_ATTACK_PREPARING: {
				// A lost target sends the tower back to idle, and the immediate Update counts this
				// frame's idle time once more.
				if(!this._is_target_valid()) {
					this.state = STATE_IDLE;
					_process_target_lose();
					Update();
					break;
				}
				
				switch(this._process_attack_prepare()) {
					case PREPARING_PENDING:
						break;
					case PREPARING_COMPLETED:
						this.state = STATE_ATTACK;
						Update();
						break;
				}
				
				break;
			}
			// Building in attack mode
			case STATE_ATTACK: {
				// Check for target validity
				if(!this._is_target_valid()) {
					this.state = STATE_IDLE;
					_process_target_lose();
					Update();
					break;
				}
				
				_check_attack_time += Time.deltaTime;
				
				// Between shots, preparation keeps running and the method returns early, again
				// skipping _child_update.
				if(_check_attack_time < this.attack_timeout) {
					this._process_attack_prepare();
					return;
				}
				else {
					switch(this._process_attack()) {
						case ATTACK_COMPLETED:
							
							// Subtracting instead of zeroing carries any overshoot forward: a 1.0
							// s timeout with 1.02 s accumulated leaves 0.02 s.
							_check_attack_time -= this.attack_timeout;
							
							// Check if target still in range
							this.state = STATE_SEARCHING;
							Update();
							break;
						// Wait until animation completed
						case ATTACK_PENDING:
							// The accumulated time stays above the timeout, so _process_attack is
							// called again every frame until it reports completion.
							break;
					}
				}
				break;
			}
		}
		
		this._child_update();
	}
	
	protected virtual void _process_target_lose()
	{
	}
	
	protected Vector2 _get_head_point()
	{
		return this.range_center;
	}

	protected virtual void _on_idle_state() {}
	protected virtual void _on_idle_state_end() {}

	protected abstract bool _is_target_valid();
	
	protected abstract int _process_attack();
	protected abstract int _process_target_search();
	protected abstract int _process_attack_prepare();
	

	//----------------------------------------
	//   Functions for child objects
	//----------------------------------------

	/// <summary>
	/// Common variable
	/// </summary>
	public Vector2 tower_central_point { get { return _get_head_point(); } }

	/// <summary>
	///   Override when you need custom Awake function.
	/// </summary>
	protected virtual void _child_awake() {}
	
	/// <summary>
	///   Override when you need custom Start function.
	/// </summary>
	protected virtual void _child_start() {}
	
	/// <summary>
	///   Override when you need custom Update function.
	/// </summary>
	protected virtual void _child_update() {}
	
	/// <summary>
	///   Play animation.
	/// </summary>
	/// <param name='name'>
	///   Animation name.
	/// </param>
	protected void _play_animation(string name)
	{
		_sprite.Play(name);
	}

	protected virtual void _play_shot_sound()
	{
		if(shot_sound != null)
		{
			_audio_player.PlaySFX(shot_sound);
		}
	}
	
	protected virtual void _play_hit_sound()
	{
		if(hit_sound != null)
		{
			_audio_player.PlaySFX(hit_sound);
		}
	}
	
	/// <summary>
	///   Play animation.
	/// </summary>
	/// <param name='name'>
	///   Animation name.
	/// </param>
	/// <param name='index'>
    /// Animation index after it's name.
	/// </param>
	protected void _play_animation(string name, int index)
	{
		// "{0:00}" pads the index to two digits, so index 3 gives "03".
		_play_animation(name + string.Format ("{0:00}", index));
	}
	
	/// <summary>
	///   Returns true when this.animation is playing attack animation.
	/// </summary>
	/// <value>
	///   true - when attack animation is playing.
	/// </value>
	protected bool _is_attack_anim_playing
	{
		get { return string_ex.extract_letters(_sprite.CurrentClip.name) == ANIMATION_ATTACK; }
	}
	
	/// <summary>
	///   Returns true when this.animation is playing stay animation.
	/// </summary>
	/// <value>
	///   true - when stay animation is playing.
	/// </value>
	protected bool _is_stay_anim_playing
	{
		get { return string_ex.extract_letters(_sprite.CurrentClip.name) == ANIMATION_STAY; }
	}

	public void upgrade()
	{
		NGUITools.SetActive(upgrade_progressbar, true);

		this.state = STATE_UPGRADING;
		
		// Both the bar and the timer use the next grade's upgrade time, not this tower's.
		_progress_bar_target = main.instance.get_tower_info(this.next_grade).upgrade_time;
		
		main.get_timer().Add(_progress_bar_target, _on_upgrade_complete);

		if(this.is_under_buff) {
			// Clearing the buff through the property also resets the tint to white.
			this.is_under_buff = false;
		}
	}

	protected void _on_upgrade_complete()
	{
		// Unity's overloaded == is true for a destroyed object, so a timer that fires after the
		// tower is gone does nothing.
		if(this == null || gameObject == null)
		{
			return;
		}

		NGUITools.SetActive(upgrade_progressbar, false);

		GameObject go = (GameObject) Instantiate(game.instance.get_tower_prefab(next_grade));
		go.transform.parent = this._transform.parent;
		go.transform.position = this._transform.position;

		building new_building = go.GetComponent<building>();
		// Carries the sprite variant over to the replacement tower.
		new_building.sprite_index = this._current_sprite_index;

		// Called with no null check, so a handler must be attached before the timer fires;
		// read_save_data attaches the level's handler for restored upgrades.
		on_building_upgrade_complete(new_building, this._tile_pos);

		Destroy(this.gameObject);
	}

	public bool is_upgrading
	{		
		get { return this.state == STATE_UPGRADING; }
	}

	public int sprite_index {
		get { return this._current_sprite_index; }
		set { this._current_sprite_index = value; }
	}

	public Vector2 tile_pos {
		get { return this._tile_pos; }
		set { this._tile_pos = value; }
	}

	/// <summary>
	/// Sets the position of the building (corrects and rounds x and y).
	/// </summary>
	/// <param name='position'>
	/// Position.
	/// </param>
	public void set_position(Vector2 position)
	{
		// z is derived from y through get_z, and Round is applied to all three components.
		this._transform.localPosition = new Vector3(position.x, position.y, game.instance.get_z(position.y)).Round();
	}

	/// <summary>
	/// Creates a new instance of a specified type.
	/// </summary>
	/// <param name='parent'>
	/// Parent.
	/// </param>
	/// <param name='type'>
	/// Type.
	/// </param>
	public static GameObject create(GameObject parent, GameObject type)
	{
		GameObject created = (GameObject) GameObject.Instantiate(type);

		created.transform.parent = parent.transform;

		return created;
	}
}
