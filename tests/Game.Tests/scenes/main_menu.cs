// Scene main_menu: menu_ui with its buttons and the achievement window; and the debug HUD (HUDMenu).
using UnityEngine;

public static partial class host
{
	/// <summary>
	/// The achievement window prefab is built once by register_main_menu, and scene_main_menu hands
	/// it to menu_ui, so registration has to run before the scene is built.
	/// </summary>
	static GameObject _achievement_window;

	static void register_main_menu()
	{
		_achievement_window = EngineHost.Prefab(() =>
		{
			// The progress bar is created with a null parent rather than under the window, and the
			// window reaches it only through achievement_window.progressBar.
			GameObject bar = child(null, "progress_bar");
			UISlider slider = bar.AddComponent<UISlider>();
			sprite(bar, "Background").transform.localScale = new Vector3(100, 10, 1);
			slider.foreground = sprite(bar, "Foreground").transform;
			slider.foreground.localScale = new Vector3(100, 10, 1);
			label(bar, "label");

			GameObject window = child(null, "achievement_window");
			window.AddComponent<achievement_window>().progressBar = bar;
			foreach (string name in new[] { "challenge_btn", "story_btn", "battle_btn", "close_btn" })
			{
				button(window, name);
			}
			return window;
		});
	}

	static void scene_main_menu()
	{
		menu_ui ui = ui<menu_ui>();
		GameObject panel = host.panel(ui);
		ui.back = child<UITexture>(panel, "back");
		ui.achievement_window = _achievement_window;
		foreach (string name in new[] { "test_mode_btn", "clear_saves_btn", "clear_progress_btn", "settings_btn", "facebook_btn",
			"odnoklassniki_btn", "map_btn", "research_btn", "achieve_btn", "bank_btn", "continue_btn" })
		{
			// Each name has to match a public field of menu_ui. For any other name GetField
			// returns null and the SetValue call throws.
			typeof(menu_ui).GetField(name).SetValue(ui, button(panel, name));
		}
	}

	/// <summary>
	/// The debug HUD (kept across scenes), with one toggle per widget name, each opening a prefab of that name.
	/// </summary>
	public static HUDMenu hud_menu(params string[] widgets)
	{
		HUDMenu hud = null;
		EngineHost.Build(() =>
		{
			hud = child<HUDMenu>(null, "HUDMenu");
			hud.menuSkin = new GUISkin();
			hud.menuSkin.toggle.fixedHeight = 30;
			hud.hudWidgets = new HUDComponents[widgets.Length];
			for (int i = 0; i < widgets.Length; i++)
			{
				string name = widgets[i];
				// The name is read into a local on each pass, so every prefab lambda captures its
				// own widget name instead of the shared loop counter.
				hud.hudWidgets[i] = new HUDComponents { button_name = name, prefab = EngineHost.Prefab(() => new GameObject(name)).transform };
			}
		});
		return hud;
	}
}
