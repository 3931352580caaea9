/*
 * Base behaviour for an NGUI screen that owns a full-screen overlay, a background, a confirm
 * window, a loading spinner and a settings window, all parented under the child Panel. Modal
 * pieces restrict input by setting the child UICamera's eventReceiverMask to a single layer.
 * _prev_layer remembers which mask to restore when the loader or confirm window goes away. Awake
 * builds and hides the overlay and the loader, so later show and hide calls only toggle them.
 * Settings buttons save, erase or switch the game screen, and the checkboxes update the sound and
 * music flags in player stats.
 */
using System;
using System.Linq;
using UnityEngine;

public abstract class base_ui : MonoBehaviour
{
  public delegate void settings_close_delegate();

  public GameObject notification_prefab;
  public GameObject popup_panel_prefab;
  public GameObject confirm_window_prefab;
  public GameObject overlay_tex;
  public GameObject settings_window;
  public UITexture back;
  public GameObject loading_prefab;
  /// <summary>
  /// Seconds a notification lingers after its rise tween ends, before it is destroyed.
  /// </summary>
  public float time_before_hide_notification = 0.5f;
  /// <summary>
  /// Local y distance a notification rises.
  /// </summary>
  public float notification_distance_tween = 70f;
  /// <summary>
  /// Seconds until show_loading hides the loader by itself, unless it is called with autoHide
  /// false.
  /// </summary>
  public float time_before_autohide_loading = 3f;

  [SerializeField] protected float _scale = 1f;
  /// <summary>
  /// Input mask to restore when the loader or confirm window closes. -1 means none was recorded,
  /// and restoring then falls back to the GUI layer. Every lock by layer name overwrites it with
  /// the mask just set.
  /// </summary>
  protected LayerMask _prev_layer = -1;
  protected settings_close_delegate _settings_close_callback;
  protected confirm_window _confirm_window;
  protected UIPanel _main_panel;
  protected UISpriteAnimation _loader;
  /// <summary>
  /// Backing field for _popup, filled on first access.
  /// </summary>
  private popup_panel __cached_popup;

  public virtual void Awake() {
    _main_panel = transform.Find("Panel").GetComponent<UIPanel>();

    // overlay
    if (overlay_tex != null) {
      // The field is replaced by its own instance, so later show and hide calls act on the copy
      // rather than the prefab.
      this.overlay_tex = (GameObject)GameObject.Instantiate(this.overlay_tex);

      Transform overlay_holder = _main_panel.transform.Find("overlay_holder");
      // Reuses an existing overlay_holder under Panel; otherwise a new one is created at z -8.
      if (!overlay_holder) {
        overlay_holder = new GameObject("overlay_holder").transform;

        overlay_holder.parent = this._main_panel.transform;
        overlay_holder.localScale = Vector3.one;
        overlay_holder.localPosition = new Vector3(0, 0, -8);
      }

      overlay_tex.transform.parent = overlay_holder;
      overlay_tex.transform.localPosition = Vector3.back;

      UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
      // Converts screen pixels to UIRoot units. An activeHeight of 640 on a 1280-pixel-high screen
      // gives 0.5, so a 720-pixel-wide screen yields a 360 by 640 overlay that covers the view.
      float koef = (float)root.activeHeight / (float)Screen.height;

			overlay_tex.transform.localScale = new Vector3(Screen.width * koef, Screen.height * koef, 1);
			// The collider matches the scaled size, so the overlay catches clicks across the whole
			// screen.
			overlay_tex.GetComponent<BoxCollider>().size = overlay_tex.transform.localScale;
			overlay_tex.GetComponent<UITexture>().MarkAsChanged();

			this.hide_overlay();
    }


    // BG
    if (this.back != null) {
      this._fit_back();
    }

    // confirm window
    if (this.confirm_window_prefab != null) {
      _confirm_window = ((GameObject)GameObject.Instantiate(this.confirm_window_prefab)).GetComponent<confirm_window>();
      _confirm_window.transform.parent = _main_panel.transform;
    }

    // loading
    if (this.loading_prefab != null) {
      _loader = ((GameObject)GameObject.Instantiate(this.loading_prefab)).GetComponent<UISpriteAnimation>();
      _loader.transform.parent = _main_panel.transform;
      _loader.transform.localPosition = new Vector3(0, 0, -10);

      UISprite loader_sprite = this._loader.GetComponent<UISprite>();
      // The loader is scaled to the inner size of its atlas sprite.
      Vector2 loader_scale = new Vector2(loader_sprite.GetAtlasSprite().inner.width, loader_sprite.GetAtlasSprite().inner.height);

      this._loader.transform.localScale = loader_scale;
      this.hide_loading();
    }
  }

  public void lock_for_layer(string layer_name) {
    this._lock_for_layer(layer_name);
  }

// LOADING
  public void show_loading(bool autoHide = true) {
		// Records the current input mask before the overlay goes up, so hide_loading can restore
		// it.
		this._prev_layer = gameObject.transform.GetComponentInChildren<UICamera>().eventReceiverMask;
    this.show_overlay();
    NGUITools.SetActive(this._loader.gameObject, true);
    if (autoHide) {
      // Scheduled by method name; hide_loading cancels this pending call if it runs first.
      this.Invoke("hide_loading", time_before_autohide_loading);
    }
  }

  protected popup_panel _popup {
    get {
      // Looks for an existing popup_panel in the scene first and instantiates the prefab only when
      // none is found.
      if (this.__cached_popup == null) {
        this.__cached_popup = FindObjectOfType(typeof(popup_panel)) as popup_panel;
        if (this.__cached_popup == null) {
          this.__cached_popup = ((GameObject)GameObject.Instantiate(this.popup_panel_prefab)).GetComponentInChildren<popup_panel>();
        }
      }

      return this.__cached_popup;
    }
  }

  public void hide_loading() {
    if (this._loader == null) {
      return;
    }

    // Returns early if the loader is already hidden, so a second call (for example the autohide
    // after a manual hide) leaves the input lock unchanged.
    if (!this._loader.gameObject.activeSelf) {
      return;
    }

    if (this._prev_layer == -1) {
      this._lock_for_layer("GUI");
    } else {
      this._lock_for_layer(this._prev_layer);
    }

    this.hide_overlay();
    NGUITools.SetActive(this._loader.gameObject, false);

    if (this.IsInvoking("hide_loading")) {
      this.CancelInvoke("hide_loading");
    }
  }

  public virtual void Start() {
    this.scale = 1f;
  }

  public void show_notification(Transform world_point, string message_key) {
    Vector3 position;
    // Transforms under this UI already have positions in its space. Others are projected from
    // world to screen, shifted so the screen centre is the origin, and then transformed into this
    // UI's space.
    if (world_point.root == this.transform) {
      position = world_point.position;
    } else {
      Vector2 screenPoint = UICamera.currentCamera.camera.WorldToScreenPoint(world_point.position) - new Vector3(Screen.width / 2, Screen.height / 2);
      position = this.transform.TransformPoint(screenPoint);
    }

    GameObject go = (GameObject)GameObject.Instantiate(this.notification_prefab);
    go.transform.parent = this._main_panel.transform;
    go.transform.localScale = Vector3.one;
    go.transform.position = position;

    go.transform.Find("Label").GetComponent<UILabel>().text = Localization.instance.Get(message_key);

    TweenPosition pos = go.GetComponent<TweenPosition>();
    pos.from = go.transform.localPosition;
    // Rises by notification_distance_tween while x and z stay the same. The finish handler
    // unsubscribes itself and destroys the object after a delay.
    pos.to = new Vector3(pos.from.x, pos.from.y + this.notification_distance_tween, go.transform.localPosition.z);
    pos.onFinished += this._on_notification_tween_finished;

    pos.Play(true);
  }

  protected void _on_notification_tween_finished(UITweener tweener) {
    tweener.onFinished -= this._on_notification_tween_finished;
    Destroy(tweener.gameObject, this.time_before_hide_notification);
  }

  public virtual void Update() {}

  public void show_confirm(confirm_window.on_confirm_window_close_delegate callback, string message_localization_key, string title_key = "", string accept_key = "", string decline_key = "", bool showAcceptIco = true) {
    this.show_overlay();

    if (this.confirm_window_prefab == null) {
      throw new ArgumentNullException("If you want to show confirm window in this UI, you must assign confirm_window_prefab variable");
    }

    if (this._confirm_window == null) {
      this._confirm_window = ((GameObject)GameObject.Instantiate(this.confirm_window_prefab)).GetComponent<confirm_window>();
      this._confirm_window.transform.parent = this._main_panel.transform;
      this._confirm_window.transform.localScale = Vector3.one;
    }

    this._confirm_window.show(callback, message_localization_key, title_key, accept_key, decline_key, showAcceptIco);
    // _on_confirm_window_close is added on every show; it hides the overlay and restores the
    // remembered input mask.
    this._confirm_window.on_confirm_window_close += this._on_confirm_window_close;

    // Locking by name would overwrite _prev_layer, so its value is saved and put back. This lets
    // closing the confirm restore the mask that was remembered before the confirm opened.
    LayerMask prev_layer = this._prev_layer;
    this._lock_for_layer("UIWindows");
    this._prev_layer = prev_layer;

    // Placed one unit in front of the overlay holder on z, so it draws above the overlay and
    // receives hits there.
    this._confirm_window.transform.position = new Vector3(0, 0, this.overlay_tex.transform.parent.position.z - 1);
  }

  protected void _on_confirm_window_close(confirm_window.confim_results result) {
    this.hide_overlay();
    if (this._prev_layer == -1) {
      this._lock_for_layer("GUI");
    } else {
      this._lock_for_layer(this._prev_layer);
    }
  }

  protected void _fit_back() {
    UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
    float koef = (float)root.activeHeight / (float)Screen.height;

    // Uses the same pixel-to-UIRoot scaling as the overlay in Awake.
    back.transform.localScale = new Vector3(Screen.width * koef, Screen.height * koef);
  }

  /// <summary>
  /// The getter reads the panel transform's x scale. The setter stores the value in _scale and
  /// applies it to all three axes.
  /// </summary>
  public float scale {
    get { return _main_panel.transform.localScale.x; }
    set {
      this._scale = value;
      this._main_panel.transform.localScale = new Vector3(value, value, value);
    }
  }

  public void show_overlay() {
    NGUITools.SetActive(this.overlay_tex, true);
  }

  public void hide_overlay() {
    NGUITools.SetActive(this.overlay_tex, false);
  }

// SETTINGS
  public void show_settings_window() {
    this.show_overlay();

    // preparing
    GameObject settings_instance = (GameObject)GameObject.Instantiate(this.settings_window);
    GameObject support_btn = settings_instance.transform.Find("support_btn").gameObject;
    GameObject restore_btn = settings_instance.transform.Find("restore_btn").gameObject;
    GameObject restart_btn = settings_instance.transform.Find("restart_btn").gameObject;
    GameObject menu_btn    = settings_instance.transform.Find("menu_btn").gameObject;
    UICheckbox sound_checkbox = settings_instance.transform.Find("sound_checkbox").gameObject.GetComponent<UICheckbox>();
    UICheckbox music_checkbox = settings_instance.transform.Find("music_checkbox").gameObject.GetComponent<UICheckbox>();
    
    sound_checkbox.onStateChange += this._on_sound_checkbox_checked;
    music_checkbox.onStateChange += this._on_music_checkbox_checked;
    
    sound_checkbox.isChecked = main.instance.stats.IsSoundEnabled;
    music_checkbox.isChecked = main.instance.stats.IsMusicEnabled;

    // Battle hides the restore and support buttons; the tutorial or the menu screen hides restart
    // and menu.
    if (main.instance.screen == main.Screens.battle) {
      NGUITools.SetActive(restore_btn, false);
      NGUITools.SetActive(support_btn, false);
    }

    if (main.is_in_tutorial || main.instance.screen == main.Screens.menu) {
      NGUITools.SetActive(restart_btn, false);
      NGUITools.SetActive(menu_btn, false);
    }

    NGUITools.SetActive(restore_btn, false);
    UIEventListener.Get(restore_btn).onClick += this._on_restore_btn_click;
    UIEventListener.Get(support_btn).onClick += this._on_settings_support_btn_click;
    UIEventListener.Get(restart_btn).onClick += this._on_settings_restart_btn_click;
    UIEventListener.Get(menu_btn).onClick += this._on_settings_menu_btn_click;

    settings_instance.transform.parent = this._main_panel.transform;
    settings_instance.transform.localScale = Vector3.one;
    settings_instance.transform.localPosition = new Vector3(0, 0, -20);

    // The close handler destroys the close button's parent, which is this settings instance, and
    // returns input to GUI.
    UIEventListener.Get(settings_instance.transform.Find("close_btn").gameObject).onClick += this._on_settings_close;

    // lock
    this._lock_for_layer("UIWindows");
  }

  protected void _on_restore_btn_click(GameObject btn) {
  }

// achiev popup
  public void show_achiev_popup(string achiev_id) {
    achievement_struct achieve = main.instance.achievments.First(a => a.gamecenter_id == achiev_id);
    this.show_achiev_popup(achieve);
  }

  public void show_achiev_popup(achievement_struct achieve) {
    this._popup.show(achieve);
  }

  protected void _on_sound_checkbox_checked(bool state) {
    main.instance.stats.IsSoundEnabled = state;
  }
  protected void _on_music_checkbox_checked(bool state) {
    main.instance.stats.IsMusicEnabled = state;
  }

  protected void _on_settings_menu_btn_click(GameObject btn) {
    // Menu saves the game state before switching screens; restart erases it and starts a new
    // battle.
    game_saved_data.save();
    main.instance.screen = main.Screens.menu;
  }

  protected void _on_settings_restart_btn_click(GameObject btn) {
    game_saved_data.erase();
    main.instance.screen = main.Screens.battle;
  }

// CLOSE
  protected void _on_close_btn_click(GameObject go) {
    this.hide_overlay();
    this._lock_for_layer("GUI");
    Destroy(go.transform.parent.gameObject);
  }

  protected void _on_settings_support_btn_click(GameObject btn) {
    Application.OpenURL("mailto:" + main.instance.support_email);
  }

  public void show_settings_window(settings_close_delegate clback) {
    // Called once when the settings close button is clicked, then cleared.
    this._settings_close_callback = clback;
    this.show_settings_window();
  }

  protected void _on_settings_close(GameObject btn) {
    this.hide_overlay();
    this._lock_for_layer("GUI");

    if (this._settings_close_callback != null) {
      this._settings_close_callback();
      this._settings_close_callback = null;
    }

    Destroy(btn.transform.parent.gameObject);
  }

  /// <summary>
  /// Applies the mask as given without updating _prev_layer, so restoring leaves the remembered
  /// mask unchanged.
  /// </summary>
  protected void _lock_for_layer(LayerMask mask) {
    gameObject.transform.GetComponentInChildren<UICamera>().eventReceiverMask = mask;
  }

  protected void _lock_for_layer(string layer_name) {
    LayerMask mask = new LayerMask();
		// Builds a mask with a single layer bit (layer index 5 gives value 32) and records it in
		// _prev_layer.
		mask.value = 1 << LayerMask.NameToLayer(layer_name);
	  this.gameObject.transform.GetComponentInChildren<UICamera>().eventReceiverMask = mask;

	  this._prev_layer = mask;
  }

  public UIPanel main_panel {
    get { return this._main_panel; }
  }

  public virtual void OnDestroy() {}
}
