// Jobs 2-5: the main menu, the settings window, quit with Escape, the debug tools.
using System.IO;
using UnityEngine;
using Xunit;

public class menu_tests
{
	static menu_ui menu()
	{
		return (menu_ui)main.ui;
	}

	[Fact]
	public void menu_buttons_lead_to_the_screens_and_windows()
	{
		host.start();
		host.frames(2);
		Assert.False(menu().continue_btn.activeSelf);
		host.click(menu().achieve_btn);
		host.frames(1);
		Assert.NotNull(Object.FindObjectOfType(typeof(achievement_window)));
		host.click(menu().facebook_btn);
		Assert.Equal(main.instance.facebook_public_link, Assert.Single(Application.openedUrls));

		using (PFBinaryWriter writer = new PFBinaryWriter(File.Create(game_saved_data.PATH)))
		{
			writer.Write("1.11v");
		}
		foreach ((string btn, string scene) in new[] { ("map_btn", "map_screen"), ("research_btn", "upgrade_screen"), ("bank_btn", "bank_screen") })
		{
			host.click((GameObject)typeof(menu_ui).GetField(btn).GetValue(menu()));
			host.until_loaded(scene);
			main.instance.screen = main.Screens.menu;
			host.until_loaded("main_menu");
		}
		Assert.Empty(EngineHost.exceptions);
		main.instance.stats.CurrentSubmissionId = 3;
		Assert.True(menu().continue_btn.activeSelf);
		host.click(menu().continue_btn);
		Assert.Equal(main.Screens.battle, main.instance.screen);
		Assert.Equal(3, main.instance.stats.CurrentSubmissionId);
		host.until_loaded("game");
	}
}
