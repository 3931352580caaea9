// Scene `map_screen`: map_ui on the UI root with the GUI camera and its panel (mission header, arrows, the
// submission list and its button pool prefab, the submission info panel, go/back/research/continue buttons), and the
// globe: its camera and a map_mission_point per submission of data/.
using UnityEngine;

public static partial class host
{
	static void scene_map_screen()
	{
		// The globe camera sits at z 300 and the mission points at z 100.
		GameObject globe_camera = child(null, "Main Camera", typeof(Camera));
		globe_camera.transform.position = new Vector3(0, 0, 300);
		GameObject earth = child(null, "earth");
		GameObject points = child(earth, "points");
		// One point is made for each submission of every mission, named point plus the submission
		// id, and it carries that id back through linked_submission_id.
		foreach (mission_struct mission in main.instance.missions)
		{
			foreach (sub_mission_struct submission in mission.submissions)
			{
				int id = submission.id;
				GameObject point = child(points, "point" + id, typeof(Renderer), typeof(TweenScale), typeof(map_mission_point));
				// The scale tween starts disabled, so a point does not play it when it is created.
				point.GetComponent<TweenScale>().enabled = false;
				point.GetComponent<map_mission_point>().linked_submission_id = id;
				// x grows by 20 per id and y alternates with the id's parity, since the % binds
				// before the *. For example, id 1 gives (-70, 20, 100) and id 2 gives (-50, -20,
				// 100).
				point.transform.position = new Vector3(id * 20 - 90, id % 2 * 40 - 20, 100);
			}
		}

		map_ui ui = ui<map_ui>();
		GameObject panel = host.panel(ui);
		ui.main_camera = globe_camera.GetComponent<Camera>();
		ui.earth_obj = earth;
		ui.map_points_holder = points;
		ui.back_btn = button(panel, "back_btn");
		ui.continue_btn = button(panel, "continue_btn");
		// research_btn holds the glow TweenAlpha under the button, not the button object itself.
		ui.research_btn = child<TweenAlpha>(button(panel, "research_btn"), "glow");
		ui.mission_switcher_left = button(panel, "left_arrow");
		ui.mission_switcher_right = button(panel, "right_arrow");
		ui.additional_mission_back_color = new Color(1f, 0.85f, 0.09f, 1f);

		GameObject header = child(panel, "header");
		ui.missions_header = label(header, "title");
		ui.mission_pb = stars(header);
		ui.mission_container_wrapper = child(panel, "missions");
		ui.mission_container_wrapper.transform.localPosition = new Vector3(0, -120, 0);
		ui.missions_container = child<UIPanel>(ui.mission_container_wrapper, "clip");
		// The submission list is a one-column UIGrid of 200×60 cells, the same size as the
		// BoxCollider of the submission button prefab below.
		ui.submission_container = child(ui.missions_container.gameObject, "list", typeof(BoxCollider), typeof(UIGrid)).GetComponent<UIGrid>();
		ui.submission_container.cellWidth = 200;
		ui.submission_container.cellHeight = 60;
		ui.submission_container.maxPerLine = 1;
		// Every submission button instantiated into the list has a label, a background sprite and
		// its own five-star bar.
		ui.submission_btn_prefab = EngineHost.Prefab(() =>
		{
			GameObject btn = child(null, "submission_btn", typeof(BoxCollider));
			btn.GetComponent<BoxCollider>().size = new Vector3(200, 60, 0);
			label(btn, "Label");
			sprite(btn, "Background");
			stars(btn);
			return btn;
		});

		GameObject info_obj = child(panel, "submission_info");
		map_screen_submission_info info = info_obj.AddComponent<map_screen_submission_info>();
		ui.submission_info = info;
		GameObject content = child(info_obj, "content");
		info._position_tweener = content.AddComponent<TweenPosition>();
		info._scale_tweener = content.AddComponent<TweenScale>();
		// The chained assignment gives both content tweeners the same 0.3 second duration, so
		// position and scale animate together.
		info._position_tweener.duration = info._scale_tweener.duration = 0.3f;
		info.preview_place = child<UITexture>(content, "preview");
		info.submission_header = label(content, "title");
		info.submission_description = label(content, "description");
		info.submission_description.lineWidth = 400;
		info.submission_description.transform.localScale = new Vector3(20, 20, 1);
		// The typewriter effect is attached to the description label, so description text is
		// revealed through it.
		info.info_anim = info.submission_description.gameObject.AddComponent<TypewriterEffect>();
		info.max_reward_drop_info = label(content, "max_reward");
		// The key is read by the code, which writes the label itself: a live UILocalize would overwrite that text.
		UILocalize localize = info.max_reward_drop_info.gameObject.AddComponent<UILocalize>();
		localize.key = "map_screen.max_reward";
		localize.enabled = false;
		info.points_ico = sprite(content, "points_ico");
		info.go_btn = button(content, "go_btn");
		info.achievments_container = child<UIGrid>(content, "achievements");
		// The achievement label prefab is a bare UILabel, instantiated into the achievements grid.
		info.achievment_label_prefab = EngineHost.Prefab(() => child(null, "achievement", typeof(UILabel)));
	}

	/// <summary>
	/// A five-star bar with its stars as children (stars_pb reuses them rather than instantiating).
	/// </summary>
	static stars_pb stars(GameObject parent)
	{
		stars_pb bar = child<stars_pb>(parent, "stars_pb");
		// Exactly five stars, star0 to star4, each with a full and an empty sprite child.
		for (int i = 0; i < 5; i++)
		{
			stars_pb_item star = child<stars_pb_item>(bar.gameObject, "star" + i);
			star.full_sprite = sprite(star.gameObject, "full");
			star.empty_sprite = sprite(star.gameObject, "empty");
		}
		return bar;
	}
}
