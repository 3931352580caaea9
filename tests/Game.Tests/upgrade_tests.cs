// The upgrade screen (tower carousel, grade research under the access rules, unlock-all purchase, back).
using System.Linq;
using UnityEngine;
using Xunit;
using R = player_stats.AccessUnlockResults;

public class upgrade_tests
{
	/// <summary>
	/// Fresh start, then submissions and research points are set before the research button is
	/// clicked, so the screen reads them when it loads; one frame passes before the click.
	/// </summary>
	static upgrade_ui open(int research_money, params int[] completed_submissions)
	{
		player_stats stats = host.start().stats;
		complete(stats, completed_submissions);
		stats.ResearchMoney = research_money;
		host.frames(1);
		host.click(((menu_ui)main.ui).research_btn);
		host.until_loaded("upgrade_screen");
		return (upgrade_ui)main.ui;
	}

	static void complete(player_stats stats, params int[] submissions)
	{
		// Each listed submission is added as finished at 100 percent.
		stats.SubmissionsProgress.AddRange(submissions.Select(id => new player_submission_progress { submission_id = id, score_in_percents = 100 }));
	}

	static string text(GameObject label)
	{
		return label.GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Drags the carousel by the given degrees and lets it settle.
	/// </summary>
	static void drag(upgrade_ui ui, float degrees)
	{
		// Press, one horizontal drag of the given degrees, release; 30 frames let the carousel
		// settle on a card.
		UIEventListener place = UIEventListener.Get(ui.buildings_place);
		place.onPress(ui.buildings_place, true);
		place.onDrag(ui.buildings_place, new Vector2(degrees, 0));
		place.onPress(ui.buildings_place, false);
		host.frames(30);
	}

	static string[] notices(upgrade_ui ui)
	{
		// Texts of every tweened notice on the main panel, in child order.
		return ui.main_panel.GetComponentsInChildren<TweenPosition>().Select(t => text(t.transform.Find("Label").gameObject)).ToArray();
	}

	[Fact]
	public void research_button_opens_the_screen_where_a_grade_is_unlocked()
	{
		upgrade_ui ui = open(50, 1);
		player_stats stats = main.instance.stats;
		int crystals = stats.RealMoney;
		// Seven children on the carousel; the current card is the Flamethrower at 30 points.
		Assert.Equal(7, ui.buildings_place.transform.childCount);
		Assert.Equal("Flamethrower", text(ui.cur_tower_name));
		Assert.Equal("30", ui.price_tf.text);
		Assert.Equal("Open", text(ui.upgrade_btn.transform.Find("Label").gameObject));

		host.click(ui.upgrade_btn);
		Assert.Equal(1, stats.GetHighestAvaibleGrade(game.towers_name.fire));
		// Opening grade 1 spends its 30 points: 50 - 30 = 20, and the card moves on to grade 2 at
		// 80 points.
		Assert.Equal("20", text(ui.real_money_tf));
		Assert.Equal("110 (+10%)", ui.radius_tf.text);
		Assert.Equal("5 (+65%)", ui.damage_tf.text);
		Assert.Equal("+1", ui.targets_tf.text);
		Assert.Equal("80", ui.price_tf.text);
		Assert.Equal("Needs Headquarters grade 2", ui.needs_tf_1.text);
		Assert.True(ui.buildings_place.transform.GetChild(0).Find("grade_levels_obj").renderer.enabled);
		Assert.True(stats.AchievmentProgress.is_completed_achievement("open_fire1"));
		// Crystals rise by 2 as open_fire1 completes.
		Assert.Equal(crystals + 2, stats.RealMoney);

		host.click(ui.upgrade_btn);
		// Grade 2 needs Headquarters grade 2, so the click only notifies.
		Assert.Equal(new[] { "Conditions not met" }, notices(ui));
		drag(ui, 90);
		Assert.Equal("Machine gun", text(ui.cur_tower_name));
		Assert.Equal("150 (+5%)", ui.radius_tf.text);

		host.click(ui.back_btn);
		host.until_loaded("main_menu");
		Assert.Empty(EngineHost.exceptions);
		// Restarting with saves kept shows the grade and the points were saved.
		host.start(keep_saves: true);
		Assert.Equal(1, main.instance.stats.GetHighestAvaibleGrade(game.towers_name.fire));
		Assert.Equal(20, main.instance.stats.ResearchMoney);
	}

	[Fact]
	public void the_freezers_card_shows_its_next_grades_freeze_strength_and_length()
	{
		upgrade_ui ui = open(0);
		// Added after the screen opened; the Freezer card reached by the drag then shows these
		// next-grade values.
		main.instance.stats.AccessOpened.Add(31);
		drag(ui, -60);
		Assert.Equal("Freezer", text(ui.cur_tower_name));
		Assert.Equal("40 (+30%)", ui.freeze_strength_tf.text);
		Assert.Equal("2.5 (+25%)", ui.freeze_length_tf.text);
	}

	[Fact]
	public void refusals_report_the_last_broken_rule_and_open_nothing()
	{
		player_stats stats = host.start().stats;
		// Each call reports one refused rule; meeting them one by one shows the order: mission,
		// then points, then success, then the earlier grade needed.
		Assert.Equal(R.mission_not_completed, stats.UnlockAccess(game.towers_name.fire));
		complete(stats, 1);
		Assert.Equal(R.not_enough_research_points, stats.UnlockAccess(game.towers_name.fire));
		stats.ResearchMoney = 1000;
		Assert.Equal(R.success, stats.UnlockAccess(game.towers_name.fire));
		Assert.Equal(R.prev_grade_not_earned, stats.UnlockAccess(game.towers_name.fire));
		complete(stats, 3, 7);
		Assert.Equal(R.success, stats.UnlockAccess(game.towers_name.main_build));
		Assert.Equal(R.tower_is_not_above_grade, stats.UnlockAccess(game.towers_name.main_build));
		// 21 and 2 are appended in unlock order after the three start accesses.
		Assert.Equal(new[] { 1, 11, 12, 21, 2 }, stats.AccessOpened);
		// 1000 - 870 = 130 spent: 30 for the fire grade, so 100 for Headquarters grade 2.
		Assert.Equal(870, stats.ResearchMoney);

		// Headquarters at grade 2 now lets fire grade 2 through, and Headquarters opens one grade
		// more.
		Assert.Equal(R.success, stats.UnlockAccess(game.towers_name.fire));
		Assert.Equal(R.success, stats.UnlockAccess(game.towers_name.main_build));
		access_struct never = new access_struct();
		// An access whose needs name mission -10 is reported as not_implemented_yet.
		JsonUtility.FromJsonOverwrite("{'__id': 14, '__tower': 'machinegun', '__grade': 4, '__needs': {'__tower': 'machinegun', '__grade': 2, '__completed_missions_id': -10}}", never);
		main.instance.accesses = main.instance.accesses.Append(never).ToArray();
		Assert.Equal(R.not_implemented_yet, stats.IsCanUnlockAccess(14, false));
	}

	[Fact]
	public void refused_upgrades_show_why()
	{
		upgrade_ui ui = open(0, 1);
		drag(ui, -90);
		Assert.Equal("Flamethrower", text(ui.cur_tower_name));
		host.click(ui.upgrade_btn);
		// With no points, the first refusal is about research points.
		Assert.Contains("Not enough research points", notices(ui));
		main.instance.stats.ResearchMoney = 1000;
		host.click(ui.upgrade_btn);
		complete(main.instance.stats, 3, 7);
		drag(ui, 180);
		Assert.Equal("Headquarters", text(ui.cur_tower_name));
		host.click(ui.upgrade_btn);
		// The first click opens Headquarters grade 2; the second is refused, leaving grade 2.
		host.click(ui.upgrade_btn);
		Assert.Contains("Conditions not met", notices(ui));
		Assert.Equal(2, main.instance.stats.GetHighestAvaibleGrade(game.towers_name.main_build));
	}

	[Fact]
	public void unlock_all_opens_every_grade_only_once_paid()
	{
		// The Freezer's first grade opened for 40 of 200 points.
		upgrade_ui ui = open(200, 2);
		player_stats stats = main.instance.stats;
		Assert.Equal("Freezer", text(ui.cur_tower_name));
		// Opens the Freezer's first grade, taking 40 points.
		host.click(ui.upgrade_btn);
		int crystals = stats.RealMoney;
		Assert.True(ui.buy_all_btn.activeSelf);
		host.click(ui.buy_all_btn);
		host.frames(10);
		// Unpaid, the purchase leaves the accesses as they were.
		Assert.Equal(new[] { 1, 11, 12, 31 }, stats.AccessOpened);

		GoogleIAB.paid = true;
		GameServer.Install();
		// Billing reports paid and the game server answers OK, so the purchase goes through.
		GameServer.billingAnswer = "OK";
		host.click(ui.buy_all_btn);
		host.frames(10);
		// Each access once; the points spent before are not taken again.
		Assert.Equal(main.instance.accesses.Select(a => a.id).OrderBy(id => id), stats.AccessOpened.OrderBy(id => id));
		// Only the 40 spent before are gone: 200 - 40 = 160.
		Assert.Equal(160, stats.ResearchMoney);
		Assert.False(ui.buy_all_btn.activeSelf);
		// The purchase takes no crystals and leaves no popup behind.
		Assert.Equal(crystals, stats.RealMoney);
		Assert.Null(Object.FindObjectOfType(typeof(popup_panel)));
		Assert.Empty(EngineHost.exceptions);
		host.start(keep_saves: true);
		// The unlocked grades survive a restart: the bfg stands at grade 3.
		Assert.Equal(3, main.instance.stats.GetHighestAvaibleGrade(game.towers_name.bfg));
	}
}
