// The battle result screen after a won and a lost battle, its buttons and windows, sharing a win on Facebook;
// and the reward rules behind it (research for more stars, the mission's crystals once, the share reward once).
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class battle_result_tests
{
	/// <summary>
	/// Runs the battle to its end (closing each wave's info window) and lets the result screen play its rows,
	/// text, stars and rewards.
	/// </summary>
	static battle_result_ui finish()
	{
		// Runs up to 3000 frames while the battle scene stays loaded, closing each wave's info
		// window. The 200 frames after loading let the result rows, stars and rewards finish
		// playing.
		for (int i = 0; i < 3000 && Application.loadedLevelName == "game"; i++)
		{
			host.close_wave_info();
			EngineHost.Frame(host.FRAME);
		}
		host.until_loaded("battle_result_screen");
		host.frames(200);
		return (battle_result_ui)main.ui;
	}

	static battle_result_ui play(int submission)
	{
		host.start_battle(submission);
		return finish();
	}

	static string reward(GameObject container)
	{
		// Gives the reward container's label text, or null when the container is hidden, so a
		// hidden reward reads as null.
		return container.activeSelf ? container.transform.Find("Label").GetComponent<UILabel>().text : null;
	}

	/// <summary>
	/// The og:description of the last wall post.
	/// </summary>
	static string shared()
	{
		// Takes the last wall post whose key ends in ":pass" and parses its "mission" value as
		// JSON to read og:description.
		return (string)JObject.Parse(FB.posts.Last(p => p.Key.EndsWith(":pass")).Value["mission"])["og:description"];
	}

	[Fact]
	public void a_won_battle_shows_its_rows_text_stars_and_research_then_next_starts_the_next_submission()
	{
		main game_main = host.start();
		host.complete_tutorial();
		battle_result_ui ui = play(2);
		battle_result_data result = game_main.last_battle_result_data;
		Assert.Same(ui.win_back, ui.back.mainTexture);
		Assert.Equal("Victory!", ui.title_tf.text);
		Assert.Equal(result.money_saved + " /" + result.money_total, ui.money_saved_value_tf.text + " " + ui.money_saved_total_value_tf.text);
		// The saved and total hp labels joined with a space, expected as "12 /20".
		Assert.Equal("12 /20", ui.hp_save_value_tf.text + " " + ui.hp_save_total_value_tf.text);
		Assert.Equal("Civilians saved: 76%", ui.civilians_saved_tf.text);
		// Three stars sit at local y 1.
		Assert.Equal(3, ui.stars_container.transform.Cast<Transform>().Count(star => star.localPosition.y == 1));
		Assert.Equal("24", reward(ui.research_money_container));
		Assert.Null(reward(ui.real_money_container));
		Assert.False(ui.research_window.activeSelf);
		Assert.Equal("5", ui.facebook_share_reward_tf.text);

		// Next starts submission 3, the one after the battle just won.
		host.click(ui.next_btn);
		host.until_loaded("game");
		Assert.Equal(3, game_main.stats.CurrentSubmissionId);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_lost_battle_hides_next_stars_and_sharing_and_restart_replays_it_with_the_battle_save_erased()
	{
		main game_main = host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		// The battle save is copied so it can be restored after the lost battle, and restart then
		// has a save to erase.
		game_saved_data.save();
		byte[] battle_save = File.ReadAllBytes(game_saved_data.PATH);
		// Leaving the level 1 hp makes the battle end as a defeat.
		g.get_level().hp = 1;
		battle_result_ui ui = finish();
		Assert.Same(ui.fail_back, ui.back.mainTexture);
		Assert.Equal("Defeat", ui.title_tf.text);
		Assert.Equal("0", ui.hp_save_value_tf.text);
		Assert.Equal("Civilians saved: 0%", ui.civilians_saved_tf.text);
		Assert.False(ui.next_btn.activeSelf);
		// With next hidden, restart is expected at x 100.
		Assert.Equal(100, ui.restart_btn.transform.localPosition.x);
		Assert.False(ui.stars_container.activeSelf);
		Assert.False(ui.facebook_checkbox.transform.parent.gameObject.activeSelf);
		Assert.Null(reward(ui.research_money_container));

		File.WriteAllBytes(game_saved_data.PATH, battle_save);
		host.click(ui.restart_btn);
		host.until_loaded("game");
		Assert.Equal(2, game_main.stats.CurrentSubmissionId);
		// Restart leaves no battle save behind.
		Assert.False(File.Exists(game_saved_data.PATH));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_shared_win_posts_the_submissions_entry_and_pays_the_shown_reward_once_per_submission()
	{
		main game_main = host.start();
		player_stats stats = game_main.stats;
		host.complete_tutorial();
		FB.signInAllowed = true;
		battle_result_ui ui = play(2);
		int crystals = stats.RealMoney;
		// Ticks the share checkbox. The post is checked only after leaving through the menu
		// button.
		ui.facebook_checkbox.SendMessage("OnClick");
		host.click(ui.menu_btn);
		host.until_loaded("map_screen");
		Assert.Equal("I won a battle in Example Defence!", shared());
		Assert.Equal(crystals + 5, stats.RealMoney);
		// The submission is recorded as shared, so a later share of it pays nothing.
		Assert.Equal(new[] { 2 }, stats.FacebookSharedSubmissionIds);

		// The same stars again: no research; the share is posted again and pays the 0 shown.
		int research = stats.ResearchMoney;
		ui = play(2);
		Assert.Equal(research, stats.ResearchMoney);
		Assert.Null(reward(ui.research_money_container));
		Assert.Equal("0", ui.facebook_share_reward_tf.text);
		ui.facebook_checkbox.SendMessage("OnClick");
		host.click(ui.research_btn);
		host.until_loaded("upgrade_screen");
		// Two ":pass" posts, one per win shared, while the crystals stay at the first share's
		// reward.
		Assert.Equal(2, FB.posts.Count(p => p.Key.EndsWith(":pass")));
		Assert.Equal(crystals + 5, stats.RealMoney);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void the_first_result_with_research_holds_the_buttons_behind_the_research_window()
	{
		main game_main = host.start();
		host.complete_tutorial();
		// Stores a 20% score for the first submission before replaying it.
		game_main.stats.SubmissionsProgress[0].score_in_percents = 20;
		battle_result_ui ui = play(1);
		// 3 stars beat the 1 stored: the whole 3-star research, 20, not the 10 more than 1 star's.
		Assert.Equal(20, game_main.stats.ResearchMoney);
		// The replay stores its new 76% score.
		Assert.Equal(76, game_main.stats.GetSubmissionProgress(1).score_in_percents);
		GameObject[] buttons = { ui.next_btn, ui.restart_btn, ui.menu_btn, ui.research_btn };
		Assert.True(ui.research_window.activeSelf);
		// While the research window is open, all four buttons are hidden. Closing it shows them
		// all again.
		Assert.DoesNotContain(buttons, b => b.activeSelf);

		host.click(ui.research_window.transform.Find("close_btn").gameObject);
		Assert.False(ui.research_window.activeSelf);
		Assert.All(buttons, b => Assert.True(b.activeSelf));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void the_last_submissions_first_win_pays_the_missions_crystals_completes_the_game_and_shares_the_mission()
	{
		main game_main = host.start();
		player_stats stats = game_main.stats;
		host.complete_tutorial();
		FB.signInAllowed = true;
		int crystals = stats.RealMoney;
		battle_result_ui ui = play(7);
		// The mission's 20, and the pass_mission_2 (5) and complete_game (10) achievements.
		Assert.Equal(crystals + 20 + 5 + 10, stats.RealMoney);
		Assert.Equal("20", reward(ui.real_money_container));
		Assert.True(ui.game_complete_window.activeSelf);
		host.click(ui.game_complete_window.transform.Find("btn_rsz").gameObject);
		Assert.False(ui.game_complete_window.activeSelf);
		Assert.StartsWith("market://details?id=", Application.openedUrls.Last());

		ui.facebook_checkbox.SendMessage("OnClick");
		host.click(ui.next_btn);
		host.until_loaded("map_screen");
		Assert.Equal("I cleared a whole mission in Example Defence!", shared());

		crystals = stats.RealMoney;
		// Winning the last submission again pays no mission crystals and shows no crystal reward.
		ui = play(7);
		Assert.Null(reward(ui.real_money_container));
		Assert.Equal(crystals, stats.RealMoney);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_mission_without_a_bonus_pays_its_crystals_for_its_last_submission_only()
	{
		main game_main = host.start();
		host.complete_tutorial();
		// The Outskirts' bonus made a regular submission: it is now the mission's last.
		JsonUtility.FromJsonOverwrite("{\"__is_additional\": false}", game_main.get_submission(8));
		// Submission 7 no longer pays the mission's 20; submission 8, now the mission's last,
		// does.
		Assert.Null(reward(play(7).real_money_container));
		Assert.Equal("20", reward(play(8).real_money_container));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_counter_given_its_colour_animator_after_waking_counts_through_it()
	{
		host.reset();
		UILabel label = host.child<UILabel>(null, "counter");
		// The colour animator is on the label before the counter is added. Its maxValue matches
		// the counter's target of 10.
		ColorProgressAnimator colours = label.gameObject.AddComponent<ColorProgressAnimator>();
		colours.maxValue = 10;
		label_value_tweener counter = label.gameObject.AddComponent<label_value_tweener>();
		counter.to = 10;
		counter.speed = 1;
		counter.play(true);
		host.frames(40);
		Assert.Equal("10", label.text);
		// After the count ends at 10, the label has the animator's colour for its max value.
		Assert.Equal(colours.maxValueColor, label.color);
		Assert.Empty(EngineHost.exceptions);
	}
}
