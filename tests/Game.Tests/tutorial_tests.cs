// A new player's first battle, guided by the tutorial (panel, voice, arrow and hand) through the player's
// actions to the win.
using System.Linq;
using UnityEngine;
using Xunit;

public class tutorial_tests
{
	tutorial_panel panel;
	Transform hand, arrow;

	/// <summary>
	/// Runs frames until the tutorial panel has typed step n's text, and checks that step's voice is playing.
	/// </summary>
	void step(int n)
	{
		string text = Localization.instance.Get("tutorial.step" + n);
		for (int i = 0; i < 30 * 30 && (panel == null || panel.panel_text.text != text); i++)
		{
			host.frames(1);
			panel = panel ?? game.instance.ui.GetComponentInChildren<tutorial_panel>();
			hand = hand ?? host.panel(game.instance.ui).transform.Find("hand(Clone)");
			arrow = arrow ?? host.panel(game.instance.ui).transform.Find("arrow(Clone)");
		}
		Assert.Equal(text, panel.panel_text.text);
		Assert.Equal("voice_eng" + n, panel.audio.clip.name);
		Assert.True(panel.audio.isPlaying);
	}

	/// <summary>
	/// Checks the pointer (the hand unless given) is shown over a battlefield point: the flying pointer places it at
	/// that point's screen position.
	/// </summary>
	void points_at(Vector3 world, Transform pointer = null)
	{
		pointer = pointer ?? hand;
		host.frames(1);
		Assert.True(pointer.gameObject.activeSelf);
		Vector2 screen = game.instance.main_camera.camera.WorldToScreenPoint(world);
		Vector2 at = (Vector2)pointer.localPosition * game.instance.ui.scale + new Vector2(Screen.width / 2, Screen.height / 2);
		Assert.Equal(screen, at);
	}

	/// <summary>
	/// Checks the hand is shown over a part of the battle's UI.
	/// </summary>
	void points_at(Transform widget)
	{
		Assert.True(hand.gameObject.activeSelf);
		Assert.Equal((Vector2)widget.position, (Vector2)hand.position);
	}

	[Fact]
	public void a_new_players_first_battle_is_guided_step_by_step_to_the_win()
	{
		main game_main = host.start();
		int crystals = game_main.stats.RealMoney;
		host.tutorial_level();
		game g = host.start_battle(1);
		level l = g.get_level();
		battle_ui ui = g.ui;
		units u = g.get_units();
		// 20 hp, padded by the waves' whole hp cost (9 units) and one more: the base can't fall. No energy yet.
		Assert.Equal(30, l.hp);
		Assert.Equal(0, l.energy);
		Assert.False(ui.wave_info_window.is_opened);

		step(1);
		step(2);
		points_at(l.main_build_position, arrow);
		step(3);
		step(4);
		Assert.Equal(0, u.current_unit_count);
		step(5);
		Assert.True(u.current_unit_count > 0);
		step(6);
		Assert.Equal(300, l.energy);
		points_at(ui.towers_panel.transform.Find("machinegun/tower_ico"));

		Vector2 tile = l.tiles.get_tile_pos(game_main.tutorial_tile_position);
		host.click(ui.towers_panel.transform.Find("machinegun").gameObject);
		points_at(tile);
		host.tap(tile);
		GameObject confirm = ui.tower_actions_btns.transform.Find("confirm_btn").gameObject;
		points_at(confirm.transform.position);
		host.click(confirm);
		Assert.False(hand.gameObject.activeSelf);
		building tower = l.buildings[game_main.tutorial_tile_position].GetComponent<building>();
		Assert.Equal(300 - 40, l.energy);

		step(7);
		// Sent to the background mid-battle: no battle save in the tutorial.
		EngineHost.SendToAll("OnApplicationPause", true);
		Assert.False(game_saved_data.is_save_data_exists);
		step(8);
		Assert.Equal(1, u.current_wave);
		Assert.False(ui.wave_info_window.is_opened);
		step(9);
		points_at(tower.transform.position);
		host.tap(tower.transform.position);
		GameObject upgrade = ui.tower_actions_btns.transform.Find("upgrade_btn").gameObject;
		points_at(upgrade.transform.position);
		host.click(upgrade);
		Assert.False(hand.gameObject.activeSelf);
		Assert.Equal(300 + 20 - 40 - 60, l.energy);

		for (int n = 10; n <= 13; n++)
		{
			step(n);
		}
		points_at(ui.buffs_panel.transform.Find("airstrike/Background"));
		// The wave's first units come in; the button, then a tap on one of them, fires the airstrike.
		host.frames(30);
		host.click(ui.buffs_panel.transform.Find("airstrike").gameObject);
		Transform target = g.units_holder.GetComponentsInChildren<unit>().First().transform;
		points_at(target.position);
		host.tap(target.position);
		Assert.False(hand.gameObject.activeSelf);
		Assert.Equal(crystals, game_main.stats.RealMoney);
		step(14);

		for (int i = 0; i < 30 * 60 && Application.loadedLevelName == "game"; i++)
		{
			host.frames(1);
		}
		Assert.Equal("battle_result_screen", Application.loadedLevelName);
		Assert.True(game_main.last_battle_result_data.is_win);
		Assert.True(game_main.stats.IsCompletedSubmission(1));
		// Later battles start without the tutorial: their wave info window opens.
		Assert.True(host.start_battle(2).ui.wave_info_window.is_opened);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_skipped_step_leaves_the_next_panel_up_for_its_own_time()
	{
		host.start();
		host.tutorial_level();
		host.start_battle(1);
		step(1);
		// Typed: the panel's auto-hide is due 4 s later. The player skips before it.
		host.frames(2);
		host.click(panel.gameObject);
		Assert.False(panel.audio.isPlaying);
		step(2);
		Vector3 shown = panel.GetComponent<TweenPosition>().to;
		Assert.Equal(shown, panel.transform.localPosition);
		// Step 2 stays up until its own auto-hide, 4 s after its text was typed.
		host.frames(90);
		Assert.Equal(Localization.instance.Get("tutorial.step2"), panel.panel_text.text);
		Assert.Equal(shown, panel.transform.localPosition);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_step_on_mains_timer_can_schedule_the_next_step()
	{
		host.start();
		// As the tutorial chains its steps: a callback of main's timer adds the next one, which runs after its own delay.
		int step = 0;
		main.get_timer().Add(0.5f, () => { step = 1; main.get_timer().Add(0.5f, () => step = 2); });
		host.frames(16);
		Assert.Equal(1, step);
		host.frames(16);
		Assert.Equal(2, step);
		Assert.Empty(EngineHost.exceptions);
	}
}
