// Build a tower on a free tile (tower button, tile, confirm), upgrade it, sell it; and the refusals
// (locked tower, too little energy, tile taken or not buildable, upgrade locked/too poor/at the top, a drag).
using System.Linq;
using UnityEngine;
using Xunit;
using types = achievement_struct.achievement_types;

public class tower_build_tests
{
	/// <summary>
	/// A free, buildable tile: the first test builds, upgrades and sells a tower on it.
	/// </summary>
	static readonly Vector2 TILE = new Vector2(2, 2);

	static Vector2 at(Vector2 tile)
	{
		return game.instance.get_level().tiles.get_tile_pos(tile);
	}

	static GameObject tower_btn(string name)
	{
		return game.instance.ui.towers_panel.transform.Find(name).gameObject;
	}

	/// <summary>
	/// The tower action button of that name (tower_actions_btns' child).
	/// </summary>
	static GameObject action(string name)
	{
		return game.instance.ui.tower_actions_btns.transform.Find(name).gameObject;
	}

	/// <summary>
	/// Names of the visible action buttons in child order; an empty array when the whole button bar
	/// is hidden, which the tests read as no buttons shown.
	/// </summary>
	static string[] actions_shown()
	{
		GameObject btns = game.instance.ui.tower_actions_btns;
		return btns.activeSelf ? btns.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray() : new string[0];
	}

	/// <summary>
	/// The text of the latest notification battle_ui showed.
	/// </summary>
	static string notice()
	{
		// Takes the last notification clone, since earlier ones may still be on the panel.
		return host.panel(game.instance.ui).transform.Cast<Transform>().Last(t => t.name == "notification(Clone)").Find("Label").GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Builds a machinegun on the tile through its button, the tile and confirm, and waits until it is built.
	/// </summary>
	static building build(Vector2 tile)
	{
		host.click(tower_btn("machinegun"));
		host.tap(at(tile));
		host.click(action("confirm_btn"));
		// 65 frames outlast the build: the first test shows the tower still upgrading after 55
		// frames and done after 65.
		host.frames(65);
		return game.instance.get_level().buildings[tile].GetComponent<building>();
	}

	[Fact]
	public void a_tower_is_built_on_a_free_tile_upgraded_and_sold_through_the_buttons()
	{
		game g = host.battle();
		level l = g.get_level();
		player_achievment_progress progress = main.instance.stats.AchievmentProgress;
		// Primed to 9 builds and 4 sells, so the single build and sell below complete
		// build_towers_10 and sell_towers_5.
		progress.report_progress(9, types.build_tower);
		progress.report_progress(4, types.sell_tower);

		host.click(tower_btn("machinegun"));
		Assert.True(l.is_tilemap_visible);
		Assert.True(g.ui.is_waiting_to_select_tile);
		host.tap(at(TILE));
		// The tapped tile already holds a preview tower, while energy stays 300 until confirm.
		GameObject preview = g.buildings_holder.transform.Find("machinegun1(Clone)").gameObject;
		Assert.Equal(at(TILE), (Vector2)preview.transform.position);
		Assert.Equal(new[] { "confirm_btn", "decline_btn" }, actions_shown());
		Assert.Equal(300, l.energy);

		host.click(action("confirm_btn"));
		building tower = l.buildings[TILE].GetComponent<building>();
		// Confirm turns the preview itself into the building rather than spawning another.
		Assert.Same(preview, tower.gameObject);
		// get_tile_val is false for a taken tile and true again once the sale frees it.
		Assert.False(l.tiles.get_tile_val(TILE));
		// Building costs 40, the machinegun button's price: 300 - 40 = 260.
		Assert.Equal(260, l.energy);
		Assert.False(l.is_tilemap_visible);
		Assert.True(progress.is_completed_achievement("build_towers_10"));
		Assert.True(tower.is_upgrading);
		host.frames(55);
		Assert.True(tower.is_upgrading);
		host.frames(10);
		Assert.False(tower.is_upgrading);

		host.tap(at(TILE));
		Assert.Equal(new[] { "sell_btn", "upgrade_btn" }, actions_shown());
		Assert.Equal("60", action("upgrade_btn").transform.Find("tf/Label").GetComponent<UILabel>().text);
		host.click(action("upgrade_btn"));
		// Upgrade charges the 60 on its label at once: 260 - 60 = 200.
		Assert.Equal(200, l.energy);
		host.frames(85);
		Assert.Same(tower.gameObject, l.buildings[TILE]);
		host.frames(10);
		// The upgrade swaps objects between 85 and 95 frames: the old one stays in buildings until
		// then and is destroyed after, which Unity's == null reports.
		Assert.True(tower == null);
		building upgraded = l.buildings[TILE].GetComponent<building>();
		Assert.Equal("machinegun2(Clone)", upgraded.name);
		Assert.Equal(at(TILE), (Vector2)upgraded.transform.position);

		host.tap(at(TILE));
		Assert.Equal("50", action("sell_btn").transform.Find("tf/Label").GetComponent<UILabel>().text);
		host.click(action("sell_btn"));
		// Selling pays the label's 50: 200 + 50 = 250, removes the entry and frees the tile.
		Assert.Equal(250, l.energy);
		Assert.Empty(l.buildings);
		Assert.True(l.tiles.get_tile_val(TILE));
		Assert.True(progress.is_completed_achievement("sell_towers_5"));
		Assert.Contains(g.GetComponentsInChildren<UILabel>(), label => label.text == "+50");
		host.frames(1);
		Assert.True(upgraded == null);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_locked_tower_too_little_energy_a_taken_or_unbuildable_tile_build_nothing()
	{
		game g = host.battle();
		level l = g.get_level();
		Transform fire = tower_btn("fire").transform;
		// A locked tower shows no ico child and a disabled-colour icon.
		Assert.False(fire.Find("ico").gameObject.activeSelf);
		Assert.Equal(g.ui.tower_btn_disabled_color, fire.Find("tower_ico").GetComponent<UISprite>().color);
		Assert.Equal("40", tower_btn("machinegun").transform.Find("tf/Label").GetComponent<UILabel>().text);
		host.click(fire.gameObject);
		Assert.Equal("Tower not researched yet", notice());
		Assert.False(g.ui.is_preview_active);
		Assert.False(l.is_tilemap_visible);

		build(TILE);
		// The taken TILE and two tiles treated here as unbuildable; each tap closes the selection
		// with nothing built and energy still 260.
		foreach (Vector2 tile in new[] { TILE, new Vector2(0, 1), new Vector2(12, 2) })
		{
			host.click(tower_btn("machinegun"));
			host.tap(at(tile));
			Assert.False(g.ui.is_preview_active);
			Assert.False(l.is_tilemap_visible);
			Assert.Single(l.buildings);
			Assert.Equal(260, l.energy);
		}

		// One under the price of 40: the icon recolours and the button only notifies.
		l.energy = 39;
		Assert.Equal(g.ui.tower_ico_not_enough_money_color, tower_btn("machinegun").transform.Find("tower_ico").GetComponent<UISprite>().color);
		host.click(tower_btn("machinegun"));
		Assert.Equal("Not enough energy", notice());
		Assert.False(g.ui.is_preview_active);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void upgrade_is_refused_when_too_poor_locked_or_at_the_top()
	{
		game g = host.battle();
		level l = g.get_level();
		build(TILE);
		// One under the upgrade price of 60, so not_enough_btn stands in for upgrade_btn.
		l.energy = 59;
		host.tap(at(TILE));
		Assert.Equal(new[] { "sell_btn", "not_enough_btn" }, actions_shown());
		host.click(action("not_enough_btn"));
		Assert.Equal("Not enough energy", notice());
		Assert.Empty(actions_shown());

		host.tap(at(TILE));
		// Energy is raised while the buttons are already shown, and the set follows it:
		// upgrade_btn replaces not_enough_btn.
		l.energy = 60;
		Assert.Equal(new[] { "sell_btn", "upgrade_btn" }, actions_shown());
		host.click(action("upgrade_btn"));
		host.frames(100);
		host.tap(at(TILE));
		// Grade 3 stays locked until access 13 is added below, so low_level_btn shows.
		Assert.Equal(new[] { "sell_btn", "low_level_btn" }, actions_shown());
		host.click(action("low_level_btn"));
		Assert.Equal("Tower not researched yet", notice());
		Assert.Equal("machinegun2(Clone)", l.buildings[TILE].name);

		main.instance.stats.AccessOpened.Add(13);
		l.energy = 90;
		host.tap(at(TILE));
		host.click(action("upgrade_btn"));
		host.frames(130);
		host.tap(at(TILE));
		// After the third grade, max_btn replaces the upgrade button.
		Assert.Equal(new[] { "sell_btn", "max_btn" }, actions_shown());
		host.click(action("max_btn"));
		Assert.Equal("Top grade reached", notice());
		Assert.Equal("machinegun3(Clone)", l.buildings[TILE].name);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_drag_does_not_hide_the_tower_buttons_a_tap_does_and_an_upgrading_tower_shows_none()
	{
		game g = host.battle();
		build(TILE);
		Vector2 away = at(new Vector2(6, 5));
		host.tap(at(TILE));
		// With 30f as second argument the tap counts as a drag, which leaves the buttons open; the
		// plain tap after it hides them.
		host.tap(away, 30f);
		Assert.Equal(new[] { "sell_btn", "upgrade_btn" }, actions_shown());
		host.tap(away);
		Assert.Empty(actions_shown());

		host.tap(at(TILE));
		host.click(action("upgrade_btn"));
		// A tower mid-upgrade shows no action buttons when tapped.
		host.tap(at(TILE));
		Assert.Empty(actions_shown());
		Assert.Empty(EngineHost.exceptions);
	}
}
