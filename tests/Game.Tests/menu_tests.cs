// The main menu, the settings window, quit with Escape, the debug tools.
using System.IO;
using PFExtensions;
using UnityEngine;
using Xunit;

public class menu_tests
{
	static menu_ui menu()
	{
		// This cast is only valid while the main menu's UI is the current one.
		return (menu_ui)main.ui;
	}

	[Fact]
	public void menu_buttons_lead_to_the_screens_and_windows()
	{
		host.start();
		host.frames(2);
		// On a fresh start there is no battle save, so Continue is hidden.
		Assert.False(menu().continue_btn.activeSelf);
		host.click(menu().achieve_btn);
		host.frames(1);
		Assert.NotNull(Object.FindObjectOfType(typeof(achievement_window)));
		host.click(menu().facebook_btn);
		// Assert.Single also checks that exactly one URL was opened.
		Assert.Equal(main.instance.facebook_public_link, Assert.Single(Application.openedUrls));
		foreach ((string btn, string scene) in new[] { ("map_btn", "map_screen"), ("research_btn", "upgrade_screen"), ("bank_btn", "bank_screen") })
		{
			// The button fields are read by name through reflection; setting main.instance.screen
			// back to menu returns the game to main_menu before the next button is tried.
			host.click((GameObject)typeof(menu_ui).GetField(btn).GetValue(menu()));
			host.until_loaded(scene);
			main.instance.screen = main.Screens.menu;
			host.until_loaded("main_menu");
		}
		Assert.Empty(EngineHost.exceptions);
	}

	static Transform open_settings(base_ui ui, GameObject button)
	{
		host.click(button);
		return host.panel(ui).transform.Find("settings_window(Clone)");
	}

	[Fact]
	public void settings_switch_sound_and_music_and_lead_away_from_the_battle()
	{
		main game_main = host.start();
		host.frames(2);
		host.complete_tutorial();
		Transform window = open_settings(menu(), menu().settings_btn);
		// Opened from the menu, the window hides the battle-only Restart and Menu buttons.
		Assert.False(window.Find("restart_btn").gameObject.activeSelf);
		Assert.False(window.Find("menu_btn").gameObject.activeSelf);
		window.Find("sound_checkbox").gameObject.SendMessage("OnClick");
		Assert.False(game_main.stats.IsSoundEnabled);
		game_main.audio.PlaySFX(new AudioClip());
		// With sound turned off, PlaySFX records nothing in played.
		Assert.Empty(game_main.audio.played);
		window.Find("music_checkbox").gameObject.SendMessage("OnClick");
		Assert.True(game_main.audio.mute);
		host.click(window.Find("support_btn").gameObject);
		Assert.Equal("mailto:" + game_main.support_email, Assert.Single(Application.openedUrls));
		host.click(window.Find("close_btn").gameObject);
		host.frames(1);
		// Unity's overloaded == reports a destroyed object as null.
		Assert.True(window == null);
		Assert.False(menu().overlay_tex.activeSelf);

		game battle = host.start_battle(2);
		window = open_settings(battle.ui, battle.ui.menu_btn);
		Assert.False(window.Find("support_btn").gameObject.activeSelf);
		window.Find("music_checkbox").gameObject.SendMessage("OnClick");
		// The second music toggle turns music back on, so the level's audio is not muted.
		Assert.False(battle.get_level().audio.mute);
		host.click(window.Find("menu_btn").gameObject);
		// Leaving through the Menu button writes a battle save, which then brings Continue back.
		Assert.True(game_saved_data.is_save_data_exists);
		host.until_loaded("main_menu");
		Assert.Empty(EngineHost.exceptions);

		Assert.True(menu().continue_btn.activeSelf);
		host.click(menu().continue_btn);
		host.until_loaded("game");
		battle = game.instance;
		Assert.Equal(2, game_main.stats.CurrentSubmissionId);
		window = open_settings(battle.ui, battle.ui.menu_btn);
		// Restart deletes the save and, after 90 frames, a new game instance has loaded the game
		// scene.
		host.click(window.Find("restart_btn").gameObject);
		Assert.False(game_saved_data.is_save_data_exists);
		host.frames(90);
		Assert.False(ReferenceEquals(battle, game.instance));
		Assert.Equal("game", Application.loadedLevelName);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void escape_asks_and_quits_after_the_slowed_wait()
	{
		host.start();
		host.frames(2);
		int earlier = 0;
		menu().show_confirm(result => earlier++, "some.question", "", "", "confirm_window.decline_btn");
		confirm_window confirm = (confirm_window)Object.FindObjectOfType(typeof(confirm_window));
		host.click(confirm.no_label.transform.parent.gameObject);

		EngineHost.PressKey(KeyCode.Escape);
		host.frames(1);
		Assert.True(confirm.gameObject.activeSelf);
		Assert.Equal("Do you really want to quit the game?", confirm.message.text);
		host.click(confirm.no_label.transform.parent.gameObject);
		Assert.False(confirm.gameObject.activeSelf);
		Assert.False(menu().overlay_tex.activeSelf);
		// After a declined prompt, no quit comes even 90 frames later.
		host.frames(90);
		Assert.False(Application.isQuitRequested);

		EngineHost.PressKey(KeyCode.Escape);
		host.frames(1);
		host.click(confirm.yes_label.transform.parent.gameObject);
		Assert.Equal(1, earlier);
		Assert.True(host.panel(menu()).transform.Find("loading(Clone)").gameObject.activeSelf);
		// Accepting shows the loading overlay and sets the time scale to 0.01; the quit request
		// arrives between frame 55 and frame 65.
		Assert.Equal(0.01f, Time.timeScale);
		host.frames(55);
		Assert.False(Application.isQuitRequested);
		host.frames(10);
		Assert.True(Application.isQuitRequested);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void debug_tools_in_a_debug_build()
	{
		host.reset();
		// The debug flag is set after reset but before bootstrap, so the menu is built with its
		// debug buttons.
		Debug.isDebugBuild = true;
		bootstrap.start(host.save_folder);
		HUDMenu hud = host.hud_menu("FPS", "Heap");
		host.frames(2);
		player_stats stats = main.instance.stats;
		int crystals = stats.RealMoney;
		host.click(menu().test_mode_btn);
		// Test mode adds 10000 crystals to the current amount and sets research money to exactly
		// 10000.
		Assert.Equal(crystals + 10000, stats.RealMoney);
		Assert.Equal(10000, stats.ResearchMoney);

		// A one-byte save file and a forcibly shown Continue button let Clear Saves prove that it
		// removes both.
		File.WriteAllBytes(game_saved_data.PATH, new byte[1]);
		NGUITools.SetActive(menu().continue_btn, true);
		host.click(menu().clear_saves_btn);
		Assert.False(menu().continue_btn.activeSelf);
		Assert.False(File.Exists(game_saved_data.PATH));

		player_saved_data.save();
		host.click(menu().clear_progress_btn);
		Assert.False(File.Exists(player_saved_data.PATH));
		Assert.Equal(main.instance.start_real_money, main.instance.stats.RealMoney);
		Assert.Equal(0, main.instance.stats.ResearchMoney);

		// The names added to GUI.clicked stand for presses of those immediate-mode buttons; FPS
		// only appears after a touch begins, and a second FPS press removes it.
		GUI.clicked.UnionWith(new[] { "DEBUG", "FPS" });
		host.frames(2);
		Assert.Null(GameObject.Find("FPS"));
		Input.touches = new[] { new Touch(Vector2.zero, Vector2.zero, TouchPhase.Began) };
		host.frames(1);
		Assert.Equal(hud.transform, GameObject.Find("FPS").transform.parent);
		Assert.Null(GameObject.Find("Heap"));
		GUI.clicked.Add("FPS");
		host.frames(2);
		Assert.Null(GameObject.Find("FPS"));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void without_a_debug_build_the_debug_tools_are_gone()
	{
		main game_main = host.start();
		HUDMenu hud = host.hud_menu("FPS");
		host.frames(1);
		// In a build without debug, the three debug buttons are null, test mode throws, and the
		// HUD menu is inactive.
		Assert.True(menu().test_mode_btn == null && menu().clear_saves_btn == null && menu().clear_progress_btn == null);
		Assert.Throws<System.ExecutionEngineException>(() => game_main.activate_test_mode());
		Assert.False(hud.gameObject.activeSelf);
	}
}
