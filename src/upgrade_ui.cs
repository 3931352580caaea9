/*
 * Runs the tower upgrade screen. There is one preview sprite per game.towers_name value, laid out
 * along an elliptical arc that the player drags sideways. Each Update snaps the arc to the nearest
 * step when it is not pressed, moves the previews, and fades and scales each one by its angle. The
 * preview nearest 90 degrees becomes the selection, and _update_selection fills the panels for it:
 * a description and opening price while locked, the HP gain for main_build, or stat differences
 * for the other towers. The upgrade button unlocks through main.instance.stats, and the buy-all
 * button runs a product lookup and then a purchase through bank_controller before it unlocks every
 * eligible access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class upgrade_ui : base_ui {
	/// <summary>
	/// Fade span for _update_towers: with 180, a preview at 90 degrees gets alpha 1 and one at 0 or
	/// 180 degrees gets alpha 0.
	/// </summary>
	public int invisible_angle = 180;
	public Color upgrade_with_increase_color;
	public Color upgrade_without_increase_color;
	public int pxls_between_labels;
	public float scroll_koef;
	public int slideback_velocity;
	/// <summary>
	/// Offset in degrees added to both ends of the arc. Dragging and _slide_to_closest change it,
	/// and _update_position clamps it to -90..90.
	/// </summary>
	public float ellipse_scroll;
	public Vector2 ellipse_size = new Vector2();
	public Vector2 ellipse_center = new Vector2();
	/// <summary>
	/// The arc's start (x) and end (y) angles in degrees, before ellipse_scroll is added.
	/// </summary>
	public Vector2 ellipse_angles = new Vector2 ();
	public GameObject coming_soon_panel;

	public GameObject buy_all_btn;

	public GameObject info_panel;
	
	public GameObject description_panel;
	public 	UIPanel upgrade_info_panel;
	public tk2dAnimatedSprite	next_grade_sprite_info;

	public GameObject radius_label_tf;
	public GameObject damage_label_tf;
	public GameObject targets_label_tf;
	public GameObject aspd_label_tf;
	public GameObject freeze_strength_label_tf;
	public GameObject freeze_length_label_tf;

	public UILabel		radius_tf;
	public UILabel		damage_tf;
	public UILabel		targets_tf;
	public UILabel		aspd_tf;
	public UILabel 		freeze_strength_tf;
	public UILabel		freeze_length_tf;

	public UILabel 		needs_tf_1;
	public UILabel		needs_tf_2;

	public GameObject	base_info_panel;
	public UILabel 		base_hp_label;
	public UILabel		base_hp_value;

	public UILabel 		price_tf;
	public GameObject	back_btn;
	public GameObject	buildings_place;
	public GameObject	real_money_tf;
	public GameObject	upgrade_price_tf;
	public GameObject	upgrade_btn;
	public GameObject	cur_tower_name;
	public GameObject 	towers_sprites;

	protected UILabel	_research_money_label;
	protected UILabel 	_upgrade_money_label;
	protected UILabel	_cur_tower_label;
	/// <summary>
	/// True while the buildings area is pressed; while it is true, Update stops sliding back so the
	/// drag alone moves the arc.
	/// </summary>
	protected bool 		_is_user_control;
	/// <summary>
	/// Angle step between neighbouring previews, fixed in Start. _towers_angles holds each
	/// preview's current angle, written by _update_position and read by _update_towers.
	/// </summary>
	protected float 	_delta_angle;
	protected float[]	_towers_angles;
	protected GameObject _current_tower;
	protected game.towers_name _cur_tower_enum;
	protected UILabel 	_cur_tower_name_label;
	protected UILocalize _upgrade_btn_localize;

	protected List<GameObject> _tower_previews = new List<GameObject>();

	public override	void Start () {
		base.Start ();
		UIEventListener.Get (back_btn).onClick += _on_back_btn_click;
		UIEventListener.Get (upgrade_btn).onClick += _on_upgrade_btn_click;
		_cur_tower_name_label = cur_tower_name.GetComponent<UILabel> ();
		_research_money_label = real_money_tf.GetComponent<UILabel> ();
		_upgrade_money_label = upgrade_price_tf.GetComponent<UILabel> ();
		_cur_tower_label = cur_tower_name.GetComponent<UILabel>();
		main.instance.stats.on_research_money_changed += _on_research_money_changed;
		_on_research_money_changed (main.instance.stats.ResearchMoney);
		UIEventListener.Get (buildings_place).onPress += _on_buildings_press;
		UIEventListener.Get (buildings_place).onDrag += _on_buildings_drag;
		UIEventListener.Get(buy_all_btn).onClick += _on_buy_all_btn_click;
		_upgrade_btn_localize = upgrade_btn.transform.Find ("Label").gameObject.GetComponent<UILocalize>();

		// The previews must exist first, because their count sets _delta_angle and the size of
		// _towers_angles. _update_position must fill the angles before _update_towers reads them.
		_generate_towers_preview ();
		float left = ellipse_angles.x + ellipse_scroll;
		float right = ellipse_angles.y + ellipse_scroll;
		// The scroll cancels out of the difference. E.g. angles (180, 0) with 7 previews give a
		// step of 180 / 6 = 30.
		_delta_angle = (left - right)/(_tower_previews.Count - 1);
		_towers_angles = new float[_tower_previews.Count];
		_update_position ();
		_update_towers ();
		// Starts the arc at the first tower that can be unlocked now; the next Update positions
		// the previews for it.
		ellipse_scroll = _get_tower_angle();
		_check_buy_all_btn();

		_adjust_tfs();
	}

	/// <summary>
	/// Finds the first preview, in enum order, whose tower IsCanUnlockAccess reports as success,
	/// and returns -90 plus 30 for each preview before it. E.g. index 2 gives -30. When no tower
	/// qualifies, it returns 0.
	/// </summary>
	protected int _get_tower_angle () {
		int first_buyable_tower_idx = -1;
		for (int i = 0; i < _tower_previews.Count; i++) {
			string tower = _tower_previews[i].GetComponent<tk2dAnimatedSprite>().CurrentClip.name.extract_letters(true);
			game.towers_name cur_tower = (game.towers_name) System.Enum.Parse(typeof(game.towers_name), tower);
			player_stats.AccessUnlockResults unlock_status = main.instance.stats.IsCanUnlockAccess(cur_tower);
			if (unlock_status == player_stats.AccessUnlockResults.success) {
				first_buyable_tower_idx = i;
				break;			
			}
		}

		int angle = -90;
		if (first_buyable_tower_idx < 0) return 0; //купили всё
		for (int i = 0; i < first_buyable_tower_idx; i++) {
				angle += 30;
		}
		return angle;
	}

	protected void _check_buy_all_btn () {
		bool is_can_buy = false;
		foreach (access_struct access in main.instance.accesses) {
			// Accesses whose completed_mission_id is -10 are left out. The button shows only while
			// at least one other access is still unopened.
			if (access.needs.completed_mission_id != -10 && !main.instance.stats.IsAccessOpened(access)) {
				is_can_buy = true;
			}
		}
		NGUITools.SetActive(buy_all_btn, is_can_buy);
	}

	protected void _on_buy_all_btn_click (GameObject btn) {
		show_loading(true);
		// Looks up the single buy-all product first; only a successful lookup goes on to the
		// purchase, and the loading overlay is shown again for it.
		string[] ids = { main.instance.buy_all_in_app_id};
		main.instance.bank_controller.get_products(_on_product_list_recieved, ids);
	}

	protected void _on_product_list_recieved (bank_manager.product_retrieve_results result, List<GoogleSkuInfo> products) {
		hide_loading ();
		switch (result) {
		case bank_manager.product_retrieve_results.success:
				show_loading(true);
				main.instance.bank_controller.purchase (_on_purchase_request_done, main.instance.buy_all_in_app_id);
			break;
		}
	}

	protected void _on_purchase_request_done (bank_manager.product_purchase_results result, string product_identifier) {
		hide_loading ();
		switch (result) {
		case bank_manager.product_purchase_results.success:
				// The earned-event flag stays set for the whole unlock loop and is cleared right
				// after it.
				main.instance.stats.AchievmentProgress.is_suppress_earned_event = true;
				foreach(access_struct access in main.instance.accesses) {
					if (access.needs.completed_mission_id != -10) {
						main.instance.stats.UnlockAccess (access.id, true);
					}
				}
				main.instance.stats.AchievmentProgress.is_suppress_earned_event = false;
				_check_buy_all_btn ();
				// Each forced call makes that preview current, so the last one stays selected
				// until _update_position reaches a different preview near 90 degrees.
				foreach (GameObject cur_gm in _tower_previews) {
					_update_selection(cur_gm, true);
				}
				player_saved_data.save ();
				main.pfsapi.EventStart(PFEvent.E_BANK, 3, 7, 0,0,0);
			break;
		}
	}

	protected void _adjust_tfs () {
		_adjust_tf (base_hp_label.gameObject, base_hp_value);
		_adjust_tf (radius_label_tf, radius_tf);
		_adjust_tf (damage_label_tf, damage_tf);
		_adjust_tf (targets_label_tf, targets_tf);
		_adjust_tf (aspd_label_tf, aspd_tf);
		_adjust_tf (freeze_length_label_tf, freeze_length_tf);
		_adjust_tf (freeze_strength_label_tf, freeze_strength_tf);
	}

	/// <summary>
	/// Localizes the caption first, so its width is measured on the current language's text. The
	/// value label is then placed that width plus pxls_between_labels to its right, on the same y
	/// and z.
	/// </summary>
	protected void _adjust_tf (GameObject parent, UILabel child) {
		UILabel parent_tf = parent.GetComponent <UILabel>();
		parent_tf.GetComponent<UILocalize>().Localize();
		child.gameObject.transform.localPosition = new Vector3 (parent.transform.localPosition.x + _tf_size(parent_tf) + pxls_between_labels, parent.transform.localPosition.y, parent.transform.localPosition.z);
	}

	protected float _tf_size (UILabel tf) {
		// Width of the printed text in font units, multiplied by the label's local x scale.
		return Vector2.Scale (tf.font.CalculatePrintedSize(tf.text, false, UIFont.SymbolStyle.None), tf.transform.localScale).x;
	}

	/// <summary>
	/// Fades and scales each preview by its angle. E.g. 90 degrees gives alpha 1 and scale 1.5, and
	/// 120 degrees gives alpha |60 / 90| = 0.67.
	/// </summary>
	protected void _update_towers () {
		for (int i = 0; i < _tower_previews.Count; i++) {
			float alpha, scale_koef, delta_angle;
			GameObject cur_preview = _tower_previews[i];
			delta_angle = Mathf.Abs (_towers_angles[i]);
			// An angle of exactly 0 is treated as 180, giving alpha 0.
			if (delta_angle == 0) {
				delta_angle = 180;
			}
			// Mirrors angles below 90 about 90, so 45 and 135 both give delta 135 and alpha 0.5.
			if (delta_angle < 90) {
				delta_angle = invisible_angle - delta_angle;
			}
			// invisible_angle / 2 is integer division.
			alpha = scale_koef = Mathf.Abs((invisible_angle - delta_angle)/(invisible_angle / 2));
			tk2dAnimatedSprite sprite = cur_preview.GetComponent<tk2dAnimatedSprite>();
			Color col = sprite.color;
			col.a = alpha; 
			cur_preview.transform.Find ("grade_levels_obj").gameObject.GetComponent<tk2dAnimatedSprite>().color = col;
			sprite.color = col;
			scale_koef *= 1.5f;
			cur_preview.transform.localScale = new Vector3 (scale_koef, scale_koef, 1);
		}
	}

	protected void _on_buildings_press (GameObject area, bool is_pressed) {
		_is_user_control = is_pressed;
	}

	protected void _generate_towers_preview () {
		System.Array enum_values = System.Enum.GetValues (typeof(game.towers_name));
		foreach (game.towers_name tower_type in enum_values) {
			GameObject preview = (GameObject) Instantiate (towers_sprites);
			preview.transform.parent = buildings_place.transform;
			preview.transform.localScale = Vector3.one;
			preview.transform.localPosition = Vector3.zero;
			preview.layer = LayerMask.NameToLayer ("GUI");
			string sprite;
			int grade = main.instance.stats.GetHighestAvaibleGrade(tower_type);
			_adjust_grade_info(preview, grade);
			//main build particular case
			if (tower_type == game.towers_name.main_build) {
				sprite = tower_type.ToString () + '1';
			} else {
				if (grade == 0) grade ++;
				sprite = tower_type.ToString () + grade;
			}
			// _get_tower_angle and _update_selection parse this clip name back into
			// game.towers_name, so the name must give an enum name after extract_letters.
			preview.GetComponent<tk2dAnimatedSprite>().Play (sprite);
			_tower_previews.Add (preview);
		}
	}


	protected void _set_needs_tf (string val, string val2 = "") {
		needs_tf_1.text = val;
		// An empty second value hides the second label.
		if (val2.Length == 0) {
			NGUITools.SetActive(needs_tf_2.gameObject, false);
		} else {
			NGUITools.SetActive(needs_tf_1.gameObject, true);
			NGUITools.SetActive(needs_tf_2.gameObject, true);
			needs_tf_2.text = val2;
		}
	}

	protected void _update_position () {
		// Keeps the arc within a half turn of its base position either way.
		if (ellipse_scroll > 90) ellipse_scroll = 90;
		if (ellipse_scroll < -90) ellipse_scroll = -90;
		int idx = 0;
		float left = ellipse_angles.x + ellipse_scroll;
		float right = ellipse_angles.y + ellipse_scroll;

		// The index check ends the loop once every preview has a position, whichever way
		// _delta_angle runs.
		for (float theta = left; theta <= right; theta += _delta_angle) {
			if (idx > _tower_previews.Count - 1) break;
			float x = ellipse_size.x * Mathf.Cos (Mathf.Deg2Rad * theta) + ellipse_center.x;
			float y = ellipse_size.y * Mathf.Sin (Mathf.Deg2Rad * theta) + ellipse_center.y;
			_tower_previews[idx].transform.localPosition = new Vector2(x, y);
			_towers_angles[idx] = theta;
			float delta_angle = Mathf.Abs(theta);
			// Selects the preview within half a step of 90 degrees; with a step of 30 that is
			// between 75 and 105 degrees.
			float right_border = 90f + Mathf.Abs(_delta_angle / 2);
			float left_border = 90f - Mathf.Abs(_delta_angle / 2);
			if (delta_angle < right_border && delta_angle > left_border) {
				_update_selection (_tower_previews [idx]);
			}
			idx++;
		}
		return;
	}

	public override void Update () {
		base.Update ();
		if (!_is_user_control) {
			_slide_to_closest ();
		}
		_update_position ();
		_update_towers ();
	}

	protected void _slide_to_closest () {
		// The nearest multiple of _delta_angle in degrees, truncated to int.
		int closest_angle = (int) (Mathf.RoundToInt(ellipse_scroll / _delta_angle) * _delta_angle);
		// Snaps to the target once the scroll is within one degree of it; this ends the slide.
		if (closest_angle + 1 > ellipse_scroll && closest_angle - 1 < ellipse_scroll) {
			ellipse_scroll = closest_angle;
			return;
		}

		// Truncation can leave the target off a multiple of 10, and it is then raised by one
		// degree; e.g. 67.5 becomes 67 and then 68.
		if (closest_angle % 10 != 0) {
			closest_angle++;
		}
		float real_velocity = slideback_velocity * Time.deltaTime;
		// Both branches move the scroll toward closest_angle by slideback_velocity degrees per
		// second.
		if (closest_angle > 0) {
			if (closest_angle > ellipse_scroll) {
				ellipse_scroll += real_velocity;
			} else {
				ellipse_scroll -= real_velocity;
			}
		} else {
			if (closest_angle < ellipse_scroll) {
				ellipse_scroll -= real_velocity;
			} else {
				ellipse_scroll += real_velocity;
			}
		}
		return;
	}

	protected void _on_buildings_drag (GameObject target, Vector2 dir) {
		if (Mathf.Abs (dir.x) > 0) {
			// Only horizontal drag moves the arc, scaled by scroll_koef.
			ellipse_scroll += (dir.x * scroll_koef);
		}
	}

	protected void _on_research_money_changed (int value) {
		_research_money_label.text = value.ToString ();
	}

	protected void _update_selection (GameObject tower, bool forced = false) {
		// Rebuilds the panels only when the selection changes, unless forced after an unlock or a
		// purchase.
		if (_current_tower != tower || forced) {
			_current_tower = tower;
			string letters_extracted = _current_tower.GetComponent<tk2dAnimatedSprite> ().CurrentClip.name.extract_letters (true);
			_cur_tower_enum = (game.towers_name)System.Enum.Parse (typeof(game.towers_name), letters_extracted);
			int cur_tower_grade = main.instance.stats.GetHighestAvaibleGrade (_cur_tower_enum);
			_cur_tower_name_label.text = main.instance.get_localized_tower_name(_cur_tower_enum);
			// A locked tower shows its description and the price of grade 1. The requirements are
			// main_build grade 1, plus a mission when the id is above 0.
			if (cur_tower_grade == 0) {
				_toggle_info_panels_visibility(false, true, false);
				UILabel description_tf = description_panel.transform.Find ("description_tf").gameObject.GetComponent<UILabel>();
				description_tf.text = Localization.instance.Get("global.towers." + _cur_tower_enum.ToString() + "_desc");
				access_struct first_level_access = main.instance.get_access(_cur_tower_enum.ToString() + '1');
				price_tf.text = main.instance.get_access(_cur_tower_enum.ToString() + '1').price.ToString (); 
				_update_upgrade_btn_label("upgrade_screen.open_btn");
				int first_level_mission_needs = first_level_access.needs.completed_mission_id;
				string mission_needs_string = string.Empty;
				if (first_level_mission_needs > 0) {
					mission_needs_string = string.Format(Localization.instance.Get("upgrade_screen.mission_needs"),main.instance.get_submission(first_level_mission_needs).title);
				}
				string towers_needs_string = string.Format(Localization.instance.Get("upgrade_screen.towers_upgrade_needs"), main.instance.get_localized_tower_name(game.towers_name.main_build), 1);
				_set_needs_tf(towers_needs_string, mission_needs_string);
				_adjust_grade_info(_current_tower, 0);
				next_grade_sprite_info.renderer.enabled = false;
				return;
			}
			// The next grade's access, skipping accesses marked -10. When none is found, the
			// coming-soon panel replaces the upgrade info.
			access_struct access = main.instance.accesses.FirstOrDefault(a => a.tower == _cur_tower_enum && a.grade == cur_tower_grade + 1 && a.needs.completed_mission_id != -10);
			if (access == null) {
				NGUITools.SetActive(coming_soon_panel, true);
				NGUITools.SetActive(upgrade_info_panel.gameObject, false);
				return;
			} else {
				NGUITools.SetActive(coming_soon_panel, false);
				NGUITools.SetActive(upgrade_info_panel.gameObject, true);
			}
			if (_cur_tower_enum == game.towers_name.main_build) {
				_toggle_info_panels_visibility(false, false, true);
				_adjust_grade_info(_current_tower, cur_tower_grade);
				// main_build is at its top grade when its grade is the last index of
				// main_build_grades_hp. Otherwise the shown gain is the next HP minus the current
				// HP, e.g. grade 2 reads indexes 2 and 3.
				bool is_reached_top_grade = main.instance.main_build_grades_hp.Length == cur_tower_grade + 1 ;
				if (!is_reached_top_grade) {
					int cur_main_build_hp = main.instance.main_build_grades_hp[cur_tower_grade];
					int next_main_build_hp = main.instance.main_build_grades_hp[cur_tower_grade + 1];
					base_hp_value.text = "+" + (next_main_build_hp - cur_main_build_hp).ToString();
					_set_upgrade_tfs_color(base_hp_value, true);
					access_struct next_main_build_grade_access = main.instance.get_access("main_build"+(cur_tower_grade + 1).ToString());
					price_tf.text = next_main_build_grade_access.price.ToString();
					_update_upgrade_btn_label("upgrade_screen.upgrade_btn");
					string towers_needs_string = string.Format(Localization.instance.Get("upgrade_screen.main_build_all_tower_needs"), cur_tower_grade);
					string mission_needs_string = string.Format(Localization.instance.Get("upgrade_screen.mission_needs"),main.instance.get_submission(next_main_build_grade_access.needs.completed_mission_id).title);
					_set_needs_tf(towers_needs_string, mission_needs_string);
					next_grade_sprite_info.renderer.enabled = true;
					next_grade_sprite_info.Play ("grade" + (cur_tower_grade + 1));
				}
			} else {
				//грейд повыше, чекаем, отображать ли апгрейд скрин
				_toggle_info_panels_visibility(true, false, false);

				_update_upgrade_btn_label("upgrade_screen.upgrade_btn");

				string tower_info_key = _cur_tower_enum.ToString() + (cur_tower_grade + 1).ToString ();
				tower_struct card_tower_info = main.instance.get_tower_info (tower_info_key);
				tower_struct cur_grade_info = main.instance.stats.GetHighestAvaibleStruct(_cur_tower_enum);
				access_struct more_grade_access = main.instance.get_access (_cur_tower_enum.ToString() + (cur_tower_grade + 1).ToString());
				price_tf.text = more_grade_access.price.ToString ();
				// Difference between the next grade's stats and the current grade's stats. Each
				// value is coloured for an increase when its difference is not zero.
				grade_diff diff = card_tower_info - cur_grade_info;
				radius_tf.text = card_tower_info.radius.ToString() + " (+" + diff.radius_diff.ToString() + "%)";
				_set_upgrade_tfs_color(radius_tf, diff.radius_diff != 0);
				damage_tf.text = card_tower_info.damage.ToString() + " (+" + diff.damage_diff.ToString() + "%)";
				_set_upgrade_tfs_color(damage_tf, diff.damage_diff != 0);
				targets_tf.text = "+" + diff.targets_count_diff.ToString();
				_set_upgrade_tfs_color(targets_tf, diff.targets_count_diff != 0);
				aspd_tf.text = PFExtensions.PFExtension.ToString (card_tower_info.attack_timeout, "0.00", true) + " (+" + diff.aspd_diff.ToString() + "%)";
				_set_upgrade_tfs_color(aspd_tf, diff.aspd_diff != 0);
				// The freeze stats are shown only for the freeze tower and are hidden for every
				// other tower.
				if (_cur_tower_enum == game.towers_name.freeze) {
					_toggle_freeze_info(true);
					freeze_strength_tf.text = card_tower_info.freeze_effect_strength.ToString() + " (+" + diff.freeze_strength_diff.ToString() + "%)";
					_set_upgrade_tfs_color(freeze_strength_tf, diff.freeze_strength_diff != 0);
					freeze_length_tf.text = card_tower_info.freeze_effect_length.ToString() + " (+" + diff.freeze_length_diff.ToString() + "%)";
					_set_upgrade_tfs_color(freeze_length_tf, diff.freeze_length_diff != 0);
				} else {
					_toggle_freeze_info(false);
				}
				// A mission requirement line appears only when the id is above 0. The main_build
				// grade required equals the tower's next grade.
				int completed_mission_id = more_grade_access.needs.completed_mission_id;
				string mission_needs_string = string.Empty;
				if (completed_mission_id > 0) {
					mission_needs_string = string.Format(Localization.instance.Get("upgrade_screen.mission_needs"),main.instance.get_submission(completed_mission_id).title);
				}
				string towers_needs_string = string.Format(Localization.instance.Get("upgrade_screen.towers_upgrade_needs"), main.instance.get_localized_tower_name(game.towers_name.main_build), cur_tower_grade + 1);
				_set_needs_tf(towers_needs_string, mission_needs_string);
				_adjust_grade_info(_current_tower, cur_tower_grade);
				next_grade_sprite_info.renderer.enabled = true;
				next_grade_sprite_info.Play ("grade" + (cur_tower_grade + 1));
			} 
		}
	}

	protected void _adjust_grade_info (GameObject tower, int grade) {
		tk2dAnimatedSprite grades_sprite = tower.transform.Find("grade_levels_obj").gameObject.GetComponent<tk2dAnimatedSprite>();
		if (grade == 0) {
			grades_sprite.renderer.enabled = false;
		} else {
			grades_sprite.renderer.enabled = true;
			grades_sprite.Play("grade" + grade);
			Bounds tower_bounds = tower.GetComponent<tk2dAnimatedSprite>().GetBounds();
			Bounds grades_bounds = grades_sprite.GetBounds();
			// Places the badge to the left of the tower sprite, touching its edge: x is minus both
			// half-widths, and y is the tower's centre.
			grades_sprite.gameObject.transform.localPosition = new Vector3(-tower_bounds.extents.x - grades_bounds.extents.x, tower_bounds.center.y, -1);
		}
	}

	protected void _toggle_info_panels_visibility (bool info_is_visible, bool description_is_visible, bool base_is_visible) {
		NGUITools.SetActive(info_panel, info_is_visible);
		NGUITools.SetActive(description_panel, description_is_visible);
		NGUITools.SetActive(base_info_panel, base_is_visible);
		upgrade_info_panel.Refresh();
	}

	protected void _update_upgrade_btn_label (string localization_key) {
		_upgrade_btn_localize.key = localization_key;
		_upgrade_btn_localize.Localize();
		player_stats.AccessUnlockResults cur_unlock_result = main.instance.stats.IsCanUnlockAccess(_cur_tower_enum);
		// The button stays fully opaque only when the current tower can be unlocked now; otherwise
		// it is shown at half alpha.
		ngui_ex.change_alpha_recursive (_upgrade_btn_localize.transform.parent.gameObject, cur_unlock_result == player_stats.AccessUnlockResults.success ? 1f : 0.5f);
	}

	protected void _toggle_freeze_info (bool is_active) {
		NGUITools.SetActive(freeze_length_label_tf, is_active);
		NGUITools.SetActive(freeze_length_tf.gameObject, is_active);
		NGUITools.SetActive(freeze_strength_label_tf, is_active);
		NGUITools.SetActive(freeze_strength_tf.gameObject, is_active);
	}

	protected void _set_upgrade_tfs_color (UILabel tf, bool is_green) {
		if (is_green) {
			tf.color = upgrade_with_increase_color;
		} else {
			tf.color = upgrade_without_increase_color;
		}
	}

	protected void _on_upgrade_btn_click (GameObject btn) {
		player_stats.AccessUnlockResults answer = main.instance.stats.UnlockAccess (_cur_tower_enum);
		if (answer == player_stats.AccessUnlockResults.success) {
			if (_cur_tower_enum != game.towers_name.main_build) {
					// Switches the preview to its new grade's clip. main_build keeps clip 1.
					_current_tower.GetComponent<tk2dAnimatedSprite>().Play(_cur_tower_enum.ToString() + main.instance.stats.GetHighestAvaibleGrade(_cur_tower_enum).ToString());
			}
			// Forced, because the selected preview has not changed.
			_update_selection(_current_tower, true);
		}else {
			// Each failure result opens one of two popups; any other result shows nothing.
			switch (answer) {
			case player_stats.AccessUnlockResults.mission_not_completed:
				show_notification (btn.transform, "conditions_not_met_popup");
				break;

			case player_stats.AccessUnlockResults.not_enough_research_points:
				show_notification (btn.transform, "not_enough_research_popup");
				break;

			case player_stats.AccessUnlockResults.main_build_is_low_level:
			case player_stats.AccessUnlockResults.tower_is_not_above_grade:
			case player_stats.AccessUnlockResults.prev_grade_not_earned:
				show_notification (btn.transform, "conditions_not_met_popup");
				break;

			}
		}
	}

	protected void _on_back_btn_click (GameObject btn) {
		// Returns to whichever screen was open before this one.
		main.instance.screen = main.instance.prev_screen;
	}
}
