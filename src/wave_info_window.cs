/*
 * Popup that lists the unit types in a wave. show collapses the wave's items into unique types and
 * counts hidden ones separately. It then toggles the flying-units warning, builds one preview per
 * type with hidden ones first, and widens the frame when there are more than three previews.
 * Closing destroys the previews, hides the window and runs the caller's callback. Update advances
 * preview animations by real time, so they keep playing while game time is paused.
 */
using System.Collections.Generic;
using UnityEngine;

public class wave_info_window : MonoBehaviour
{
	public delegate void on_wave_info_window_close_delegate();
	
	public UILabel window_title;
	public UILabel air_units_warning_title;
	public GameObject unit_preview_prefab;
	public GameObject close_btn;
	
	public UIGrid previews_container;
	
	public UISlicedSprite filler1;
	public UISlicedSprite filler2;
	public UISlicedSprite border;
	
	protected on_wave_info_window_close_delegate _close_callback;
	protected int _hidden_units_count;
	protected int _max_wave_count;
	protected bool _is_flying_units_exists;
	
	protected Vector3 _fillers_default_scale;
	protected Vector3 _border_default_scale;
	protected Vector3 _close_btn_default_pos;
	
	protected float _real_time_since_start;
	
	/// <summary>
	/// The default scales and button position are captured before any resize, so _resize can always
	/// measure from them.
	/// </summary>
	void Start()
	{
		_fillers_default_scale = filler1.transform.localScale;
		_border_default_scale = border.transform.localScale;
		_close_btn_default_pos = close_btn.transform.localPosition;
		
		NGUITools.SetActive(gameObject, false);
		UIEventListener.Get(close_btn).onClick += _on_close_btn_click;
		
		// The total wave count is read once, for the title.
		_max_wave_count = game.instance.get_level().waves.Length;
		_real_time_since_start = Time.realtimeSinceStartup;
	}
	
	void Update()
	{
		// animation update. we manually push current difference to animations animation, because on pause scale = 0
		float dif = Time.realtimeSinceStartup - _real_time_since_start;
		
		// The baseline moves forward every frame even while the window is hidden, so reopening
		// does not replay the hidden time as one large step.
		if (gameObject.activeSelf && dif > 0) {
			foreach (Transform item in previews_container.transform) {
				tk2dAnimatedSprite sprite = item.GetComponentInChildren<tk2dAnimatedSprite>();
				
				if (sprite != null) {
					sprite.UpdateAnimation(dif); 
				}
			}
		}
		
		// remember time since last check
		_real_time_since_start += dif;
	}
	
	protected void _resize()
	{
		// With five previews and cellWidth 100, the fillers and border widen by 200 and the close
		// button moves 100 to the right, half the growth.
		if (previews_container.transform.childCount > 3) {
			Vector3 increase = new Vector3(previews_container.cellWidth * (previews_container.transform.childCount - 3), 0);
			
			// fillers and border must be streched. close btn must be moved
			filler1.transform.localScale = new Vector3(_fillers_default_scale.x + increase.x, filler1.transform.localScale.y, 1f);
			filler2.transform.localScale = new Vector3(_fillers_default_scale.x + increase.x, filler2.transform.localScale.y, 1f);
			border.transform.localScale = new Vector3(_border_default_scale.x + increase.x, border.transform.localScale.y, 1f);
			
			close_btn.transform.localPosition = _close_btn_default_pos + (increase / 2);
		} else {
			// no strechering
			filler1.transform.localScale = new Vector3(_fillers_default_scale.x, filler1.transform.localScale.y, 1f);
			filler2.transform.localScale = new Vector3(_fillers_default_scale.x, filler2.transform.localScale.y, 1f);
			// The border returns to its whole default scale, not just its width.
			border.transform.localScale = _border_default_scale;
			
			close_btn.transform.localPosition = _close_btn_default_pos;
		}
	}
	
	protected void _on_close_btn_click(GameObject btn)
	{
		_close();
	}

	public bool is_opened {
		// The window counts as open exactly while its GameObject is active.
		get { return gameObject.activeSelf; }
	}
	
	public void show(int wave_index, unit_wave wave, on_wave_info_window_close_delegate callback)
	{
		NGUITools.SetActive(gameObject, true);
		window_title.text = string.Format(Localization.instance.Get("wave_info_window.title"), (wave_index), _max_wave_count);
		
		_close_callback = callback;
		
		// gather units
		List<unit.unit_prefab> gathered = new List<unit.unit_prefab>();
		List<unit.unit_prefab> hidden = new List<unit.unit_prefab>();
		
		// The counts are reset on each show, because the window is reused across waves.
		_hidden_units_count = 0;
		_is_flying_units_exists = false;
		
		foreach (unit_wave_item item in wave.items) {
			unit.unit_prefab enum_type = item.unit_prefab;
			
			// this two units must be represent by same object
			if (enum_type == unit.unit_prefab.Zombie2) {
				enum_type = unit.unit_prefab.Zombie;
			}
		
			// dread spawn also represented be dread
			if (enum_type == unit.unit_prefab.DREAD_SPAWN) {
				enum_type = unit.unit_prefab.DREAD;
			}
			
			// Each hidden type counts once, so it gets one unknown preview however many of its
			// items the wave holds.
			if (!gathered.Contains(enum_type) && !hidden.Contains(enum_type)) {
				if (item.is_hidden_in_wave_info) {
					hidden.Add(enum_type);
					_hidden_units_count ++;
				} else {
					gathered.Add(enum_type);
					
					// Flying is checked on the item's own prefab, not on the merged type.
					if (unit.enum_to_prefab(item.unit_prefab).GetComponent<unit>().is_flying==true) {
						_is_flying_units_exists = true;
					}
				}
			}
		}
		
		NGUITools.SetActive(air_units_warning_title.gameObject, _is_flying_units_exists);
		
		// generate previews
		_setup_previews(gathered);
		
		// resize background and fillers to fit to unit count
		_resize();
	}
	
	protected void _setup_previews(List<unit.unit_prefab> prefabs)
	{
		// hidden units first
		for (int i = 0; i < _hidden_units_count; i++) {
			GameObject go = _generate_unit_preview();
			go.GetComponent<wave_info_window_item>().load();
		}
		
		// regular - next
		foreach (unit.unit_prefab item in prefabs) {
			GameObject go = _generate_unit_preview();
			go.GetComponent<wave_info_window_item>().load(item);
		}
		
		// Centres the row: four previews with cellWidth 100 put the container at -150, half the
		// row width less half a cell.
		previews_container.transform.localPosition = new Vector3(
			- (previews_container.transform.childCount * previews_container.cellWidth) / 2f + previews_container.cellWidth / 2f
			, 0, 0
		);
		
		previews_container.Reposition();
	}
	
	protected GameObject _generate_unit_preview()
	{
		GameObject go = Instantiate(unit_preview_prefab) as GameObject;
		go.transform.parent = previews_container.transform;
		
		return go;
	}
	
	protected void _close()
	{
		foreach (Transform item in previews_container.transform) {
			Destroy(item.gameObject);
		}
	
		NGUITools.SetActive(gameObject, false);
		
		// The callback is optional; a null one just skips notification.
		if (_close_callback != null) {
			_close_callback();
		}
	}
}
