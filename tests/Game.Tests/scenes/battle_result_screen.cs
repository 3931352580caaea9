// Scene battle_result_screen: battle_result_ui with the win/fail back, the energy and hp rows sliding in and counting
// up, the civilians text typed out, five stars, the research and crystal rewards, the Facebook box with its reward,
// the research and game-complete windows, and the next, restart, menu and research buttons.
using System.Linq;
using UnityEngine;

public static partial class host
{
	/// <summary>
	/// Every tweener built here, except the energy and hp row slides and the reward scales, is left
	/// disabled, so it runs only when something enables it.
	/// </summary>
	static void scene_battle_result_screen()
	{
		battle_result_ui ui = ui<battle_result_ui>();
		GameObject panel = host.panel(ui);
		ui.back = child<UITexture>(panel, "back");
		// These are empty textures told apart only by name, so a test can see which one back
		// shows.
		ui.win_back = new Texture2D { name = "win_back" };
		ui.fail_back = new Texture2D { name = "fail_back" };
		// This builds item_back0 to item_back2.
		ui.items_backs = Enumerable.Range(0, 3).Select(i => child<UITexture>(panel, "item_back" + i)).ToArray();
		ui.title_tf = label(panel, "title_tf");

		// The row's own TweenPosition is its slide. The value and total labels are its children,
		// so they move with it.
		ui._energy_save_tweener = child<TweenPosition>(panel, "energy_row");
		ui.money_saved_value_tf = _counting(ui._energy_save_tweener.gameObject, "value_tf");
		ui.money_saved_total_value_tf = label(ui._energy_save_tweener.gameObject, "total_tf");
		ui._hp_save_tweener = child<TweenPosition>(panel, "hp_row");
		// The hp row starts its slide 0.3 s after being played, behind the energy row.
		ui._hp_save_tweener.delay = 0.3f;
		ui.hp_save_value_tf = _counting(ui._hp_save_tweener.gameObject, "value_tf");
		ui.hp_save_total_value_tf = label(ui._hp_save_tweener.gameObject, "total_tf");

		ui._civilians_saved_back_tweener = sprite(panel, "civilians_back").gameObject.AddComponent<TweenAlpha>();
		// The civilians back's fade is disabled so it waits to be played.
		ui._civilians_saved_back_tweener.enabled = false;
		ui.civilians_saved_tf = label(panel, "civilians_saved_tf");
		// The typed civilians text wraps at 400 pixels.
		ui.civilians_saved_tf.lineWidth = 400;
		ui.civilians_saved_tf.gameObject.AddComponent<TypewriterEffect>();

		ui.stars_placeholders_container = child(panel, "stars_placeholders");
		ui.stars_container = child(panel, "stars");
		for (int i = 0; i < 5; i++)
		{
			sprite(ui.stars_placeholders_container, "star" + i);
			GameObject star = sprite(ui.stars_container, "star" + i).gameObject;
			TweenPosition drop = star.AddComponent<TweenPosition>();
			// Because from and to both equal the star's own place, the drop tween ends where the
			// star stands. x = 100 * i - 200 puts star0 to star4 at -200, -100, 0, 100 and 200.
			star.transform.localPosition = drop.from = drop.to = new Vector3(100 * i - 200, 0, 0);
			foreach (UITweener tween in new UITweener[] { drop, star.AddComponent<TweenScale>(), star.AddComponent<TweenAlpha>() })
			{
				// All three star tweens are disabled, so no star drops, scales or fades before it
				// is told to.
				tween.enabled = false;
			}
		}

		GameObject rewards = child(panel, "rewards");
		ui.research_money_container = child(rewards, "research_money", typeof(TweenScale));
		ui.real_money_container = child(rewards, "real_money", typeof(TweenScale));
		foreach (GameObject container in new[] { ui.research_money_container, ui.real_money_container })
		{
			// Each reward container's scale tween lasts 0.3 s.
			container.GetComponent<TweenScale>().duration = 0.3f;
			label(container, "Label");
		}

		GameObject facebook = child(panel, "facebook");
		ui.facebook_checkbox = button(facebook, "facebook_checkbox").AddComponent<UICheckbox>();
		ui.facebook_share_reward_tf = label(facebook, "reward_tf");

		ui.next_btn = button(panel, "next_btn");
		// This gives the next button a 200x60 background.
		sprite(ui.next_btn, "Background").transform.localScale = new Vector3(200, 60, 1);
		ui.restart_btn = button(panel, "restart_btn");
		ui.menu_btn = button(panel, "menu_btn");
		ui.research_btn = button(panel, "research_btn");
		sprite(ui.research_btn, "glow").gameObject.AddComponent<TweenAlpha>();

		ui.research_window = _result_window(panel, "research_window");
		ui.game_complete_window = _result_window(panel, "game_complete_window");
	}

	/// <summary>
	/// A value label counting up through its ColorProgressAnimator.
	/// </summary>
	static UILabel _counting(GameObject row, string name)
	{
		UILabel value = label(row, name);
		value.gameObject.AddComponent<ColorProgressAnimator>();
		// is_assign_via_color_animator is set together with the ColorProgressAnimator added on the
		// same label just above. Speed 1 is the tweener's counting speed.
		label_value_tweener tweener = value.gameObject.AddComponent<label_value_tweener>();
		tweener.is_assign_via_color_animator = true;
		tweener.speed = 1;
		return value;
	}

	static GameObject _result_window(GameObject panel, string name)
	{
		GameObject window = child(panel, name);
		// Both result windows go on WINDOWS_LAYER rather than the panel's layer.
		window.layer = WINDOWS_LAYER;
		button(window, "close_btn");
		button(window, "btn_rsz");
		return window;
	}
}
