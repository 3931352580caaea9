// Scene bank_screen: bank_ui with its money labels, back button, item grid and the usual, bonus and social item prefabs.
using UnityEngine;

public static partial class host
{
	/// <summary>
	/// These are public because the battle scene's bank_window prefab takes the same two item
	/// prefabs. They stay null until register_bank_screen has run.
	/// </summary>
	public static GameObject bank_usual_item, bank_bonus_item;
	static GameObject _social_item;

	static void register_bank_screen()
	{
		// The builder makes three objects but hands only _social_item back to EngineHost.Prefab,
		// and that return value is dropped. All three reach later code only through the
		// assignments to the fields inside it.
		EngineHost.Prefab(() =>
		{
			// Each money item is a button with its component added to the root, its labels as
			// named children, and a btn_rsz button inside.
			bank_usual_item = button(null, "bank_usual_item");
			bank_usual_item usual = bank_usual_item.AddComponent<bank_usual_item>();
			usual.real_money_label = label(bank_usual_item, "price");
			usual.crystal_value_label = label(bank_usual_item, "crystals");
			button(bank_usual_item, "btn_rsz");

			bank_bonus_item = button(null, "bank_bonus_item");
			bank_bonus_item bonus = bank_bonus_item.AddComponent<bank_bonus_item>();
			bonus.real_money_label = label(bank_bonus_item, "price");
			bonus.base_crystal_label = label(bank_bonus_item, "crystals");
			bonus.additional_crystal_label = label(bank_bonus_item, "bonus_crystals");
			bonus.bonus_research_label = label(bank_bonus_item, "bonus_research");
			button(bank_bonus_item, "btn_rsz");

			_social_item = button(null, "social_item");
			sprite(_social_item, "ico");
			label(_social_item, "reward");
			label(_social_item, "is_done");
			button(_social_item, "btn_rsz");
			return _social_item;
		});
	}

	/// <summary>
	/// This needs register_bank_screen to have run first, since the three item prefab fields are
	/// read here.
	/// </summary>
	static void scene_bank_screen()
	{
		bank_ui ui = ui<bank_ui>();
		GameObject panel = host.panel(ui);
		ui.real_currency_label = label(panel, "real_currency");
		ui.research_currency_label = label(panel, "research_currency");
		ui.back_btn = button(panel, "back_btn");
		ui.bank_items_grid = child<UIGrid>(panel, "grid");
		// With one item per line, every bank item starts a new line of the grid.
		ui.bank_items_grid.maxPerLine = 1;
		ui.bank_usual_item_prefab = bank_usual_item;
		ui.bank_bonus_item_prefab = bank_bonus_item;
		ui.social_item_prefab = _social_item;
	}
}
