/*
 * Drives the mission map screen: the player spins a camera around a globe by dragging, switches
 * missions with arrow buttons, and picks a submission from a pooled button list or from points on
 * the globe. Start collects the map points and builds a pool of eight buttons before loading the
 * first mission, and _load_for_selected_mission refreshes the list and point states each time the
 * mission changes. Choosing an open point starts a timed camera rotation in Update; when it ends
 * the info panel opens and the state becomes level_info, which stops globe input until the back
 * button returns to map. The go button then loads the level, asking first about an existing save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class map_ui : base_ui {
	public GameObject coming_soon_panel;

	/// <summary>
	/// Upper bound for each axis of the accumulated drag velocity; OnDrag clamps x and y
	/// separately.
	/// </summary>
	public float max_drag_speed;
	public float drag_velocity_fade_speed;

	public TweenAlpha research_btn;

	public Camera main_camera;
	public UICamera gui_camera;

	public GameObject continue_btn;
	public GameObject back_btn;

	public Vector2 earth_margin;

	public int ui_x_offset;
	/// <summary>
	/// Width of the side UI in virtual UI units; _resize converts it to pixels to place the globe
	/// in the rest of the screen.
	/// </summary>
	public int ui_width;

	public GameObject map_points_holder;

	public GameObject mission_switcher_left, mission_switcher_right;
	public GameObject earth_obj;
	public GameObject earth_obj_sphere;
	public GameObject submission_btn_prefab;

	public GameObject mission_container_wrapper;
	public UIPanel missions_container;
	public UIGrid submission_container;
	public UILabel missions_header;

	public string erase_confirm_message_localization_key = "map_screen.erase_confirm_message";

	public stars_pb mission_pb;
	public map_screen_submission_info submission_info;

	public float earth_rotation_speed;

	public Color additional_mission_back_color = new Color(255, 217, 23, 255);

	/// <summary>
	/// Alpha applied to a submission button whose prerequisite is not met.
	/// </summary>
	public float unavaible_mission_alpha_value = 0.3f;
	
	/// <summary>
	/// map accepts drag and point input; level_info means the info panel is open, so Update and the
	/// input handlers do nothing.
	/// </summary>
	public enum ui_states {
		map,
		level_info,		
	}

	protected ui_states _state;

	protected bool _is_user_control;
	/// <summary>
	/// Current spin speed: OnDrag adds to it, _process_fade decays it and _process_drag turns it
	/// into camera rotation.
	/// </summary>
	protected Vector2 _drag_velocity = new Vector2();
	
	protected mission_struct _current_selected_mission;

	protected map_mission_point[] _maps_points;

	/// <summary>
	/// State of the automatic rotation toward a chosen point: _angles_diff holds the signed degrees
	/// still to cover per second and _rotate_time counts seconds since the rotation began.
	/// </summary>
	protected bool _is_rotatin_to_map_point;
	protected Vector2 _rotating_angle;
	protected Vector2 _current_angle;
	protected Vector2 _start_angle;
	protected float _rotate_time;
	protected Vector3 _direction;
	protected Vector2 _angles_diff;
	protected map_mission_point _current_map_point;
	/// <summary>
	/// Lerp factor for the drag decay, reset to zero on every press, release or drag so decay
	/// always starts fresh after input.
	/// </summary>
	protected float _time_since_fade_start;

	protected List<GameObject> _submissions_btns = new List<GameObject>();
	/// <summary>
	/// Maps each pooled button to the submission id it shows; entries start at 0 and are rewritten
	/// on every mission load.
	/// </summary>
	protected Dictionary<GameObject, int> _btns_to_missions_id = new Dictionary<GameObject, int>();
	
	public override void Awake() {
		base.Awake();
	}

	public override void Start () {
		base.Start();
		// Routes presses and drags that hit no widget to this object, which is how OnPress and
		// OnDrag receive globe input.
		UICamera.fallThrough = gameObject;
		UIEventListener.Get(back_btn).onClick += _on_back_btn_click;

		// Map points must be collected before _load_for_selected_mission sets their visibility and
		// state; without a holder the array stays null and that step is skipped.
		if (map_points_holder != null) {
			_maps_points = new map_mission_point[map_points_holder.transform.childCount];
			_fill_maps_point_array();
		}
		
		_resize();

		// The pool must exist before the first load, because the loader indexes the pooled
		// buttons.
		_current_selected_mission = main.instance.missions.First();
		_generate_pool();
		_load_for_selected_mission();

		// Clicks on the list container itself are resolved to the button under the pointer by
		// _on_collider_click.
		UIEventListener.Get(submission_container.gameObject).onClick += _on_collider_click;
		UIEventListener.Get(mission_switcher_left).onClick += _on_left_arrow_click;
		UIEventListener.Get(mission_switcher_right).onClick += _on_right_arrow_click;
		UIEventListener.Get(continue_btn).onClick += _on_continue_btn_click;

		NGUITools.SetActive(continue_btn, game_saved_data.is_save_data_exists);

		UIEventListener.Get(submission_info.go_btn).onClick += _on_go_btn_click;

		UIEventListener.Get(research_btn.transform.parent.gameObject).onClick += _on_research_btn_click;
	    // The research button tween only runs while new unlocks are available.
	    research_btn.enabled = main.instance.stats.IsNewUnlocksAvaible;
	}

	public override void Update() {
		base.Update();
		// Drag, fade and auto-rotation only run on the map; while the info panel is open the
		// camera stays still.
		if (_state != ui_states.map) {
			return;
		}
		if (_is_rotatin_to_map_point) {
			Vector3 earth_center = earth_obj.transform.position;
			// Each frame adds _angles_diff scaled by frame time, so after about one second the
			// whole difference is covered; a 90 degree yaw difference at 60 frames per second
			// turns 1.5 degrees per frame. Yaw turns about world up and pitch about world right.
			if (_rotate_time <= 1) {
				var angles_step = _angles_diff * Time.deltaTime;
				_current_angle += angles_step;
				main_camera.transform.RotateAround(earth_center, Vector3.up, angles_step.y);
				main_camera.transform.RotateAround(earth_center, Vector3.right, angles_step.x);					
                _rotate_time += Time.deltaTime;
			} else {
				_is_rotatin_to_map_point = false;
                _on_rotation_done();
			}
			// Returning here skips fade and drag so a user spin cannot fight the automatic
			// rotation.
			return;
		}

		_process_fade();
		_process_drag();
	}
	
	private void OnPress(bool is_pressed) {
		if (_state != ui_states.map || _is_rotatin_to_map_point) {
			return;
		}
		_is_user_control = is_pressed;
		_time_since_fade_start = 0;
	}
	
	private void OnDrag(Vector2 direction) {
		if (_state != ui_states.map || _is_rotatin_to_map_point) {
			return;
		}
		// Drag deltas are divided by 200 and summed, then each axis is clamped; with
		// max_drag_speed 2, a velocity x of 1.9 plus a 40 pixel drag gives 2.1, clamped to 2.
		_drag_velocity += direction / 200;
		if (Mathf.Abs(_drag_velocity.x) > max_drag_speed) {
			_drag_velocity.x = _drag_velocity.x > 0 ? max_drag_speed : -max_drag_speed;
		}
		if (Mathf.Abs(_drag_velocity.y) > max_drag_speed) {
			_drag_velocity.y = _drag_velocity.y > 0 ? max_drag_speed : -max_drag_speed;	
		}
		_time_since_fade_start = 0;
	}

	protected void _on_research_btn_click(GameObject btn) {
		main.instance.screen = main.Screens.upgrade;
	}

	/// <summary>
	/// With a save present the player must confirm before the chosen submission replaces it;
	/// otherwise the chosen submission loads directly.
	/// </summary>
	protected void _on_go_btn_click(GameObject btn) {
		if (game_saved_data.is_save_data_exists) {
			_show_erase_confirm_window();
		} else {
			main.load_level(_current_map_point.linked_submission_id);
		}
	}

	protected void _on_continue_btn_click(GameObject btn) {
		main.load_level(main.instance.stats.CurrentSubmissionId);
	}

	protected void _show_erase_confirm_window() {
		show_confirm(
			_on_confirm_callback,
			erase_confirm_message_localization_key,
			_confirm_window.default_title_localization_key,
			_confirm_window.default_accept_btn_localization_key,
			_confirm_window.default_decline_btn_localization_key,
			true
		);
	}

	/// <summary>
	/// accept erases the save and starts the chosen submission, decline resumes the saved
	/// submission, and close leaves the map as it is.
	/// </summary>
	protected void _on_confirm_callback(confirm_window.confim_results result) {
		switch (result) {
			case confirm_window.confim_results.accept:
				game_saved_data.erase();
				main.load_level(_current_map_point.linked_submission_id);
				break;
			case confirm_window.confim_results.close:
				break;
			case confirm_window.confim_results.decline:
				main.load_level(main.instance.stats.CurrentSubmissionId);
				break;
		}
	}

	/// <summary>
	/// Expects every child of the holder to carry a map_mission_point; each one reports clicks to
	/// _on_map_point_click.
	/// </summary>
	protected void _fill_maps_point_array() {
		for (int i = 0; i < map_points_holder.transform.childCount; ++i) {
			GameObject item = map_points_holder.transform.GetChild(i).gameObject;
			_maps_points[i] = item.GetComponent<map_mission_point>();
			_maps_points[i].on_map_point_click += _on_map_point_click;
		}
	}

	protected void _on_left_arrow_click(GameObject arrow) {
		_scroll_missions(-1);
	}

	protected void _on_right_arrow_click(GameObject arrow) {
		_scroll_missions(1);
	}

	/// <summary>
	/// get_mission receives the current query position and a step of -1 or 1, and the mission it
	/// returns is loaded at once.
	/// </summary>
	protected void _scroll_missions(int delta) {
		_current_selected_mission = main.instance.get_mission(_current_selected_mission.query_position, delta);
		_load_for_selected_mission();
	}
	
	/// <summary>
	/// Raycasts into the scene from the last UI hit point and expects exactly two colliders, the
	/// container and one button; any other count is ignored. The collider that differs from the UI
	/// hit is taken as the clicked button.
	/// </summary>
	protected void _on_collider_click(GameObject container) {
		var point_to_check = new Vector3(UICamera.lastHit.point.x, UICamera.lastHit.point.y, -1);
		var hits = Physics.RaycastAll(point_to_check, Vector3.forward);
		if (hits.Length != 2) {
			return;
		}
		var target_hit = new RaycastHit();
		foreach (var h in hits) {
		    if (h.collider != UICamera.lastHit.collider) {
		        target_hit = h;
		        break;
		    }
		}
		_on_submission_btn_click(target_hit.collider.gameObject);
	}

	protected void _on_scroll_finish() {
	}

	protected void _show_on_map(int submission_id) {  
		var point = _maps_points.FirstOrDefault(a => a.linked_submission_id == submission_id);
		if (point == null) {
			return;
		}
		// In test mode a locked point is unlocked instead: the submission and each prerequisite up
		// the chain are recorded at 100 percent until a prerequisite is already recorded or its id
		// is not positive, then the list reloads so new states show. No rotation starts here.
		if (main.instance.is_test_mode_activated && point.state == map_mission_point.states.not_avaible) {
			var needed_submission_id = _current_selected_mission.submissions.First(a => a.id == submission_id).needed_submission_id;
			main.instance.stats.SubmissionsProgress.Add(new player_submission_progress {
				score_in_percents = 100,
				played_times = 1,
				submission_id = submission_id,
			});
			while( !main.instance.stats.SubmissionsProgress.Select(a => a.submission_id).Contains(needed_submission_id) && needed_submission_id > 0) {
				main.instance.stats.SubmissionsProgress.Add(new player_submission_progress() {
					submission_id = needed_submission_id,
					played_times = 1,
					score_in_percents = 100,
				});
				needed_submission_id = main.instance.get_submission(needed_submission_id).needed_submission_id;
			}
			_load_for_selected_mission();
		} else if (point.state != map_mission_point.states.not_avaible) {
			_on_map_point_click(point);
		}
	}
	
	protected void _on_map_point_click(map_mission_point point) {
		// A click during a rotation is ignored so the target cannot change midway.
		if (_is_rotatin_to_map_point) {
			return;
		}
		// Stops any drag spin so it does not resume after the rotation.
		_drag_velocity = new Vector2();
		_is_user_control = false;
		_current_map_point = point;
		
		Vector3 earth_center = earth_obj.transform.position;
		// Both the point and the camera become yaw and pitch around the globe centre, so the
		// camera can swing from its own angles to the point's.
		Vector2 rotating_angle = CartesianToPolar(point.transform.position - earth_center);
		Vector2 current_angle = CartesianToPolar(main_camera.transform.position - earth_center);

		_is_rotatin_to_map_point = true;
		_rotating_angle = rotating_angle;
		_start_angle = current_angle;
		_current_angle = current_angle;
		// DeltaAngle gives the shortest signed difference, so from 170 to -170 degrees the camera
		// turns 20 degrees rather than -340.
		_angles_diff.x = Mathf.DeltaAngle(_start_angle.x, _rotating_angle.x);
		_angles_diff.y = Mathf.DeltaAngle(_start_angle.y, _rotating_angle.y);
		_rotate_time = 0;
	}

	protected void _show_submission_info(sub_mission_struct submission) {	
		var screenPoint = main_camera.WorldToViewportPoint(earth_obj.transform.position);
		submission_info.load(submission, screenPoint);
		_state = ui_states.level_info;
		missions_header.transform.parent.gameObject.SetActive(false);
		mission_container_wrapper.SetActive(false);
	}

	/// <summary>
	/// Creates eight hidden buttons once; mission loads only reuse them, so a mission can show at
	/// most eight submissions.
	/// </summary>
	protected void _generate_pool() {
		int pool_size = 8;
		for (int i = 0; i < pool_size; ++i) {
			var submission_btn = NGUITools.AddChild(submission_container.gameObject, submission_btn_prefab);
			submission_btn.name += i;
			UIEventListener.Get(submission_btn).onClick += _on_submission_btn_click;
			_submissions_btns.Add(submission_btn);
			NGUITools.SetActive(submission_btn, false);
			_btns_to_missions_id.Add(submission_btn, 0);
		}
		submission_container.repositionNow = true;
	}

	protected void _on_submission_btn_click(GameObject btn) {
		_show_on_map(_btns_to_missions_id[btn]);
	}

	/// <summary>
	/// Rebuilds the list and globe for _current_selected_mission: resets the scroll panel and clip
	/// area, sizes the container collider to the visible rows, fills the pooled buttons and
	/// refreshes every map point.
	/// </summary>
	protected void _load_for_selected_mission() {
		var max_query_position = 0;
		foreach (mission_struct mission in main.instance.missions) {
			if (mission.query_position > max_query_position) {
				max_query_position = mission.query_position;
			}
		}

		NGUITools.SetActive(coming_soon_panel, false);

		int count = _current_selected_mission.submissions.Length;
		missions_container.transform.localPosition = Vector3.zero;
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		// The clip height is the UI root height minus the wrapper's vertical offset, so the list
		// fills the space below the header.
		var clip_height = uiRoot.activeHeight - Mathf.Abs(mission_container_wrapper.transform.localPosition.y);
		missions_container.clipRange = new Vector4(0, -clip_height/2/scale, submission_container.cellWidth, clip_height);
		submission_container.transform.localPosition = new Vector3(0, mission_container_wrapper.transform.localPosition.y, 0);

		var collider = submission_container.GetComponent<BoxCollider>();
		// The collider spans all rows and its centre moves down so its top meets the first row;
		// with 3 rows of height h the size is 3h and the centre is -1.5h + 0.5h = -h.
		collider.size = new Vector3(submission_container.cellWidth, submission_container.cellHeight * count, 1);
		collider.center = new Vector3(0, -(count * submission_container.cellHeight) / 2f + submission_container.cellHeight / 2f, 0);

		missions_header.text = _current_selected_mission.title.Length == 0 ? "Mission id: " + _current_selected_mission.id : _current_selected_mission.title;
		mission_pb.value = main.instance.stats.GetMissionScore(_current_selected_mission.id);

		for (int i = 0; i < count; ++i) {
			// Buttons list submissions in reverse array order; with submissions a, b, c, button 0
			// shows c and button 2 shows a.
			sub_mission_struct item = _current_selected_mission.submissions[_current_selected_mission.submissions.Length - 1 - i];
			GameObject submission_btn = _submissions_btns[i];

			submission_btn.transform.Find("Label").GetComponent<UILabel>().text = item.title == null ? "Submission id: " + item.id : item.title;
			stars_pb pb = submission_btn.transform.Find("stars_pb").GetComponent<stars_pb>();
			var progress = main.instance.stats.IsCompletedSubmission(item.id) ?  main.instance.stats.GetSubmissionProgress(item.id).score_in_percents : 0;		

			// Since && binds tighter than ||, a button is dimmed when its prerequisite id is zero
			// or more and not completed, or when the prerequisite id is -10.
			if (!main.instance.stats.IsCompletedSubmission(item.needed_submission_id) && item.needed_submission_id >= 0 || item.needed_submission_id == -10) {
				submission_btn.change_alpha_recursive(unavaible_mission_alpha_value);
			} else {
				submission_btn.change_alpha_recursive(1);
			}

			pb.value = progress;

			NGUITools.SetActive(submission_btn, true);
			_btns_to_missions_id[submission_btn] = item.id;

			UIWidget background = submission_btn.transform.Find("Background").GetComponent<UIWidget>();
			if (item.is_additional) {
				background.color = additional_mission_back_color;
			} else {
				background.color = new Color(1, 1, 1, background.alpha);
			}
		}

		// Hides the unused tail of the pool; with 3 submissions, buttons 7 down to 3 are
		// deactivated.
		for (int i = 0; i < _submissions_btns.Count - count; ++i) {
			NGUITools.SetActive(_submissions_btns[_submissions_btns.Count - i - 1], false);
		}

		if (_maps_points != null) {
			for (int i = 0; i < _maps_points.Length; ++i) {
				map_mission_point point = _maps_points[i];
				// Only points of the current mission stay active; each becomes completed if its
				// submission is done, avaible if its prerequisite is done or negative, and
				// not_avaible otherwise.
				bool is_point_for_this_mission = point.mission_id == _current_selected_mission.id;
				point.gameObject.SetActive(is_point_for_this_mission);
				if (is_point_for_this_mission) {
					sub_mission_struct submission = main.instance.get_submission(point.linked_submission_id);
					if (main.instance.stats.IsCompletedSubmission(submission.id)) {
						point.state = map_mission_point.states.completed;
					} else if (main.instance.stats.IsCompletedSubmission(submission.needed_submission_id) || (submission.needed_submission_id < 0)) {
						point.state = map_mission_point.states.avaible;
					} else {
						point.state = map_mission_point.states.not_avaible;
					}
				}
			}
		}
	}

	/// <summary>
	/// Called by Update once the rotation time passes one second; opens the info panel for the
	/// point the camera turned to.
	/// </summary>
	protected void _on_rotation_done() {
		if (_current_map_point == null) {
			throw new UnityEngine.MissingReferenceException("Current map point can't be null while rotation ended!");
		}
		_show_submission_info(main.instance.get_submission(_current_map_point.linked_submission_id));
	}

	/// <summary>
	/// Turns spin speed into degrees through earth_rotation_speed and rotates about the camera's
	/// own up and right axes, so drags follow the current view; vertical is negated.
	/// </summary>
	protected void _process_drag() {
		if (earth_obj == null) {
			return;
		}
		Vector3 earth_center = earth_obj.transform.position;
		main_camera.transform.RotateAround(earth_center, main_camera.transform.up, _drag_velocity.x * earth_rotation_speed * Time.deltaTime);
		main_camera.transform.RotateAround(earth_center, main_camera.transform.right, -(_drag_velocity.y * earth_rotation_speed * Time.deltaTime));
	}

	/// <summary>
	/// Returns degrees: y is the yaw from atan2(x, z) and x the pitch from atan2(-y, horizontal
	/// length). (1, 0, 0) gives yaw 90 and pitch 0, and (0, 1, 0) gives pitch -90.
	/// </summary>
	protected Vector2 CartesianToPolar(Vector3 point) {
	    Vector2 polar;
	    polar.y = Mathf.Atan2(point.x, point.z);
	    float xzLen = new Vector2(point.x, point.z).magnitude;
	    polar.x = Mathf.Atan2(-point.y, xzLen);
	    polar *= Mathf.Rad2Deg;
	    return polar;
    }


	/// <summary>
	/// Lerp clamps its factor to 1 and the factor grows by two per second, so a spin reaches zero
	/// about half a second after the last press or drag.
	/// </summary>
	protected void _process_fade() {
		if (_drag_velocity != Vector2.zero) {
			_drag_velocity = Vector2.Lerp(_drag_velocity, Vector2.zero, _time_since_fade_start);
			_time_since_fade_start += Time.deltaTime * 2;
		}
	}

	/// <summary>
	/// Converts ui_width to pixels with the root height ratio and takes the middle of the width
	/// left over; activeHeight 640 on a 1280 pixel tall screen gives 0.5, so ui_width 400 is 800
	/// pixels and a 2000 pixel wide screen gives x 600. That point's world x, negated, becomes the
	/// camera x, keeping its z.
	/// </summary>
	protected void _resize() {
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		float minimumHeight = uiRoot.activeHeight;
		float multiplyer = minimumHeight / (float)Screen.height;
		Vector3 screen_pos = new Vector3((Screen.width - ui_width/multiplyer)/2f, Screen.height/2, -main_camera.transform.position.z);
		
		Vector3 world_screen_pos = main_camera.ScreenToWorldPoint(screen_pos);
		world_screen_pos.x = -world_screen_pos.x;
		world_screen_pos.z = main_camera.transform.position.z;
		main_camera.transform.position = world_screen_pos;
	}

	/// <summary>
	/// In level_info back closes the info panel and restores the list; on the map it leaves for the
	/// menu.
	/// </summary>
	protected void _on_back_btn_click(GameObject btn) {
		switch (_state) {
			case ui_states.level_info:
				submission_info.hide();
				mission_container_wrapper.SetActive(true);
				missions_header.transform.parent.gameObject.SetActive(true);
				_state = ui_states.map;
				break;
			case ui_states.map:
				main.instance.screen = main.Screens.menu;
				break;
		}
	}
}
