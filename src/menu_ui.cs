/*
 * Main menu: Start hooks every button to a handler that switches screens, resumes the saved
 * submission, opens windows or clears data. The continue button is hidden when no game save
 * exists, and the test and clearing buttons are destroyed outside debug builds. The achievement
 * window opens over an overlay, and _set_screen_effect tiles an animated sprite across the screen.
 */
using UnityEngine;

public class menu_ui : base_ui {
	public GameObject screen_lines_effect_prefab;

	public GameObject test_mode_btn;
	public GameObject clear_saves_btn;
	public GameObject clear_progress_btn;
	public GameObject settings_btn;
	public GameObject facebook_btn;
	public GameObject odnoklassniki_btn;
	public GameObject map_btn;
	public GameObject research_btn;
	public GameObject achieve_btn;
	public GameObject bank_btn;
	public GameObject continue_btn;

	public GameObject achievement_window;
	
	public override void Start () {
		base.Start();
		UIEventListener.Get(settings_btn).onClick += _on_settings_btn_click;
		UIEventListener.Get(facebook_btn).onClick += _on_facebook_btn_click;
		UIEventListener.Get(odnoklassniki_btn).onClick += _on_odnoklassniki_btn_click;
		UIEventListener.Get(map_btn).onClick += _on_map_btn_click;
		UIEventListener.Get(research_btn).onClick += _on_research_btn_click;
		UIEventListener.Get(achieve_btn).onClick += _on_achieve_btn_click;
		UIEventListener.Get(bank_btn).onClick += _on_bank_btn_click;
		UIEventListener.Get(continue_btn).onClick += _on_continue_btn_click;
		UIEventListener.Get(test_mode_btn).onClick += _on_test_mode_btn_click;
		UIEventListener.Get(clear_saves_btn).onClick += _on_clear_save_btn_click;
		UIEventListener.Get(clear_progress_btn).onClick += _on_clear_progress_btn_click;

		if (Application.systemLanguage.ToString() != "Russian") {
			odnoklassniki_btn.SetActive(false);
		}
		odnoklassniki_btn.SetActive(false);

		if (!game_saved_data.is_save_data_exists) {
			NGUITools.SetActive(continue_btn, false);
		}

		// Test mode and data clearing are only reachable in debug builds.
		if (!Debug.isDebugBuild) {
			Destroy(test_mode_btn);
			Destroy(clear_progress_btn);
			Destroy(clear_saves_btn);
		}
	}

	/// <summary>
	/// Removes stored player progress and resets the stats held in memory.
	/// </summary>
	protected void _on_clear_progress_btn_click(GameObject btn) {
		player_saved_data.erase();
		main.instance.erase_player_stats();
	}

	/// <summary>
	/// Continue is hidden first, since after erasing there is no game to resume.
	/// </summary>
	protected void _on_clear_save_btn_click(GameObject btn) {
		NGUITools.SetActive(continue_btn, false);
		game_saved_data.erase();
	}

	protected void _set_screen_effect() {
		GameObject camera_space_obj = transform.Find("anim_container").gameObject;
		tk2dAnimatedSprite animatedTexture = screen_lines_effect_prefab.GetComponent<tk2dAnimatedSprite>();
		Bounds bounds = animatedTexture.GetBounds();

		float tex_width = bounds.size.x;
		float tex_height = bounds.size.y;

		// Enough copies to cover the screen both ways; a 1000 pixel wide screen with 300 wide
		// tiles needs ceil(3.33) = 4 columns.
		int tex_x_count = Mathf.CeilToInt(Screen.width / tex_width);
		int tex_y_count = Mathf.CeilToInt(Screen.height / tex_height);

		for (int tex_x_offset = 0; tex_x_offset < tex_x_count; tex_x_offset++) {
			for (int tex_y_offset = 0; tex_y_offset < tex_y_count; tex_y_offset++) {
				GameObject texture = (GameObject) Instantiate(screen_lines_effect_prefab);
				texture.transform.parent = camera_space_obj.transform;
				texture.transform.localScale = Vector3.one;
				// Tiles run rightward and downward from the container origin, one tile size apart,
				// at z -1.
				texture.transform.localPosition = new Vector3(tex_x_offset * tex_width, -(tex_y_offset * tex_height), -1);
				texture.GetComponent<tk2dAnimatedSprite>().Play("anim");
			}
		}
	}

	protected void _on_test_mode_btn_click(GameObject btn) {
		main.instance.activate_test_mode();
	}

	protected void _on_continue_btn_click(GameObject btn) {
		main.load_level(main.instance.stats.CurrentSubmissionId);
	}

	protected void _on_research_btn_click(GameObject btn) {
		main.instance.screen = main.Screens.upgrade;
	}

	protected void _on_achieve_btn_click(GameObject btn) {
		show_achievement_window();
	}

	/// <summary>
	/// Shows the overlay, places a new window under the main panel at z -20 so it sits in front,
	/// and passes the UIWindows layer to _lock_for_layer.
	/// </summary>
	public void show_achievement_window() {
		show_overlay();
		GameObject window_obj = (GameObject) Instantiate(achievement_window);
		window_obj.transform.parent = _main_panel.transform;
		window_obj.transform.localScale = Vector3.one;
		window_obj.transform.localPosition = new Vector3(0, 0, -20);
		_lock_for_layer("UIWindows");
	}

	protected void _on_bank_btn_click(GameObject btn) {
		main.instance.screen = main.Screens.bank;
	}

	protected void _on_map_btn_click(GameObject btn) {
		main.instance.screen = main.Screens.map;
	}

	protected void _on_facebook_btn_click(GameObject btn) {
		Application.OpenURL(main.instance.facebook_public_link);
	}

	protected void _on_odnoklassniki_btn_click(GameObject btn) {
		OdnoklassnikiAPI.Authorize();
	}

	protected void _on_settings_btn_click(GameObject btn) {
		show_settings_window();
	}

    public override void Update () {
        base.Update();
    }
}
