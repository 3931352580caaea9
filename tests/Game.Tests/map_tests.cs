// The map screen (mission list and arrows, submission info, Go, research, back) and the lock rules it rests on.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class map_tests
{
	/// <summary>
	/// This casts main.ui to menu_ui, so it only works while the main menu is the current screen.
	/// </summary>
	static map_ui open_map()
	{
		host.frames(2);
		host.click(((menu_ui)main.ui).map_btn);
		host.until_loaded("map_screen");
		return (map_ui)main.ui;
	}

	/// <summary>
	/// The list's buttons are pooled, and hidden ones stay inactive children, so only the active
	/// ones, in child order, count as the listed submissions.
	/// </summary>
	static GameObject[] shown_buttons(map_ui ui)
	{
		Transform list = ui.submission_container.transform;
		return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).gameObject).Where(b => b.activeSelf).ToArray();
	}

	static T[] of_buttons<T>(map_ui ui, System.Func<GameObject, T> get)
	{
		return shown_buttons(ui).Select(get).ToArray();
	}

	/// <summary>
	/// A tap on a submission button as NGUI delivers it: the list's collider in front of the buttons takes it.
	/// </summary>
	static void tap(map_ui ui, GameObject button)
	{
		// The ray starts 10 units in front of the button and runs along +z, and it must hit the
		// list container's collider, not the button itself.
		RaycastHit hit;
		Assert.True(Physics.Raycast(button.transform.position + new Vector3(0, 0, -10), Vector3.forward, out hit, 100, -1));
		Assert.Same(ui.submission_container.gameObject, hit.collider.gameObject);
		// The hit is stored where NGUI keeps the last raycast hit before the container's click
		// handler runs.
		UICamera.lastHit = hit;
		host.click(hit.collider.gameObject);
	}

	static void progress(int submission_id, int percents)
	{
		// This adds the progress record straight to the stats, with no battle played.
		main.instance.stats.SubmissionsProgress.Add(new player_submission_progress { submission_id = submission_id, score_in_percents = percents, played_times = 1 });
	}

	static GameObject point(map_ui ui, int submission_id)
	{
		return ui.map_points_holder.transform.Find("point" + submission_id).gameObject;
	}

	[Fact]
	public void map_lists_the_mission_shows_a_submission_and_goes_to_battle()
	{
		main game_main = host.start();
		progress(1, 100);
		progress(2, 59);
		map_ui ui = open_map();
		Assert.Equal("Outskirts", ui.missions_header.text);
		Assert.Equal(new[] { "First contact", "Crossroads", "Bridge", "Last stand" }, of_buttons(ui, b => b.transform.Find("Label").GetComponent<UILabel>().text));
		Assert.Equal(new[] { 5, 2, 0, 0 }, of_buttons(ui, b => b.GetComponentsInChildren<stars_pb_item>().Count(s => s.is_filled)));
		Assert.Equal(new[] { 1f, 1f, 1f, 0.3f }, of_buttons(ui, b => b.transform.Find("Label").GetComponent<UILabel>().alpha));

		tap(ui, shown_buttons(ui)[1]);
		host.frames(90);
		Vector3 earth = ui.earth_obj.transform.position;
		// A dot product above 0.995 means the camera, seen from the earth, lies within about 5.7
		// degrees of point 2's direction.
		Assert.True(Vector3.Dot((ui.main_camera.transform.position - earth).normalized, (point(ui, 2).transform.position - earth).normalized) > 0.995f);
		map_screen_submission_info info = ui.submission_info;
		Assert.Equal("Crossroads", info.submission_header.text);
		Assert.Equal("Hold the crossroads.", info.submission_description.text.Replace('\n', ' '));
		Assert.Equal("Max reward: 36", info.max_reward_drop_info.text);
		Assert.False(ui.mission_container_wrapper.activeSelf);

		// The first Back closes the submission info and shows the list again, and the second
		// leaves for the main menu.
		host.click(ui.back_btn);
		host.frames(15);
		Assert.True(ui.mission_container_wrapper.activeSelf);
		Assert.False(info.submission_header.gameObject.activeInHierarchy);
		host.click(ui.back_btn);
		host.until_loaded("main_menu");

		ui = open_map();
		// Clicking a map point opens its submission the same way a list button does.
		point(ui, 1).SendMessage("OnMouseUpAsButton");
		host.frames(60);
		Assert.Equal("First contact", ui.submission_info.submission_header.text);
		host.click(ui.submission_info.go_btn);
		host.until_loaded("game");
		Assert.Equal(1, game_main.stats.CurrentSubmissionId);
		Assert.Empty(EngineHost.exceptions);
	}

	[Theory, InlineData(true), InlineData(false)]
	public void go_with_a_battle_save_asks_first(bool accept)
	{
		main game_main = host.start();
		progress(1, 100);
		game_main.stats.CurrentSubmissionId = 1;
		// The save file holds only a version string, which is enough to show continue_btn.
		using (BinaryWriter writer = new BinaryWriter(File.Create(game_saved_data.PATH)))
		{
			writer.Write("1.11v");
		}
		map_ui ui = open_map();
		Assert.True(ui.continue_btn.activeSelf);
		tap(ui, shown_buttons(ui)[1]);
		host.frames(60);
		host.click(ui.submission_info.go_btn);
		confirm_window window = ui.GetComponentInChildren<confirm_window>();
		Assert.Equal("A saved battle exists. Start a new one and lose it?", window.message.text);
		// The clickable button is the label's parent.
		host.click((accept ? window.yes_label : window.no_label).transform.parent.gameObject);
		host.until_loaded("game");
		// Either answer loads the game; accepting starts submission 2 and deletes the save, while
		// declining keeps submission 1 and the file.
		Assert.Equal(accept ? 2 : 1, game_main.stats.CurrentSubmissionId);
		Assert.Equal(!accept, File.Exists(game_saved_data.PATH));
	}

	[Fact]
	public void arrows_wrap_locked_submissions_do_nothing_and_test_mode_opens_them()
	{
		main game_main = host.start();
		// Submission 8 made a normal one: the pooled button that showed additional submission 4 shows it next.
		JsonUtility.FromJsonOverwrite("{\"__is_additional\": false}", game_main.get_submission(8));
		map_ui ui = open_map();
		UIWidget last_back = shown_buttons(ui)[3].transform.Find("Background").GetComponent<UIWidget>();
		Assert.Equal(ui.additional_mission_back_color, last_back.color);

		// Tapping a locked submission and its point opens nothing: the list stays shown and the
		// camera stays at its start position.
		tap(ui, shown_buttons(ui)[2]);
		point(ui, 3).SendMessage("OnMouseUpAsButton");
		host.frames(60);
		Assert.True(ui.mission_container_wrapper.activeSelf);
		Assert.Equal(ui.main_camera.transform.position, new Vector3(0, 0, 300));

		string[] headers = new string[3];
		for (int i = 0; i < 3; i++)
		{
			// Right, right, then left from Outskirts visits Downtown, Outskirts, Downtown, so the
			// arrows wrap around two missions.
			host.click(i < 2 ? ui.mission_switcher_right : ui.mission_switcher_left);
			headers[i] = ui.missions_header.text;
		}
		Assert.Equal(new[] { "Downtown", "Outskirts", "Downtown" }, headers);
		Assert.Equal("Streets", shown_buttons(ui)[0].transform.Find("Label").GetComponent<UILabel>().text);
		// The same pooled background now holds the locked colour, not the additional-submission
		// colour.
		Assert.Equal(new Color(1, 1, 1, 0.3f), last_back.color);
		Assert.True(point(ui, 5).activeSelf);
		Assert.False(point(ui, 1).activeSelf);

		host.click(ui.mission_switcher_right);
		// activate_test_mode needs a debug build; without one it throws, as menu_tests shows.
		Debug.isDebugBuild = true;
		game_main.activate_test_mode();
		tap(ui, shown_buttons(ui)[2]);
		// In test mode, tapping the third submission records progress for 3, 2 and 1 in that
		// order, and each then shows 5 stars.
		Assert.Equal(new[] { 3, 2, 1 }, game_main.stats.SubmissionsProgress.Select(p => p.submission_id));
		Assert.Equal(new[] { 5, 5, 5, 0 }, of_buttons(ui, b => b.GetComponentsInChildren<stars_pb_item>().Count(s => s.is_filled)));
		Assert.Equal(1f, shown_buttons(ui)[3].transform.Find("Label").GetComponent<UILabel>().alpha);

		host.click(ui.research_btn.transform.parent.gameObject);
		host.until_loaded("upgrade_screen");
	}
}
