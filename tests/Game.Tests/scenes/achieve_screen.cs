// Scene achieve_screen: achivements_ui with the clipped list of one category's achievements (earned and not earned items).
using UnityEngine;

public static partial class host
{
	/// <summary>
	/// Set by register_achieve_screen and read by scene_achieve_screen, so registration has to run
	/// before the scene is built, or achivements_ui gets null item prefabs.
	/// </summary>
	static GameObject _earned_item, _not_earned_item;

	static void register_achieve_screen()
	{
		_earned_item = EngineHost.Prefab(() => achieve_item("earned_item"));
		_not_earned_item = EngineHost.Prefab(() => achieve_item("not_earned_item"));
	}

	/// <summary>
	/// Both item prefabs get the same children (title, desc, ico_place, and real_money holding a
	/// Label); they differ only in the root's name.
	/// </summary>
	static GameObject achieve_item(string name)
	{
		GameObject item = sprite(null, name).gameObject;
		label(item, "title");
		label(item, "desc");
		sprite(item, "ico_place");
		label(sprite(item, "real_money").gameObject, "Label");
		return item;
	}

	static void scene_achieve_screen()
	{
		achivements_ui ui = ui<achivements_ui>();
		ui.icos_atlas = _atlas;
		ui.back_btn = button(panel(ui), "back_btn");
		GameObject list = child(panel(ui), "list", typeof(UIPanel));
		ui.items_container = child(list, "items", typeof(UIGrid), typeof(BoxCollider));
		// Each achievement item takes a 100-unit cell in the grid.
		ui.items_container.GetComponent<UIGrid>().cellHeight = 100;
		ui.earned_achiev_item = _earned_item;
		ui.not_earned_achiev_item = _not_earned_item;
	}
}
