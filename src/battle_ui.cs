/*
 * Drives the in-battle NGUI interface: it mirrors level and stats events (hp, energy, money,
 * waves, speed) into labels and buttons, lets the player preview, place, upgrade and sell towers,
 * and runs buff buttons with per-button cooldowns. Tower placement runs through
 * _on_tower_btn_click, which creates a translucent preview, then place_preview_at, which puts it
 * on a tile and shows accept and decline. It ends in _on_accept_btn_click or in a hide or cancel
 * path that destroys the preview. One action-button group and one radius sprite are shared and
 * re-parented to whichever tower is selected, so every destroy path detaches them first. Money and
 * research popups come from pools refilled by tween callbacks, and a scripted tutorial chains its
 * dialog steps through panel callbacks, timers and wave-change events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class battle_ui : base_ui {
	/// <summary>
	/// Only the default value is assigned in this class; no code here switches between the two
	/// members.
	/// </summary>
	protected enum panel_states {
		towers,
		buffs
	}

    /// <summary>
    /// Resource folders for the tutorial voice clips; _tutorial_start_wrapper loads files named 1
    /// to 14 from one of them.
    /// </summary>
    public string tutorial_voice_eng_path;
    public string tutorial_voice_rus_path;

    public string tutorial_panel_prefab_path;
    public string tutorial_arrow_prefab_path;
    public string tutorial_hand_prefab_path;

    /// <summary>
    /// Played when the wave info window closes, except on the first wave after a save is loaded.
    /// </summary>
    public counter_controller counter;
    /// <summary>
    /// Used both to tint locked tower icons and, in _update_tower_btns, as the marker that a button
    /// is locked, so it must differ from the other icon colours.
    /// </summary>
    public Color tower_btn_disabled_color;
    public Color tower_ico_not_enough_money_color;

    public GameObject win_window;
	public GameObject lose_window;
	/// <summary>
	/// Holds a prefab until Start, which replaces it with a scene instance that is shared by tower
	/// selection and the airstrike aim.
	/// </summary>
	public GameObject tower_radius;
    public GameObject bank_window_prefab;
    public GameObject buffs_panel;
	public GameObject towers_panel;
	/// <summary>
	/// Also replaced by an instance, in _init_tower_action_btns; the child buttons are looked up by
	/// name there.
	/// </summary>
	public GameObject tower_actions_btns;
	public GameObject waves_tf;
	public GameObject hp_tf;
	public GameObject energy_tf;
	public GameObject real_tf;
	public GameObject research_tf;
	public GameObject menu_btn;
	public GameObject pause_btn;	
	public GameObject unpause_btn;
	public GameObject speedup_btn;
	public GameObject speedown_btn;
	public GameObject drop_popup;
	public GameObject drop_res_popup;
	public GameObject flying_pointer_prefab;
	public Color normal_font_color;
	public Color not_enough_font_color;
	public TweenPosition tower_panel_tweener;
	public TweenPosition buffs_panel_tweener;
	public wave_info_window wave_info_window;
	
	/// <summary>
	/// Initial popup counts only; the pools grow when a request finds them empty and keep the extra
	/// objects once their tweens finish.
	/// </summary>
	public int money_drops_pool_size = 30;
	public int research_drops_pool_size = 30;

    protected panel_states _panel_state = panel_states.buffs;

    /// <summary>
    /// Child buttons of tower_actions_btns, cached once; _update_tower_action_btn decides which of
    /// them are visible.
    /// </summary>
    protected GameObject _not_enough_btn;
	protected GameObject _low_level_btn;
	protected GameObject _max_btn;
	protected GameObject _sell_btn;
	protected GameObject _upgrade_btn;
	protected GameObject _action_target; // tower in whose behalf show buttons
	protected GameObject _accept_btn;
	protected GameObject _decline_btn;

    /// <summary>
    /// True once the preview has been put on a tile. Together with _tower_preview it separates
    /// "choosing a tile" from "waiting for accept".
    /// </summary>
    protected bool _is_tower_placed = false;
    protected GameObject _tower_preview;
    protected Vector2    _tower_preview_tile_coord;

    protected bool _is_airstrike_buff_selected = false;

    /// <summary>
    /// Tracks whether the airstrike aim is held down; Update only moves the radius sprite while it
    /// is set.
    /// </summary>
    protected bool _is_button_pressed = false;

    protected Vector2 _flying_pointer_target;
    protected GameObject _flying_pointer_arrow;

    /// <summary>
    /// Lazy cache for avaible_pointer_area; null until its first read.
    /// </summary>
    protected Bounds? _avaible_pointer_area;
    protected float _flying_pointer_max_size;
    protected float _prev_point_arrow_angle;
    /// <summary>
    /// One warning pointer per path. Dictionary.Add throws if the same path is shown twice before
    /// it is hidden.
    /// </summary>
    public Dictionary<path, flying_pointer_controller> path_to_pointer = new Dictionary<path, flying_pointer_controller>();
    
    protected List<GameObject> _money_drops_pool      = new List<GameObject>();
    protected List<GameObject> _research_drops_pool  = new List<GameObject>(); 

    /// <summary>
    /// Maps each buff button's hider sprite to its cooldown state: 0 means ready, -1 means a
    /// cooldown was just started, and any other value is the number of seconds elapsed.
    /// </summary>
    protected Dictionary<UIFilledSprite, float> _ico_to_cd = new Dictionary<UIFilledSprite, float>();

    protected tutorial_panel _tutor_panel;
    protected int _tutor_step = 0;
    protected GameObject _tutor_arrow;
    protected GameObject _tutor_hand;
    protected List<AudioClip> _tutor_voice;

    protected bank_window _bank_window;
    
    /// <summary>
    /// Last tutorial hand target. pointing_tower_btn reads it to decide between the upgrade and the
    /// accept button.
    /// </summary>
    protected tutor_hand_states _tutor_hand_state = tutor_hand_states.idle;

    protected enum tutor_hand_states {
        idle,
        pointing_tower_ico,
        pointing_tile,
        pointing_tower_btn,
        pointing_tower,
        pointing_airstrike,
        pointing_enemies
    }

	public override void Start() {
        base.Start();

        UIGrid tower_panel_grid = towers_panel.GetComponent<UIGrid>();
        // Centres the tower row horizontally. For 5 buttons with cellWidth 100: -(100*5)/2 + 50 =
        // -200, so the cells sit from -200 to +200 around the parent.
        float holder_x_position = - (tower_panel_grid.cellWidth * towers_panel.transform.childCount) / 2f + tower_panel_grid.cellWidth / 2f;
        towers_panel.transform.localPosition = new Vector3(holder_x_position, towers_panel.transform.localPosition.y, towers_panel.transform.localPosition.z);

        UIGrid buffs_panel_grid = buffs_panel.GetComponent<UIGrid>();
        // Mirrors the row calculation for the buff column. For 4 buttons with cellHeight 80:
        // 80*4/2 - 40 = 120, which moves the column up by that amount.
        float holder_y_position = buffs_panel_grid.cellHeight * buffs_panel_grid.transform.childCount / 2f - buffs_panel_grid.cellHeight / 2f;
        buffs_panel.transform.localPosition = new Vector3( buffs_panel.transform.localPosition.x, holder_y_position, buffs_panel.transform.localPosition.z);

        // Keeps the x values set in the tweener and copies the current y and z, so the panel slide
        // moves only along x and does not undo the centring above.
        buffs_panel_tweener.from = new Vector3( buffs_panel_tweener.from.x, buffs_panel.transform.localPosition.y, buffs_panel.transform.localPosition.z );
        buffs_panel_tweener.to = new Vector3( buffs_panel_tweener.to.x, buffs_panel_tweener.transform.localPosition.y, buffs_panel_tweener.transform.localPosition.z );

		UIEventListener.Get(menu_btn).onClick += _on_settings_btn_click;
		UIEventListener.Get(pause_btn).onClick += _on_pause_btn_click;
		UIEventListener.Get(unpause_btn).onClick += _on_pause_btn_click;
		UIEventListener.Get(speedown_btn).onClick += _on_speed_btns_click;
		UIEventListener.Get(speedup_btn).onClick += _on_speed_btns_click;
		
		// The tower and action buttons must exist before _update_tower_btns below and before any
		// energy event reaches _update_tower_action_btn.
		_init_tower_buttons();
		_init_tower_action_btns();
        _init_buffs_panel();
		
		var g = game.instance;
		g.get_level().on_speed_changed += _on_speed_changed;
        g.get_units().on_unit_created += update_buffs_btn;
		g.get_units().on_wave_changed += _on_wave_changed;
		
		// current_wave is zero-based here, while the label and the wave info window count from 1.
		_update_waves_tf(g.get_units().current_wave+1);
		g.get_level().on_hp_changed += _on_base_hp_changed;
		// Each handler is called once right after subscribing, so the labels show the current
		// values before the first change event.
		_on_base_hp_changed(g.get_level().hp);
		
		g.get_level().on_energy_changed += _on_energy_changed;
		_on_energy_changed(g.get_level().energy);

        main.instance.stats.on_real_money_changed += _on_real_money_changed;
		_on_real_money_changed(main.instance.stats.RealMoney);

        main.instance.stats.on_research_money_changed += _on_research_money_changed;
		_on_research_money_changed(main.instance.stats.ResearchMoney);
		
		_update_time_btns();
		_update_tower_btns();

		// tower_radius
		tower_radius = (GameObject)Instantiate(tower_radius);
		tower_radius.renderer.enabled = false;

        // The wave info window and the popup pools are deferred to the end of the first frame.
        StartCoroutine(_delayed_start());
	}

	protected void _on_speed_changed(level.speed_states state) {
		_update_time_btns();
	}

    /// <summary>
    /// Only moves the preview under the game object; it keeps the reference and does not destroy
    /// it.
    /// </summary>
    public void destroy_preview()
    {
        if(_tower_preview != null)
            _tower_preview.transform.parent = game.instance.transform;
    }

    protected void _init_buffs_panel() {
        // Makes the method callable twice, from Start and from load_save_data, without adding
        // duplicate click handlers or duplicate dictionary keys.
        if(_ico_to_cd.Count != 0) // if buttons already created
            return;

        foreach(Transform buff_btn in buffs_panel.transform) {
            GameObject btn = buff_btn.gameObject;
            // Each buff button needs a "hider" child. Its UIFilledSprite becomes the dictionary
            // key and serves as both the cooldown sweep and the "not usable" cover.
            GameObject hider = btn.transform.Find("hider").gameObject;

            NGUITools.SetActive(hider, false);
            UIEventListener.Get(btn).onClick += _on_buff_btn_click;

            _ico_to_cd.Add(hider.GetComponent<UIFilledSprite>(), 0f);
            var label = btn.transform.Find("tf").Find("Label").gameObject.GetComponent<UILabel>();
            // The price label takes the buff's price; _buff_btn_to_enum throws for a button whose
            // name is not one of the four known ones.
            label.text = main.instance
                             .get_buff(_buff_btn_to_enum(btn.name))
                             .price
                             .ToString();
        }
    }

    protected void _on_buff_btn_click(GameObject btn) {
        UIFilledSprite hider = btn.transform.Find("hider").GetComponent<UIFilledSprite>();
        // Any non-zero value, including -1 and elapsed seconds, blocks the click.
        if(_ico_to_cd[hider] != 0) // this buff is on cooldown
            return;

        base_buff_struct.buff_types buff_type = _buff_btn_to_enum(btn.name);
        // Airstrike is not used on click. It only enters aiming mode, and
        // process_airstrike_selection fires it when the press is released.
        if(buff_type == base_buff_struct.buff_types.airstrike) {
            is_airstrike_buff_selected = true;
            if(main.is_in_tutorial) {
                _change_tutor_hand_state( tutor_hand_states.pointing_enemies );
            }
            return;
        }

        // The cooldown starts only if the game reports the skill as used; otherwise the button
        // stays ready.
        if(game.instance.use_skill(buff_type)) {
            _ico_to_cd[hider] = -1f; // -1f means that cooling down just begun

            NGUITools.SetActive( hider.gameObject, true );
        }
        if(main.is_in_tutorial)
            _change_tutor_hand_state( tutor_hand_states.idle );
    }

    // called from game instance each time units created
    public void update_buffs_btn() {
        // Greys out buffs that would do nothing: slowdown and airstrike with no units alive,
        // repair at full hp, speedup with no buildings. Buttons on cooldown are skipped so their
        // sweep is not hidden.
        foreach(UIFilledSprite cooldown_ico in _ico_to_cd.Keys) {
            if(_ico_to_cd[cooldown_ico] != 0)
                // if this skill is in cooldown -- do not show it
                continue;

            var buff_type = _buff_btn_to_enum( cooldown_ico.transform.parent.name );
            if(buff_type == base_buff_struct.buff_types.enemies_slowdown ||
               buff_type == base_buff_struct.buff_types.airstrike) {
                NGUITools.SetActive( cooldown_ico.gameObject, (game.instance.get_units().current_unit_count == 0) );
                continue;
            }

            if(buff_type == base_buff_struct.buff_types.hp_restore) {
                NGUITools.SetActive( cooldown_ico.gameObject, game.instance.get_level().is_hp_max );
                continue;
            }

            if(buff_type == base_buff_struct.buff_types.towers_speedup) {
                NGUITools.SetActive( cooldown_ico.gameObject, (game.instance.get_level().buildings.Values.Count == 0) );
                continue;
            }
        }
    }

	public void show_bank_window() {
        if(Application.internetReachability == NetworkReachability.NotReachable) {
            // Without a network connection, an error confirm is shown and the bank is not opened.
            show_confirm(null,
                         "bank_screen.network_problem_error",
                         "bank_screen.error_title",
                         "confirm_window.ok_btn",
                         string.Empty,
                         true );

            return;
        }

        // Returns without any message when payments are not available.
        if(!main.instance.bank_controller.is_can_make_payments)
            return;

        // The bank window is created once, placed at z -9 in front of the main panel, and reused
        // on later calls.
        if(_bank_window == null) {
            _bank_window = ((GameObject)Instantiate(bank_window_prefab)).GetComponent<bank_window>();
            _bank_window.transform.parent = _main_panel.transform;
            _bank_window.transform.localScale = Vector3.one;
            _bank_window.transform.localPosition = new Vector3(0f, 0f, -9f);
            
            _loader.Reset();
        }

        // The game is paused while the bank is open; _on_bank_window_close resumes at NORMAL, so
        // any speed-up that was active before is lost.
        game.instance.get_level().speed_state = level.speed_states.PAUSED;
        _bank_window.show( _on_bank_window_close );

        _lock_for_layer("UIWindows");
	}

    protected void _on_bank_window_close() {
        _lock_for_layer("GUI");
        game.instance.get_level().speed_state = level.speed_states.NORMAL;
    }

    /// <summary>
    /// Detaches the two stats handlers that Start attached; the level and unit subscriptions are
    /// not removed here.
    /// </summary>
    public override void OnDestroy() {
        main.instance.stats.on_real_money_changed -= _on_real_money_changed;
        main.instance.stats.on_research_money_changed -= _on_research_money_changed;
    }

    /// <summary>
    /// Button names are the lookup key for buffs throughout this class, including the save data.
    /// Any unknown name throws.
    /// </summary>
    protected base_buff_struct.buff_types _buff_btn_to_enum(string name) {
        switch(name) {
            case "airstrike":
                return base_buff_struct.buff_types.airstrike;

            case "repair":
                return base_buff_struct.buff_types.hp_restore;

            case "slowdown":
                return base_buff_struct.buff_types.enemies_slowdown;

            case "speedup":
                return base_buff_struct.buff_types.towers_speedup;
        }

        throw new IndexOutOfRangeException("Can't find enum for button name " + name);
    }

    public void show_flying_warning(path target_path) {
        // The pointer starts at the path's first point, so it marks where the path begins.
        GameObject pointer = (GameObject)Instantiate(flying_pointer_prefab);
        pointer.transform.parent = _main_panel.transform;
        pointer.transform.localScale = Vector3.one;

        var controller = pointer.GetComponent<flying_pointer_controller>();
        path_to_pointer.Add( target_path, controller );
        controller.show( target_path.get_path_point(0) );
    }

    public void hide_flying_warning(path target_path) {
        // First throws if no pointer was shown for this path.
        var target = path_to_pointer.First((a)=>{ return a.Key == target_path; } );
        Destroy( target.Value.gameObject );

        path_to_pointer.Remove( target.Key );
    }

    public bool is_airstrike_buff_selected {
        get{
            return _is_airstrike_buff_selected;
        }

        set{
            // Changes made while the level is paused are dropped, so the flag and the panel slide
            // stay as they were.
            if(!game.instance.get_level().is_paused) {
                buffs_panel_tweener.Play( value );
                tower_panel_tweener.Play( value );
                _is_airstrike_buff_selected = value;
            }
        }
    }

    protected IEnumerator _delayed_start() {
        // Waits one frame so that the other Start methods and the NGUI layout have run before the
        // window and pools are built.
        yield return new WaitForEndOfFrame();
        _show_wave_info_window( game.instance.get_units().current_wave + 1 );
        _update_time_btns();

        _generate_money_popup_pool();
        _generate_research_popup_pool();
    }

    protected void _generate_money_popup_pool() {
        for(int i=0; i<money_drops_pool_size; i++)
            _money_drops_pool.Add( _generate_money_popup() );
    }

    protected GameObject _generate_money_popup() {
        // Each popup is parented to the game object and starts inactive with its tween disabled;
        // the finish handler is attached once here and is reused on every later use.
        GameObject popup = (GameObject)Instantiate( drop_popup );
        popup.transform.parent = game.instance.transform;
        popup.transform.localScale = Vector3.one;

        TweenTransform tweener = popup.GetComponent<TweenTransform>();
        tweener.onFinished += _on_money_drop_tween_complete;
        tweener.enabled = false;

        NGUITools.SetActive( popup, false );

        return popup;
    }

    /// <summary>
    /// Sends a finished popup back to the pool and destroys the temporary target transform that
    /// show_moneydrop_popup created for it.
    /// </summary>
    protected void _on_money_drop_tween_complete(UITweener tweener) {
       NGUITools.SetActive(tweener.gameObject, false);
       Destroy( ((TweenTransform)tweener).to.gameObject );
       _money_drops_pool.Add( tweener.gameObject );
    }

    /// <summary>
    /// Always takes the first entry. An empty pool is refilled with one new popup, so a request
    /// never fails for lack of pooled objects.
    /// </summary>
    protected GameObject _get_money_drop_from_pool() {
        if(_money_drops_pool.Count == 0)
            _money_drops_pool.Add( _generate_money_popup() );

        GameObject popup = _money_drops_pool[0];
        _money_drops_pool.Remove( popup );
        NGUITools.SetActive(popup, true);

        return popup;
    }

    public void show_moneydrop_popup(Vector2 start_pos, int value) {
        // Zero and negative drops show nothing.
        if(value <= 0)
            return;

        GameObject popup =_get_money_drop_from_pool();

        var label = popup.transform.Find("Label").GetComponent<UILabel>();
        label.text = "+" + value;

        // Half the printed width of the label, in world units, moves the popup right. For a text
        // 40 wide at label scale 0.5, the offset is 20/2 = 10.
        Vector2 label_size = Vector2.Scale(label.font.CalculatePrintedSize(label.text), label.transform.localScale);
        float half_size_x_offset = label_size.x / 2f;

        // z -300 puts the popup in front of the scene.
        popup.transform.position = (Vector3)start_pos + new Vector3(half_size_x_offset, 0f, -300f);
        var tweener = popup.GetComponent<TweenTransform>();
        tweener.Reset();
        // The tween runs from the popup's own transform to a new empty GameObject 100 units above
        // the start point; that object lives until _on_money_drop_tween_complete.
        tweener.from = popup.transform;
        var to_transform = new GameObject().transform; // delete gameobject in callback
        to_transform.position = popup.transform.position + new Vector3(0, 100f, 0f);
        tweener.to = to_transform;
        tweener.Play( true );
    }

    /// <summary>
    /// Same pooling scheme as the money popups, with its own pool, prefab and completion handler.
    /// </summary>
    protected void _generate_research_popup_pool() {
        for(int i=0; i<research_drops_pool_size; i++)
            _research_drops_pool.Add( _generate_research_popup() );
    }
    
    protected GameObject _generate_research_popup() {
        GameObject popup = (GameObject)Instantiate( drop_res_popup );
        popup.transform.parent = game.instance.transform;
        popup.transform.localScale = Vector3.one;
        
        TweenTransform tweener = popup.GetComponent<TweenTransform>();
        tweener.onFinished += _on_research_drop_tween_complete;
        tweener.enabled = false;
        
        NGUITools.SetActive( popup, false );
        
        return popup;
    }
    
    protected void _on_research_drop_tween_complete(UITweener tweener) {
        NGUITools.SetActive( tweener.gameObject, false );
        Destroy( ((TweenTransform)tweener).to.gameObject );
        _research_drops_pool.Add( tweener.gameObject );
    }
    
    protected GameObject _get_research_drop_from_pool() {
        if(_research_drops_pool.Count == 0)
            _research_drops_pool.Add( _generate_research_popup() );
        
        GameObject popup = _research_drops_pool[0];
        _research_drops_pool.Remove( popup );
        NGUITools.SetActive(popup, true);
        
        return popup;
    }

    /// <summary>
    /// Mirrors show_moneydrop_popup for research drops: same offset, depth and rise of 100 units.
    /// </summary>
    public void show_research_drop_popup(Vector2 start_pos, int value) {
        if(value <= 0)
            return;

        GameObject popup =_get_research_drop_from_pool();

        var label = popup.transform.Find("Label").GetComponent<UILabel>();
        label.text = "+" + value; 
        
        Vector2 label_size = Vector2.Scale(label.font.CalculatePrintedSize(label.text), label.transform.localScale);
        float half_size_x_offset = label_size.x / 2f;
        
        popup.transform.position = (Vector3)start_pos + new Vector3(half_size_x_offset, 0f, -300f);
        var tweener = popup.GetComponent<TweenTransform>();
        tweener.Reset();
        tweener.from = popup.transform; 
        var to_transform = new GameObject().transform; // delete gameobject in callback
        to_transform.position = popup.transform.position + new Vector3(0, 100f, 0f);
        tweener.to = to_transform;
        tweener.Play( true );
    }

    protected void _init_tower_action_btns() {
        // Replaces the prefab reference with a live instance, which starts hidden and is later
        // parented to the selected tower.
        tower_actions_btns = (GameObject)Instantiate( tower_actions_btns );
        _sell_btn = tower_actions_btns.transform.Find("sell_btn").gameObject;
        _upgrade_btn = tower_actions_btns.transform.Find("upgrade_btn").gameObject;
        _low_level_btn = tower_actions_btns.transform.Find("low_level_btn").gameObject;
        _max_btn = tower_actions_btns.transform.Find("max_btn").gameObject;
        _not_enough_btn = tower_actions_btns.transform.Find("not_enough_btn").gameObject;
        _accept_btn = tower_actions_btns.transform.Find("confirm_btn").gameObject;
        _decline_btn = tower_actions_btns.transform.Find("decline_btn").gameObject;

        UIEventListener.Get(_accept_btn).onClick += _on_accept_btn_click;
        UIEventListener.Get(_decline_btn).onClick += _on_decline_btn_click;
        UIEventListener.Get(_sell_btn).onClick += _on_sell_btn_click;
        UIEventListener.Get(_upgrade_btn).onClick += _on_upgrade_btn_click;
        // The max, low-level and not-enough buttons share one handler that shows a matching
        // notification and then closes the group.
        UIEventListener.Get(_max_btn).onClick += _on_locked_btns_click;
        UIEventListener.Get(_low_level_btn).onClick += _on_locked_btns_click;
        UIEventListener.Get(_not_enough_btn).onClick += _on_locked_btns_click;
        
        NGUITools.SetActive(tower_actions_btns, false);
    }
    
    protected void _on_locked_btns_click(GameObject btn) {
        if(_max_btn == btn) {
            show_notification( btn.transform, "max_grade_popup" );
        }
        
        else if(_low_level_btn == btn) {
            show_notification( btn.transform, "tower_not_avaible_popup" );
        }

        else if(_not_enough_btn == btn) {
            show_notification( btn.transform, "not_enough_energy_popup" );
        }

        // Runs for every locked button, so a notification click also destroys any preview that is
        // pending.
        hide_building_buttons();
    }

    protected void _on_accept_btn_click(GameObject btn) {
        buffs_panel_tweener.Play( false );
        tower_panel_tweener.Play( false );

        // Makes the preview fully opaque again; _get_tower_preview set its alpha to 0.75.
        var tower_anim = _tower_preview.GetComponent<tk2dAnimatedSprite>();
        var color = tower_anim.color;
        color.a = 1.0f;
        tower_anim.color = color;

        // The preview object itself becomes the placed building, at the tile recorded by
        // place_preview_at.
        game.instance.place_building(_tower_preview, _tower_preview_tile_coord);
        
        // Must be cleared before hide_building_buttons; otherwise that method would treat the
        // placed building as a preview and destroy it.
        _tower_preview = null;
        game.instance.get_level().hide_tilemap();
        _is_tower_placed = false;

        hide_building_buttons();

        if(main.is_in_tutorial) {
            _tutor_hand.GetComponent<flying_pointer_controller>().hide();
        }
    }
    
    protected void _on_decline_btn_click(GameObject btn) {
        // With a preview pending, this destroys it via _destroy_tower_preview, which also hides
        // the tilemap.
        hide_building_buttons();

        _is_tower_placed = false;
    }
    
    protected void _on_upgrade_btn_click(GameObject btn) {
        // Buttons close first; the target's tile position is then passed to the level, and the
        // target is cleared.
        hide_building_buttons();

        game.instance.get_level().upgrade(_action_target.GetComponent<building>().tile_pos);
        _action_target = null;
    }
    
    protected void _on_sell_btn_click(GameObject btn) {
        hide_building_buttons();

        game.instance.get_level().sell(_action_target.GetComponent<building>().tile_pos);
        _action_target = null;
    }

	protected void _on_speed_btns_click(GameObject btn) {
		game.instance.get_level().toggle_speed();
		_update_time_btns();
	}

	/// <summary>
	/// Shows pause in NORMAL or SPEEDUP, unpause only when PAUSED, speed-up in PAUSED or NORMAL,
	/// and slow-down only in SPEEDUP. The panel refresh applies the changes in the same frame.
	/// </summary>
	protected void _update_time_btns() {
		var level = game.instance.get_level();
		NGUITools.SetActive(pause_btn, level.speed_state == level.speed_states.NORMAL || level.speed_state == level.speed_states.SPEEDUP);
		NGUITools.SetActive(unpause_btn, level.speed_state == level.speed_states.PAUSED);
		NGUITools.SetActive(speedup_btn, level.speed_state == level.speed_states.PAUSED || level.speed_state == level.speed_states.NORMAL);
		NGUITools.SetActive(speedown_btn, level.speed_state == level.speed_states.SPEEDUP);

		transform.Find("Panel").GetComponent<UIPanel>().Refresh();
	}

	protected void _init_tower_buttons() {
        List<GameObject> active_towers = new List<GameObject>();
        List<GameObject> disabled_towers = new List<GameObject>();
		foreach(Transform tower_btn in towers_panel.transform) {
            GameObject btn = tower_btn.gameObject;
			UIEventListener.Get(btn).onClick += _on_tower_btn_click;

            var label = btn.transform
                           .Find("tf")
                           .Find("Label")
                           .GetComponent<UILabel>();

			// The button name must parse as a towers_name, or Enum.Parse throws. A highest grade
			// of 0 marks a tower that is not researched yet.
			var avaible_grade = main.instance.stats.GetHighestAvaibleGrade( (game.towers_name)Enum.Parse(typeof(game.towers_name), btn.name) );
            if(avaible_grade == 0) {
                // this tower is not researched yet
                NGUITools.SetActive( tower_btn.Find("ico").gameObject, false );
                NGUITools.SetActive( tower_btn.Find("tf").Find("Label").gameObject, false );
				// This colour is what _update_tower_btns later checks to skip locked buttons.
				tower_btn.Find("tower_ico").GetComponent<UIWidget>().color = tower_btn_disabled_color;

                disabled_towers.Add( btn );
                continue;
            }

			// The price shown is the first grade's buy price, looked up as the button name plus
			// "1".
			label.text = main.instance.get_tower_info( btn.name + "1" ).buy_price.ToString();
			active_towers.Add(btn);
		}

        // Swaps positions so locked buttons end up after the unlocked ones. With locked A at x 0,
        // active B at 100 and C at 200: B swaps with A (A moves to 100), then C swaps with A (A
        // moves to 200), giving B, C, A.
        if(disabled_towers.Count > 0) {
            foreach(var active_btn in active_towers) {
                float min_x = float.MaxValue;
                foreach(var disabled_btn in disabled_towers) {
                    if(disabled_btn.transform.localPosition.x < min_x)
                        min_x = disabled_btn.transform.localPosition.x;
                }

                if(min_x < active_btn.transform.localPosition.x) {
                    // need to reorder
                    GameObject disabled_with_min_x = null;
                    foreach(var disabled_btn in disabled_towers) {
                        // If two locked buttons share the smallest x, the last one in the list is
                        // used.
                        if(disabled_btn.transform.localPosition.x == min_x) {
                            disabled_with_min_x = disabled_btn;
                        }
                    }
                    var current_pos = disabled_with_min_x.transform.localPosition;

                    disabled_with_min_x.transform.localPosition = active_btn.transform.localPosition;
                    active_btn.transform.localPosition = current_pos;
                }
            }
        }
	}

    public bool is_waiting_to_select_tile {
        get {
            // True when a tower was picked but not yet put on a tile.
            return !_is_tower_placed && _tower_preview != null;
        }
    }

	protected void _on_tower_btn_click(GameObject btn) {
        var tower_name = _btn_name_to_tower_enum( btn.name );

        // Rejects locked towers and towers whose first-grade price exceeds the current energy,
        // each with its own notification, before any preview is made.
        if(main.instance.stats.GetHighestAvaibleGrade( tower_name ) == 0) {
            show_notification( btn.transform, "tower_not_avaible_popup" );
            return;
        }

        var info = main.instance.get_tower_info( btn.name + 1 );
        if(info.buy_price > game.instance.get_level().energy) {
            show_notification( btn.transform, "not_enough_energy_popup" );
            return;
        }

        buffs_panel_tweener.Play( true );
        tower_panel_tweener.Play( true );

        // A preview already exists, so it is destroyed. A different tower button starts a new
        // preview; the same button just closes it. The match is a substring test on the preview
        // object's name.
        if(_is_tower_selected) {
            string current_preview_name = _tower_preview.name;

            _destroy_tower_preview();

            if(!current_preview_name.Contains(btn.name)) { // clicked another tower
                Debug.Log("selected another tower");
                _tower_preview = _get_tower_preview( tower_name );
                game.instance.get_level().show_tilemap();
            } else {
                Debug.Log("selected same tower");
                game.instance.get_level().hide_tilemap();
            }
        } else {
            _tower_preview = _get_tower_preview( tower_name );
            game.instance.get_level().show_tilemap();

            // Only the first pick, made while no buildings exist, moves the tutorial hand to the
            // tile.
            if(main.is_in_tutorial && game.instance.get_level().buildings.Count == 0) {
                // selected tower 1st time in tutorial. change tut hand
                _change_tutor_hand_state( tutor_hand_states.pointing_tile );
            }
        }
	}

    protected void _destroy_tower_preview() {
        // The action buttons may be children of the preview; they are moved back under this object
        // first so that Destroy does not take them with it.
        if(tower_actions_btns.transform.parent == _tower_preview.transform) {
            tower_actions_btns.transform.parent = this.gameObject.transform;
            NGUITools.SetActive( tower_actions_btns, false );
        }
        
		buffs_panel_tweener.Play( false );
        tower_panel_tweener.Play( false );

        // The radius sprite may also be parented to the preview, so it is detached for the same
        // reason.
        _detach_tower_radius();
        
        Destroy(_tower_preview);
        _tower_preview = null;
        _is_tower_placed = false;
        
        game.instance.get_level().hide_tilemap();
    }

    protected game.towers_name _btn_name_to_tower_enum(string btn_name) {
        return (game.towers_name)Enum.Parse(typeof(game.towers_name), btn_name);
    }

    protected bool _is_tower_selected {
        get{
            return _tower_preview != null;
        }
    }

    protected GameObject _get_tower_preview(game.towers_name tower) {
        var preview = (GameObject)Instantiate( game.instance.get_tower_prefab(tower) );
        // The preview stays invisible until place_preview_at puts it on a tile.
        preview.renderer.enabled = false;
        
        var tower_anim = preview.GetComponent<tk2dAnimatedSprite>();
        var color = tower_anim.color;
        // An alpha of 0.75 marks the preview as translucent until it is accepted.
        color.a = 0.75f;
        tower_anim.color = color;

        preview.transform.parent = game.instance.buildings_holder.transform;
        preview.renderer.enabled = false;
 
        return preview;
    }

    protected void _update_tower_btns() {
        foreach(Transform tower_btn in towers_panel.transform) {
            GameObject btn = tower_btn.gameObject;
            var label = btn.transform
                           .Find("tf")
                           .Find("Label")
                           .GetComponent<UILabel>();

            var icon = btn.transform
                          .Find("tower_ico")
                          .GetComponent<UISprite>();

            // Locked buttons are recognised only by the exact disabled colour set in
            // _init_tower_buttons.
            if(icon.color == tower_btn_disabled_color) // this tower is disabled
                continue;

			var info = main.instance.get_tower_info( btn.name + "1" );
            // Tints both the icon and the price label when the first-grade price is above the
            // current energy, and restores them otherwise.
            if(info.buy_price > game.instance.get_level().energy) {
                icon.color = tower_ico_not_enough_money_color;
                label.color = not_enough_font_color;
            } else {
                icon.color = Color.white;
                label.color = normal_font_color;
            }
		}
	}

	public void show_building_buttons(GameObject tower) {
        // Throws for a null tower.
        if(tower == null)
            throw new System.ArgumentNullException();

        // user toggled building buttons
        if(tower.GetComponent<building>().enabled && _tower_preview != null) {
            hide_building_buttons();
            return;
        }

		_action_target = tower;
		NGUITools.SetActive(tower_actions_btns, true);
		_update_tower_action_btn(tower.GetComponent<building>());
		
        tower_actions_btns.transform.parent = tower.transform;
        // Places the group at the top of the tower sprite's bounds (its y extent above the
        // centre), and z -300 puts it in front of the scene.
        float tower_y_offset = tower.GetComponent<tk2dAnimatedSprite>().GetBounds().extents.y;
		tower_actions_btns.transform.localPosition = Vector3.zero + new Vector3( 0f, tower_y_offset, 0f );
		tower_actions_btns.transform.position += new Vector3( 0f, 0f, -300f );

        // check that our buttons are not out of the scene
        Bounds tower_actions_btns_bounds = NGUIMath.CalculateAbsoluteWidgetBounds( tower_actions_btns.transform );
        Bounds buff_panel_bounds = NGUIMath.CalculateRelativeWidgetBounds( transform, buffs_panel.transform );
        // At most one correction is applied. Past the buff panel's left edge plus half the screen
        // width, the group moves left by the panel's width. Left of 0, it moves right by its half
        // width. Past the game bounds, it moves left by its half width.
        if(tower_actions_btns_bounds.max.x > buff_panel_bounds.min.x + ((float)Screen.width / 2f)) {
            tower_actions_btns.transform.position -= new Vector3( buff_panel_bounds.size.x, 0f, 0f );
        } else if(tower_actions_btns_bounds.min.x < 0f) {
            tower_actions_btns.transform.position += new Vector3( tower_actions_btns_bounds.extents.x, 0f, 0f );
        } else if(tower_actions_btns_bounds.max.x > game.instance.get_bounds().size.x) {
            tower_actions_btns.transform.position -= new Vector3( tower_actions_btns_bounds.extents.x, 0f, 0f );
        }

		_attach_tower_radius( tower );

        // In the tutorial, after the hand pointed at a tower, selecting that tower moves the hand
        // to the upgrade button.
        if(main.is_in_tutorial && _tutor_hand_state == tutor_hand_states.pointing_tower) {
            _change_tutor_hand_state( tutor_hand_states.pointing_tower_btn );
        }
    }

    public void hide_building_buttons() {
        // Closing the buttons also throws away any pending preview.
        if(_tower_preview != null) {
            _is_tower_placed = false;
            _destroy_tower_preview();
        }
        
        _detach_tower_radius();
        
        // Reparenting back to this object keeps the group alive if the tower it was attached to is
        // destroyed.
        tower_actions_btns.transform.parent = transform;
        NGUITools.SetActive(tower_actions_btns, false);

        if(main.is_in_tutorial) {
            _change_tutor_hand_state( tutor_hand_states.idle );
        }
    }

    public void cancel_preview_placing() {
        // Unlike hide_building_buttons, this leaves the action buttons and the tutorial hand as
        // they are and only drops the preview and slides the panels back.
        if(_tower_preview != null) {
            _is_tower_placed = false;
            _destroy_tower_preview();
        }

        buffs_panel_tweener.Play( false );
        tower_panel_tweener.Play( false );
    }

	protected void _update_tower_action_btn(building tower) {
		int price = 0;
		// The next grade's buy price, or 0 when no info exists for it.
		var info = main.instance.get_tower_info( tower.next_grade );
		if(info != null) {
			price = info.buy_price;
		}

        // A preview shows only accept and decline.
        if(_tower_preview != null) {
            // this is preview. no need to update upgrade/sell buttons
            NGUITools.SetActive(_upgrade_btn, false);
            NGUITools.SetActive(_not_enough_btn, false);
            NGUITools.SetActive(_low_level_btn, false);
            NGUITools.SetActive(_max_btn, false);
            
            NGUITools.SetActive(_accept_btn, true);
            NGUITools.SetActive(_decline_btn, true);
            NGUITools.SetActive(_sell_btn, false);
            return;
        }

        NGUITools.SetActive(_sell_btn, true);
		
		var sell_btn_label = _sell_btn.transform.Find("tf").Find("Label").GetComponent<UILabel>();
		sell_btn_label.text = tower.stats.sell_price.ToString();

        var access_opened = false;
        // With no access record, access_opened stays false, so any tower that has a next grade but
        // no record gets the low-level button.
        access_struct access = main.instance.get_access( tower.next_grade );
        if(access != null) {
            access_opened = main.instance.stats.IsAccessOpened( access );
        }
		
		// Checked in this order: an empty next_grade gives the max button, closed access gives
		// low-level, a price above energy gives not-enough with the price, and otherwise upgrade
		// with the price.
		if(tower.next_grade.Length == 0) {
			NGUITools.SetActive(_upgrade_btn, false);
			NGUITools.SetActive(_not_enough_btn, false);
			NGUITools.SetActive(_low_level_btn, false);
			
			NGUITools.SetActive(_max_btn, true);
			
			NGUITools.SetActive(_accept_btn, false);
			NGUITools.SetActive(_decline_btn, false);
		} else if(!access_opened) {
            NGUITools.SetActive(_upgrade_btn, false);
            NGUITools.SetActive(_not_enough_btn, false);
            NGUITools.SetActive(_max_btn, false);
            
            NGUITools.SetActive(_low_level_btn, true);

			NGUITools.SetActive(_accept_btn, false);
			NGUITools.SetActive(_decline_btn, false);
		}
		else {
			if(price > game.instance.get_level().energy) {
				NGUITools.SetActive(_upgrade_btn, false);
				NGUITools.SetActive(_max_btn, false);
				NGUITools.SetActive(_low_level_btn, false);

                NGUITools.SetActive(_not_enough_btn, true);

				NGUITools.SetActive(_accept_btn, false);
				NGUITools.SetActive(_decline_btn, false);

				var label = _not_enough_btn.transform.Find("tf").Find("Label").GetComponent<UILabel>();
				label.text = price.ToString();
			} else {
				NGUITools.SetActive(_max_btn, false);
				NGUITools.SetActive(_low_level_btn, false);
				NGUITools.SetActive(_not_enough_btn, false);

				NGUITools.SetActive(_upgrade_btn, true);

				NGUITools.SetActive(_accept_btn, false);
				NGUITools.SetActive(_decline_btn, false);

				var label = _upgrade_btn.transform.Find("tf").Find("Label").GetComponent<UILabel>();
				label.text = price.ToString();
			}
		}
	}
	
	protected void _on_tween_complete(UITweener popup) {
		Destroy( ((TweenTransform)popup).to.gameObject );
		Destroy(popup.gameObject);
	}

	protected void _on_pause_btn_click(GameObject btn) {
		game.instance.get_level().toggle_pause();
		_update_time_btns();
	}

	protected void _on_real_money_changed(int value) {
		var label = real_tf.GetComponent<UILabel>(); 
		label.text = value.ToString();

		// The currency value is passed on, but _update_buffs_tfs only resets every buff label to
		// the normal colour.
		_update_buffs_tfs(value);
	}

    protected void _on_research_money_changed(int value) {
        // Returns early when no research label is assigned.
        if(research_tf == null)
            return;

		var label = research_tf.GetComponent<UILabel>(); 
		label.text = value.ToString();
	}

	protected void _update_buffs_tfs(int current_currency) {
		foreach(Transform trans in buffs_panel.transform) {
			var label = trans.Find("tf").Find("Label").GetComponent<UILabel>();
			label.color = normal_font_color;
		}
	}


	protected void _on_energy_changed(int value) {
		var label = energy_tf.GetComponent<UILabel>();
		label.text = value.ToString();

		// If a tower's buttons are open, they are re-evaluated so that upgrade and not-enough swap
		// as energy crosses the upgrade price.
		if(_action_target != null) { // update btns with this call
			_update_tower_action_btn(_action_target.GetComponent<building>()); 
		}
			
		_update_tower_btns();
        // Calls update_buffs_btn after the energy update.
        update_buffs_btn();
	}

	protected void _on_base_hp_changed(int value) {
		var label = hp_tf.GetComponent<UILabel>();
		label.text = value.ToString();
        // Calls update_buffs_btn after the hp update; repair's availability depends on hp being at
        // its maximum.
        update_buffs_btn();
    }

    protected void _on_wave_changed(int wave_num) {
		_update_waves_tf(wave_num);
		_show_wave_info_window(wave_num);
	}

	protected void _show_wave_info_window(int wave_num) {
        // Never shown during the tutorial, or once base hp has reached 0.
        if(main.is_in_tutorial)
            return;
        
		var level = game.instance.get_level();
		if(level.hp <= 0)
			return;
		// The game is paused and input is limited to the window layer until
		// _on_wave_info_window_close reverses both.
		level.speed_state = level.speed_states.PAUSED;

		show_overlay();
		_lock_for_layer("UIWindows");
		// Clicking the overlay is routed to the close button in _on_overlay_click, so both ways of
		// closing reach the same close callback.
		UIEventListener.Get(overlay_tex).onClick += _on_overlay_click;
		// wave_num counts from 1, so waves[wave_num-1] is that wave's data; a value of 0 would
		// index out of range.
		wave_info_window.show( wave_num, game.instance.get_level().waves[wave_num-1], _on_wave_info_window_close );
	}

	protected void _on_overlay_click(GameObject overlay) {
		wave_info_window.close_btn.SendMessage("OnClick");
	}

	protected void _on_wave_info_window_close() {
		var level = game.instance.get_level();

		// Unsubscribing here keeps the next show from adding a second overlay handler.
		UIEventListener.Get(overlay_tex).onClick -= _on_overlay_click;

		// Always resumes at NORMAL speed, whatever the speed was before.
		level.speed_state = level.speed_states.NORMAL;
		_update_time_btns();
		hide_overlay();

		_lock_for_layer("GUI");
		
		// The countdown is skipped once, for the first wave after loading, and the flag is cleared
		// so later waves play it.
		if(level.is_first_wave_after_loading) {
			level.is_first_wave_after_loading = false;
		} else {
			counter.play();
		}
	}
	
	protected void _update_waves_tf(int wave_num) {
		var waves_label = waves_tf.GetComponent<UILabel>();

		var params_list = new Dictionary<string, string>();
		var waves_amount = game.instance.get_level().waves.Length.ToString();
		// Fills the localised text's "value" macro with "current/total", e.g. "3/12".
		params_list.Add("value", wave_num + "/" + waves_amount );
		
		waves_label.text = string_ex.process_macro( Localization.instance.Get( waves_tf.GetComponent<UILocalize>().key ), params_list );
	}

	protected Vector2 _get_drag_vector() {
		// Edge scrolling: within 200 px of an edge, 3 units are added toward that edge, and in
		// corners both axes are set. With the mouse at (50, 500) on a 1024x768 screen the result
		// is (-3, 0).
		var min_shift = 200f;
		var speed = 3f;
		
		Vector2 drag_vector = new Vector2();
		if(Input.mousePosition.x < min_shift)
			drag_vector.x -= speed;
		
		if(Input.mousePosition.y < min_shift)
			drag_vector.y -= speed;
		
		if(Input.mousePosition.x > Screen.width - min_shift)
			drag_vector.x += speed;
		
		if(Input.mousePosition.y > Screen.height - min_shift)
			drag_vector.y += speed;
		
		return drag_vector;
	}

	public override void Update() {
        base.Update();

		// While aiming an airstrike, a held press moves the radius sprite with the mouse at z -200
		// and scrolls the camera near the screen edges; a released press hides the sprite.
		if(is_airstrike_buff_selected) {
			// button wasn't tapped. may be button pressed
			if(_is_button_pressed) {
				tower_radius.transform.position = new Vector3(game.instance.main_camera.mouse_position().x, 
														  	  game.instance.main_camera.mouse_position().y, 
													  	      -200);
				var drag_vector = _get_drag_vector();
				if(drag_vector.x != 0f || drag_vector.y != 0f) {
					game.instance.main_camera.drag( drag_vector );
				}
			} else {
				tower_radius.renderer.enabled = false;
			}
		}

        // Uses an index and ElementAt so that no foreach over Keys is open while the loop writes
        // values.
        for(int i=0; i<_ico_to_cd.Keys.Count; i++) {
            var ico = _ico_to_cd.Keys.ElementAt(i);

            // -1 is set when a buff is used. It is reset to 0 and advanced, which leaves a
            // positive value, so later frames take the normal path below.
            if(_ico_to_cd[ico] == -1f) { // cooldown did not started. but it should
                _ico_to_cd[ico] = 0f;
                _update_cooldown_tween( ico );
            }

            if(_ico_to_cd[ico] != 0f) { // this skill is in cooldown
                _update_cooldown_tween( ico );
            }
        }
	}
	
	protected void _update_cooldown_tween(UIFilledSprite hider) {
		// Adds the frame time and shrinks the cover as time passes. With a 30 s cooldown and 12 s
		// elapsed, fillAmount = 1 - 12/30 = 0.6.
		_ico_to_cd[hider] += Time.deltaTime;
        // At the end of a cooldown the value goes back to 0 (ready) and update_buffs_btn decides
        // whether the cover must stay because the buff has no use right now.
        if(_ico_to_cd[hider] >= main.instance.skills_cooldown) {
            NGUITools.SetActive( hider.gameObject, false );
            update_buffs_btn();
            hider.fillAmount = 1f;
            _ico_to_cd[hider] = 0f;
        } else {
            hider.fillAmount = 1f - (_ico_to_cd[hider] / main.instance.skills_cooldown);
        }
	}

    public Bounds avaible_pointer_area {
        get{
            // Computed on first read and cached; later changes to the screen size or the anchored
            // widgets are not picked up.
            if(_avaible_pointer_area == null)
                _avaible_pointer_area = _setup_avaible_pointer_area();

            return _avaible_pointer_area.Value;
        }
    }

    protected Bounds _setup_avaible_pointer_area() {
        float top_max_height = 0f;
        float bot_max_height = 0f;

        // Finds the tallest widget anchored to the top and the tallest anchored to the bottom,
        // measured as their distance from their anchor.
        ngui_ex.iterate_over_childs_ngui_childs<UIAnchor>(this.gameObject, (a)=>{
            if(a.side == UIAnchor.Side.Top ||
               a.side == UIAnchor.Side.TopLeft ||
               a.side == UIAnchor.Side.TopRight) {
                var bounds = NGUIMath.CalculateRelativeWidgetBounds( a.transform );
                var height = Mathf.Abs( bounds.min.y );
                if(height > top_max_height)
                    top_max_height = height;
            }

            if(a.side == UIAnchor.Side.Bottom ||
               a.side == UIAnchor.Side.BottomLeft ||
               a.side == UIAnchor.Side.BottomRight) {
                var bounds = NGUIMath.CalculateRelativeWidgetBounds( a.transform );
                var height = Mathf.Abs( bounds.max.y );
                if(height > bot_max_height)
                    bot_max_height = height;
            }
        });

        // For a 1024x768 screen with top 100 and bottom 60: size (1024, 608), centre y = 384 - 40
        // = 344, centre (512, 344). Screen.width / 2 is integer division.
        Vector2 bounds_size = new Vector2(Screen.width, Screen.height - (top_max_height + bot_max_height));
        // offset this area to top to make it sit in the center of the widget
        Vector2 bounds_position = new Vector2(0, -(top_max_height - bot_max_height));
        // offset to the middle of the screen
        bounds_position += new Vector2(Screen.width / 2, Screen.height / 2);
        return new Bounds(bounds_position, bounds_size);
    }

	public void process_airstrike_selection(bool is_pressed) {
		if(is_pressed) {
			// On press the radius sprite jumps to the mouse and is scaled to the airstrike radius:
			// the factor is radius/width*2, e.g. radius 150 over a measured width of 100 gives 3.
			tower_radius.transform.position = game.instance.main_camera.mouse_position();
            var radius = ((airstrike_buff)main.instance.get_buff(base_buff_struct.buff_types.airstrike)).visual_attack_radius;
			var current_diameter = tower_radius.GetComponent<tk2dSprite>().GetBounds().size.x;
			tower_radius.transform.localScale = new Vector3(radius / current_diameter * 2, radius / current_diameter * 2, 1);
		} else {
			// Release fires the airstrike. If the game accepts it, the airstrike button's cooldown
			// starts at -1 as for other buffs; in either case aiming mode ends.
			if(game.instance.use_skill(base_buff_struct.buff_types.airstrike)) {
                // First throws if no airstrike button exists.
                UIFilledSprite cooldown_ico = _ico_to_cd.Keys.First((a)=>{ 
                    return _buff_btn_to_enum(a.transform.parent.name) == base_buff_struct.buff_types.airstrike;
                });
				_ico_to_cd[cooldown_ico] = -1;
				NGUITools.SetActive(cooldown_ico.gameObject, true);
			}
			is_airstrike_buff_selected = false;
		}
		// The sprite shows only while the press is held.
		_is_button_pressed = is_pressed;
		tower_radius.transform.renderer.enabled = is_pressed;
	}

    public void write_save_data(PFBinaryWriter writer) {
        // Layout: the entry count, then for each entry whether the cover is active, the buff type
        // and the cooldown value. load_save_data reads them back as bool, Int32 and Single in this
        // order.
        writer.Write(_ico_to_cd.Keys.Count);
        foreach(UIFilledSprite ico in _ico_to_cd.Keys) {
            writer.Write(NGUITools.GetActive(ico.gameObject));
            writer.Write( _buff_btn_to_enum(ico.transform.parent.name) );
            writer.Write(_ico_to_cd[ico]);
        }
    }

    public void load_save_data(PFBinaryReader reader) {
        // Ensures the buttons and their dictionary keys exist before the saved values are mapped
        // onto them, since the load may come before Start.
        _init_buffs_panel();

        var length = reader.ReadInt32();
        for(int i=0; i<length; i++) {
            var active = reader.ReadBoolean();
            var type = (base_buff_struct.buff_types)reader.ReadInt32();
            var cd = reader.ReadSingle();

            // Entries are matched by buff type, not by position, so the save order need not match
            // the button order. First throws for a type that has no button.
            UIFilledSprite hider = _ico_to_cd.Keys.First((a)=>{
                return _buff_btn_to_enum(a.transform.parent.name) == type;
            });

            NGUITools.SetActive(hider.gameObject, active);

            // A saved -1 or elapsed time resumes the cooldown in the next Update.
            _ico_to_cd[hider] = cd;
        }
    }

    protected void _detach_tower_radius() {
		// Hides the sprite and moves it under the game object so that destroying a tower or
		// preview does not destroy it.
		tower_radius.renderer.enabled = false;
		tower_radius.transform.parent = game.instance.transform;
    }

    protected void _attach_tower_radius(GameObject tower) {
		var building = tower.GetComponent<building>();
		// Centres the sprite on the tower's central point, forces world z -300 to draw it in
		// front, then scales it so its width is twice max_distance.
		tower_radius.transform.parent = tower.transform;
		tower_radius.transform.localPosition = building.tower_central_point;
		var pos = tower_radius.transform.position;
		tower_radius.transform.position = new Vector3(pos.x, pos.y, -300);
		tower_radius.renderer.enabled = true;
		
		var current_diameter = tower_radius.GetComponent<tk2dSprite>().GetBounds().size.x;
		tower_radius.transform.localScale = new Vector3(building.max_distance / current_diameter * 2, building.max_distance / current_diameter * 2, 1);
	}

    protected Vector2 _preview_position {
        get{
            var current_game = game.instance;
            return current_game.get_level().tiles
                                           .get_tile_pos( _preview_grid_position );
        }
    }

    public void place_preview_at(Vector2 tile_coord) {
        // Throws when no preview exists, so a tower button must be clicked first.
        if(_tower_preview == null)
            throw new InvalidOperationException("Can't place tower preview when _tower_preview == null");

        _tower_preview.renderer.enabled = true;
        var building = _tower_preview.GetComponent<building>();
        building.set_position( game.instance.get_level().tiles.get_tile_pos(tile_coord) );
        building.tile_pos = tile_coord;
        
        // Set before show_building_buttons, whose preview branch then shows accept and decline.
        _is_tower_placed = true;
        show_building_buttons( _tower_preview );
        // Stored for _on_accept_btn_click, which places the building at this tile.
        _tower_preview_tile_coord = tile_coord;

        if(main.is_in_tutorial) {
            _change_tutor_hand_state( tutor_hand_states.pointing_tower_btn );
        }
    }

    public bool is_preview_active {
        get {
            return _tower_preview != null;
        }
    }

	protected Vector2 _preview_grid_position {
		get{
            var current_game = game.instance;
			return current_game.get_level().tiles
                                           .get_tile( current_game.main_camera.mouse_position() );
		}
	}

	protected void _on_settings_btn_click(GameObject btn) {
		// The first toggle pauses a running game but resumes a paused one, so the game is toggled
		// again if it is not paused afterwards. Either way the settings open while the game is
		// paused.
		_on_pause_btn_click(pause_btn);

        if(!game.instance.get_level().is_paused) {
            _on_pause_btn_click(pause_btn);
        }

        show_settings_window( _on_settings_close );
    }

    protected void _on_settings_close() {
        // Resumes on close if the game is still paused.
        if(game.instance.get_level().is_paused) {
            _on_pause_btn_click( pause_btn );
        }
    }
	
	public void show_lose_window() {
		_lock_for_layer("UIWindows");
        show_overlay();

		var lose_win = (GameObject)Instantiate(lose_window);
		lose_win.transform.parent = transform;
		lose_win.transform.localScale = Vector3.one;
        // The description label shows the current submission's title.
        lose_win.transform.Find("desc").gameObject.GetComponent<UILabel>()
               .text = main.instance
                           .get_submission( main.instance.stats.CurrentSubmissionId )
                           .title;

		var btns = lose_win.transform.Find("btns");
		UIEventListener.Get(btns.Find("menu_btn").gameObject).onClick += _on_to_menu_btn_click;
		UIEventListener.Get(btns.Find("restart_btn").gameObject).onClick += _on_restart_btn_click;
	}

	protected void _on_to_menu_btn_click(GameObject btn) {
        // -1 clears the current submission before returning to the map screen.
        main.instance.stats.CurrentSubmissionId = -1;
        main.instance.screen = main.Screens.map;
	}

	protected void _on_restart_btn_click(GameObject btn) {
        // The save is erased first so that the reloaded battle starts fresh instead of resuming.
        if(game_saved_data.is_save_data_exists)
        {
            game_saved_data.erase();
        }
		main.instance.screen = main.Screens.battle;
	}

    protected Vector2 screen_info {
        get {
            return new Vector2(Screen.width, Screen.height);
        }
    }

    public void start_tutorial() {
        // Invoked by method name after the configured delay; the name string must match the method
        // below.
        Invoke("_tutorial_start_wrapper", main.instance.tutorial_timeout_before_start);
    }

    protected void _tutorial_start_wrapper() {
        // we should load voiceover here, because we should know about language at this method
        _tutor_voice = new List<AudioClip>();
        // The English clips are used when the current language is "English"; any other language
        // gets the other folder.
        string resource_path = Localization.instance.currentLanguage == "English" ? tutorial_voice_eng_path : tutorial_voice_rus_path;
        // Loads 14 clips named 1 to 14; step N of the tutorial plays clip index N-1.
        for(int i=0; i<14; i++) {
            _tutor_voice.Add( (AudioClip)Resources.Load( resource_path + "/" + (i+1) ) );
        }

        var tutor_prefab = (GameObject)Resources.Load(tutorial_panel_prefab_path);
        _tutor_panel = ((GameObject)Instantiate(tutor_prefab))
                           .GetComponent<tutorial_panel>();
        _tutor_panel.transform.parent = transform.Find("Panel");
        _tutor_panel.transform.localScale = Vector3.one;
        // Step 1 starts the chain. Each panel close callback schedules the next step, mostly after
        // a delay from tutorial_time_between_dialogs.
        _tutor_panel.show(tutorial_panel.show_sides.left, "tutorial.step1", _show_base_tutor);
        _tutor_panel.play_voice( _tutor_voice[0] );

        // Later steps (8, 10, 13 and 14) are started by wave changes rather than by this chain.
        game.instance.get_units().on_wave_changed += _on_wave_changed_tutor;

        var tutor_arrow_prefab = (GameObject)Resources.Load(tutorial_arrow_prefab_path);
        _tutor_arrow = (GameObject)Instantiate(tutor_arrow_prefab);
        _tutor_arrow.transform.parent = transform.Find("Panel");
        _tutor_arrow.transform.localScale = tutor_arrow_prefab.transform.localScale;
        // The arrow and hand are created hidden under "Panel"; steps enable them when they point
        // at something.
        NGUITools.SetActive( _tutor_arrow, false );

        var hand_prefab = (GameObject)Resources.Load(tutorial_hand_prefab_path);
        _tutor_hand = (GameObject)Instantiate(hand_prefab);
        _tutor_hand.transform.parent = transform.Find("Panel");
        _tutor_hand.transform.localScale = Vector3.one;
        NGUITools.SetActive(_tutor_hand, false);
    }

    protected void _on_wave_changed_tutor(int wave_index) {
        Debug.Log("got event. data: " + wave_index);
        // Waves 2 to 5 each start one step. Any other index is only logged.
        if(wave_index == 2) _show_upgrade_tutor();
        if(wave_index == 3) _show_flying_tutor();
        if(wave_index == 4) _show_end_tutor();
        if(wave_index == 5) _show_abilities_tutor();
    }

    protected void _show_base_tutor() {
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[0], ()=>{
            _tutor_panel.play_voice( _tutor_voice[1] );
            _tutor_panel.show(tutorial_panel.show_sides.left, "tutorial.step2", _show_base_hp_tutor);
            // Step 2's arrow points at the main building's position.
            _tutor_arrow.GetComponent<flying_pointer_controller>().show( game.instance.get_level().main_build_position );
        });
    }

    protected void _show_base_hp_tutor() {
        _tutor_arrow.GetComponent<flying_pointer_controller>().hide();
        
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[1], ()=>{
            NGUITools.SetActive( _tutor_arrow, true );

            // Rotated 180 degrees and placed under the hp label's bottom edge, divided by the UI
            // scale to get local coordinates.
            _tutor_arrow.transform.rotation = Quaternion.Euler( new Vector3(0f, 0f, 180f) );

            var bounds = NGUIMath.CalculateRelativeWidgetBounds( transform, hp_tf.transform );
            _tutor_arrow.transform.localPosition = new Vector3(bounds.center.x,
                                                               bounds.center.y - bounds.extents.y)
                                                               / game.instance.ui.scale;

            _tutor_panel.play_voice( _tutor_voice[2] );
            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step3", _show_enemies_tutor);
        });
    }

    protected void _show_enemies_tutor() {
        _tutor_arrow.GetComponent<flying_pointer_controller>().hide();
        
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[2], ()=>{
            _tutor_panel.play_voice( _tutor_voice[3] );
            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step4", _show_act_tutor);
        });
    }

    protected void _show_act_tutor() {
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[3], ()=>{
            // Step 5 starts the first wave, index 0, as it is shown.
            game.instance.get_units().start_wave(0);
            _tutor_panel.play_voice( _tutor_voice[4] );
            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step5", _show_towers_tutor);
        });
    }    

    protected void _show_towers_tutor() {
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[4], ()=>{
            _change_tutor_hand_state( tutor_hand_states.pointing_tower_ico );

            // Grants the level's starting energy so the player can afford the tower the hand
            // points at.
            game.instance.get_level().energy += game.instance.get_level().start_energy;

            _tutor_panel.play_voice( _tutor_voice[5] );
            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step6", _show_building_tutor);
        
            // Unrotated here, and placed at the top edge of the tower panel.
            _tutor_arrow.transform.rotation = Quaternion.Euler( Vector3.zero );
            NGUITools.SetActive( _tutor_arrow, true );

            var bounds = NGUIMath.CalculateRelativeWidgetBounds( transform, towers_panel.transform );
            _tutor_arrow.transform.localPosition = new Vector3(bounds.center.x,
                                                               bounds.center.y + bounds.extents.y)
                                                               / game.instance.ui.scale;
        });
    }

    protected void _show_building_tutor() {
        _tutor_arrow.GetComponent<flying_pointer_controller>().hide();
        
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[5], ()=>{
            _tutor_panel.play_voice( _tutor_voice[6] );
            // No close callback: the chain stops here until the wave-2 event starts step 8.
            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step7");
        });       
    }

    protected void _show_waves_counter_tutor() {
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[6], ()=>{
            _tutor_panel.play_voice( _tutor_voice[8] );
            // Step 9 points the hand at the first building, and show_building_buttons then moves
            // it to the upgrade button.
            _change_tutor_hand_state( tutor_hand_states.pointing_tower );

            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step9");
        });       
    }

    protected void _show_upgrade_tutor() {
        _tutor_panel.play_voice( _tutor_voice[7] );
        _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step8", _show_waves_counter_tutor);
    }

    protected void _show_flying_tutor() {
        _tutor_panel.play_voice( _tutor_voice[9] );
        _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step10", _show_main_build_tutor);
    }

    protected void _show_main_build_tutor() {
        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[7], ()=>{
            NGUITools.SetActive( _tutor_arrow, true );

            _tutor_arrow.transform.rotation = Quaternion.Euler( new Vector3(0f, 0f, 180f) );

            var bounds = NGUIMath.CalculateRelativeWidgetBounds( transform, waves_tf.transform );
            // Points at the bottom edge of the waves label at z -1, rotated 180 degrees like the
            // hp arrow.
            _tutor_arrow.transform.localPosition = new Vector3(bounds.center.x,
                                                               bounds.center.y - bounds.extents.y,
                                                               -1f)
                                                               / game.instance.ui.scale;

            _tutor_panel.play_voice( _tutor_voice[10] );
            _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step11", _show_building_hint_tutor);
        });
    }

    protected void _show_building_hint_tutor() {
        NGUITools.SetActive( _tutor_arrow, false );

        main.get_timer().Add( main.instance.tutorial_time_between_dialogs[8], ()=>{
            _tutor_panel.play_voice( _tutor_voice[11] );
            // Step 12 also ends its chain; the remaining steps wait for waves 4 and 5.
            _tutor_panel.show(tutorial_panel.show_sides.left, "tutorial.step12");
        });
    }

    protected void _show_end_tutor() {
        _tutor_panel.play_voice( _tutor_voice[12] );
        // Step 13 points the hand at the airstrike button.
        _change_tutor_hand_state( tutor_hand_states.pointing_airstrike );
        _tutor_panel.show(tutorial_panel.show_sides.left, "tutorial.step13");
    }

    protected void _show_abilities_tutor() {
        _tutor_panel.play_voice( _tutor_voice[13] );
        _tutor_panel.show(tutorial_panel.show_sides.right, "tutorial.step14");
    }

    public void hide_tutor_hand() {
        _change_tutor_hand_state( tutor_hand_states.idle );
    }

    protected void _change_tutor_hand_state(tutor_hand_states state) {
        // Scale and rotation are reset every time so that the mirrored airstrike pose does not
        // carry over to other states.
        _tutor_hand.transform.localScale = Vector3.one;
        _tutor_hand.transform.rotation = Quaternion.identity;

        Debug.Log("changing hand state: " + state);
        switch(state) {
            case tutor_hand_states.idle:
                _tutor_hand.GetComponent<flying_pointer_controller>().hide();
            break;

            case tutor_hand_states.pointing_enemies:
                Transform point_unit = null;
                var units = new List<Transform>();
                foreach(Transform ch in game.instance.get_units().transform) {
                    if(ch.GetComponent<unit>() != null) {
                        units.Add( ch );
                    }
                }
                // With no units, the hand is hidden and the method returns before the new state is
                // stored, so _tutor_hand_state keeps its previous value.
                if(units.Count == 0) {
                    NGUITools.SetActive( _tutor_hand, false );
                    return;
                }
                
                // Random.Range with ints excludes the upper bound, so any unit in the list can be
                // picked.
                point_unit = units[ UnityEngine.Random.Range(0, units.Count) ];
                
                if(point_unit != null) {
                    _tutor_hand.GetComponent<flying_pointer_controller>().show( point_unit, false, false );
                    NGUITools.SetActive( _tutor_hand, true );
                } else {
                    NGUITools.SetActive( _tutor_hand, false );
                }
            break;

            case tutor_hand_states.pointing_airstrike:
                Transform airstrike_btn_transform = buffs_panel.transform.Find("airstrike").Find("Background");
                var airstrike_btn_bounds = NGUIMath.CalculateRelativeWidgetBounds( transform, airstrike_btn_transform );
                _tutor_hand.transform.localPosition = new Vector3(airstrike_btn_bounds.center.x,
                                                                  airstrike_btn_bounds.center.y,
                                                                  -1f)
                                                                  / game.instance.ui.scale;

                // Mirrors the hand horizontally with a -1 x scale.
                _tutor_hand.transform.localScale = new Vector3(-1f, 1, 1);
                NGUITools.SetActive(_tutor_hand, true);
            break;

            case tutor_hand_states.pointing_tower_ico:
                // The icon step always targets the button named "machinegun".
                var tower_btn_bounds = NGUIMath.CalculateRelativeWidgetBounds( transform, towers_panel.transform.Find("machinegun").Find("tower_ico") );
                _tutor_hand.transform.localPosition = (tower_btn_bounds.center) / scale;

                NGUITools.SetActive( _tutor_hand, true );
            break;

            case tutor_hand_states.pointing_tower_btn:
                // show on build btn
                Vector3 point_to;
                if(_tutor_hand_state == tutor_hand_states.pointing_tower) {
                    Debug.Log("showing on upgrade btn");
                    point_to = _upgrade_btn.transform.position;
                    Debug.Log( point_to );
                } else {
                    Debug.Log("showing on accept btn");
                    point_to = _accept_btn.transform.position;
                    Debug.Log( point_to );
                }
                
                _tutor_hand.GetComponent<flying_pointer_controller>().show( point_to, false, false, null );
                
                NGUITools.SetActive( _tutor_hand, true );
            break;

            case tutor_hand_states.pointing_tile:
                // The tile is configured in main.instance.tutorial_tile_position and converted to
                // a world position.
                Vector2 target_position = game.instance.get_level().tiles
                                                      .get_tile_pos( main.instance.tutorial_tile_position );
                _tutor_hand.GetComponent<flying_pointer_controller>().show( target_position, false, false, null );

                NGUITools.SetActive( _tutor_hand, true );
            break;

            case tutor_hand_states.pointing_tower:
                // Picks the first key of the buildings dictionary; with no buildings nothing is
                // shown, but the state is still stored.
                if(game.instance.get_level().buildings.Keys.Count > 0) {
                    var first_tower_position = game.instance.get_level().buildings.Keys.First();
                    _tutor_hand.GetComponent<flying_pointer_controller>().show( game.instance.get_level().buildings[first_tower_position]
                                                                                                         .transform, false, false );
                    NGUITools.SetActive( _tutor_hand, true );
                }
            break;
        }

        _tutor_hand_state = state;
    }
}
