// Scene upgrade_screen: upgrade_ui with the tower carousel (a preview per tower with its grade badge), the stats,
// description and base panels, the needs and price labels, and the upgrade, buy-all and back buttons.
using System.Linq;
using UnityEngine;

public static partial class host
{
	static void scene_upgrade_screen()
	{
		upgrade_ui ui = ui<upgrade_ui>();
		GameObject panel = host.panel(ui);
		// The ellipse is 300 by 100, with angles from 0 to 180, for the tower carousel's layout.
		ui.ellipse_size = new Vector2(300, 100);
		ui.ellipse_angles = new Vector2(0, 180);
		ui.scroll_koef = 1;
		ui.slideback_velocity = 300;
		ui.pxls_between_labels = 10;
		ui.buildings_place = button(panel, "buildings_place");
		ui.towers_sprites = EngineHost.Prefab(() =>
		{
			// The preview gets one clip per tower, named by tower_full_name from
			// main.instance.towers. Its grade badge child has clips grade1 to grade3.
			GameObject preview = animated(null, "tower", main.instance.towers.Select(t => t.tower_full_name).ToArray()).gameObject;
			animated(preview, "grade_levels_obj", "grade1", "grade2", "grade3");
			return preview;
		});
		ui.cur_tower_name = label(panel, "cur_tower_name").gameObject;
		ui.real_money_tf = label(panel, "real_money_tf").gameObject;
		ui.back_btn = button(panel, "back_btn");
		ui.buy_all_btn = button(panel, "buy_all_btn");
		ui.coming_soon_panel = child(panel, "coming_soon_panel");

		ui.upgrade_info_panel = child<UIPanel>(panel, "upgrade_info_panel");
		GameObject info = ui.upgrade_info_panel.gameObject;
		ui.upgrade_btn = button(info, "upgrade_btn");
		// The upgrade button's label gets a UILocalize, but no key is set here.
		label(ui.upgrade_btn, "Label").gameObject.AddComponent<UILocalize>();
		ui.upgrade_price_tf = label(info, "upgrade_price_tf").gameObject;
		ui.price_tf = label(info, "price_tf");
		ui.needs_tf_1 = label(info, "needs_tf_1");
		ui.needs_tf_2 = label(info, "needs_tf_2");
		ui.next_grade_sprite_info = animated(info, "next_grade", "grade1", "grade2", "grade3");

		ui.info_panel = child(info, "info_panel");
		foreach (string stat in new[] { "radius", "damage", "targets", "aspd", "freeze_strength", "freeze_length" })
		{
			// Each stat fills two fields by reflection: stat_label_tf gets the caption's
			// GameObject and stat_tf the UILabel. For example, "aspd" fills aspd_label_tf and
			// aspd_tf, and a name with no matching field makes GetField return null.
			typeof(upgrade_ui).GetField(stat + "_label_tf").SetValue(ui, caption(ui.info_panel, stat + "_label_tf").gameObject);
			typeof(upgrade_ui).GetField(stat + "_tf").SetValue(ui, label(ui.info_panel, stat + "_tf"));
		}
		ui.description_panel = child(info, "description_panel");
		label(ui.description_panel, "description_tf");
		ui.base_info_panel = child(info, "base_info_panel");
		ui.base_hp_label = caption(ui.base_info_panel, "base_hp_label");
		ui.base_hp_value = label(ui.base_info_panel, "base_hp_value");
	}

	/// <summary>
	/// A localized caption, keyed upgrade_screen.NAME.
	/// </summary>
	static UILabel caption(GameObject parent, string name)
	{
		UILabel caption = label(parent, name);
		// For example, the name "radius_label_tf" gives the key "upgrade_screen.radius_label_tf".
		caption.gameObject.AddComponent<UILocalize>().key = "upgrade_screen." + name;
		return caption;
	}

	/// <summary>
	/// A tk2d animated sprite with placeholder art and one empty clip per name.
	/// </summary>
	public static tk2dAnimatedSprite animated(GameObject parent, string name, params string[] clips)
	{
		tk2dAnimatedSprite sprite = child<tk2dAnimatedSprite>(parent, name);
		// Every animated sprite is 64×64. Its clips are empty, carrying only the names passed in.
		sprite.size = new Vector2(64, 64);
		sprite.clips.AddRange(clips.Select(clip => new tk2dSpriteAnimationClip { name = clip }));
		return sprite;
	}
}
