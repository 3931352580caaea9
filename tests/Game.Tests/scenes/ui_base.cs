// What every screen's UI shares (base_ui): the UI Root with its `Panel` and UICamera, base_ui's prefabs (overlay,
// confirm window, settings window, loading, popup panel, notification), and placeholder NGUI parts.
using UnityEngine;

public static partial class host
{
	/// <summary>
	/// Layer indices that register_ui names GUI and UIWindows. ui&lt;T&gt; puts each UI root on
	/// GUI_LAYER.
	/// </summary>
	public const int GUI_LAYER = 8;
	public const int WINDOWS_LAYER = 9;

	/// <summary>
	/// The atlas and font are set inside register_ui's builder. sprite and label read them, so they
	/// stay null until register_ui has run.
	/// </summary>
	static UIAtlas _atlas;
	static UIFont _font;
	static GameObject _overlay, _confirm_window, _settings_window, _loading, _popup_panel, _notification;

	static void register_ui()
	{
		LayerMask.SetLayerName(GUI_LAYER, "GUI");
		LayerMask.SetLayerName(WINDOWS_LAYER, "UIWindows");
		// The builder returns only the atlas object. Every other prefab made here is kept through
		// the static fields that ui_base copies into each base_ui.
		EngineHost.Prefab(() =>
		{
			_atlas = child<UIAtlas>(null, "atlas");
			// The atlas holds "white", the default for sprite, and "loading_01", which the loading
			// sprite starts from.
			_atlas.spriteList.Add(new UIAtlas.Sprite { name = "white", inner = new Rect(0, 0, 32, 32) });
			_atlas.spriteList.Add(new UIAtlas.Sprite { name = "loading_01", inner = new Rect(0, 0, 64, 64) });
			_font = child<UIFont>(_atlas.gameObject, "font");

			_overlay = child(null, "overlay", typeof(UITexture), typeof(BoxCollider));

			_confirm_window = child(null, "confirm_window");
			confirm_window confirm = _confirm_window.AddComponent<confirm_window>();
			confirm.two_buttons_mode_positions = new Vector4(-100, -80, 100, -80);
			confirm.single_buttons_mode_positions = new Vector2(0, -80);
			confirm.header = label(_confirm_window, "header");
			confirm.message = label(_confirm_window, "message");
			confirm.close_btn = button(_confirm_window, "close_btn");
			// The yes and no labels sit on their buttons. acceptIco is placed on the yes button by
			// going up from yes_label to its parent.
			confirm.yes_label = label(button(_confirm_window, "yes_btn"), "yes_label");
			confirm.no_label = label(button(_confirm_window, "no_btn"), "no_label");
			confirm.acceptIco = sprite(confirm.yes_label.transform.parent.gameObject, "accept_ico").gameObject;

			_settings_window = child(null, "settings_window");
			foreach (string name in new[] { "support_btn", "restore_btn", "restart_btn", "menu_btn", "close_btn" })
			{
				button(_settings_window, name);
			}
			// The two checkboxes are buttons with a UICheckbox added, unlike the plain buttons in
			// the loop above.
			button(_settings_window, "sound_checkbox").AddComponent<UICheckbox>();
			button(_settings_window, "music_checkbox").AddComponent<UICheckbox>();

			_loading = sprite(null, "loading", "loading_01").gameObject;
			// The animation prefix "loading_" matches the atlas sprite "loading_01" that the
			// loading sprite starts on.
			_loading.AddComponent<UISpriteAnimation>().namePrefix = "loading_";

			// popup_panel_prefab is this anchor object. The popup_panel component lives on its
			// child.
			_popup_panel = child(null, "popup_anchor", typeof(UIAnchor));
			GameObject popup_obj = child(_popup_panel, "popup_panel", typeof(TweenPosition));
			popup_panel popup = popup_obj.AddComponent<popup_panel>();
			sprite(popup_obj, "border").transform.localScale = new Vector3(400, 80, 1);
			popup.popup_label = label(popup_obj, "label");
			popup.popup_ico_place = sprite(popup_obj, "ico");
			popup.grade_level_sprite = child<tk2dAnimatedSprite>(popup_obj, "grade");
			popup.grade_level_sprite.size = new Vector2(32, 32);

			_notification = child(null, "notification", typeof(TweenPosition));
			// The notification's position tween starts disabled.
			_notification.GetComponent<TweenPosition>().enabled = false;
			label(_notification, "Label");
			return _atlas.gameObject;
		});
	}

	/// <summary>
	/// A screen's UI root on the GUI layer: UIRoot and T (a base_ui) with its `Panel`, a UICamera and base_ui's
	/// prefabs. Build it inside a scene builder (Awake runs after the builder).
	/// </summary>
	public static T ui<T>() where T : base_ui
	{
		GameObject root = child(null, "UI Root", typeof(UIRoot));
		root.layer = GUI_LAYER;
		child(root, "Camera", typeof(Camera), typeof(UICamera));
		child(root, "Panel", typeof(UIPanel));
		// T is added last, after the camera and Panel children exist, and its prefab fields are
		// filled right after by ui_base.
		T ui = root.AddComponent<T>();
		ui_base(ui);
		return ui;
	}

	/// <summary>
	/// Fills base_ui's prefabs.
	/// </summary>
	public static void ui_base(base_ui ui)
	{
		ui.overlay_tex = _overlay;
		ui.confirm_window_prefab = _confirm_window;
		ui.settings_window = _settings_window;
		ui.loading_prefab = _loading;
		ui.popup_panel_prefab = _popup_panel;
		ui.notification_prefab = _notification;
	}

	public static UISprite sprite(GameObject parent, string name, string sprite_name = "white")
	{
		UISprite sprite = child<UISprite>(parent, name);
		// All placeholder sprites share the one atlas, so the sprite name must be one of its
		// entries, such as "white" or "loading_01".
		sprite.atlas = _atlas;
		sprite.spriteName = sprite_name;
		return sprite;
	}

	public static UILabel label(GameObject parent, string name)
	{
		UILabel label = child<UILabel>(parent, name);
		label.font = _font;
		return label;
	}

	/// <summary>
	/// An NGUI button: a sprite with a collider.
	/// </summary>
	public static GameObject button(GameObject parent, string name)
	{
		// The returned object is the sprite's GameObject with a BoxCollider added.
		GameObject obj = sprite(parent, name).gameObject;
		obj.AddComponent<BoxCollider>();
		return obj;
	}

	public static GameObject panel(base_ui ui)
	{
		// This relies on the "Panel" child that ui<T> creates. For a base_ui without one, Find
		// returns null and .gameObject throws.
		return ui.transform.Find("Panel").gameObject;
	}
}
