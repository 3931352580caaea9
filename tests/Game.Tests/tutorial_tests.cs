// Job 18: a new player's first battle, guided by the tutorial to the win.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class tutorial_tests
{
	readonly ITestOutputHelper output;
	public tutorial_tests(ITestOutputHelper o) { output = o; }

	[Fact]
	public void probe()
	{
		main game_main = host.start();
		game g = host.start_battle(1);
		level l = g.get_level();
		battle_ui ui = g.ui;
		string last = "";
		bool hand = false;
		for (int i = 0; i < 30 * 200 && Application.loadedLevelName == "game"; i++)
		{
			host.frames(1);
			if (Application.loadedLevelName != "game") break;
			Transform p = ui.transform.Find("Panel/tutorial_panel(Clone)");
			if (p != null)
			{
				string t = p.GetComponent<tutorial_panel>().panel_text.text;
				if (t != last && Localization.instance.Get("tutorial.step" + 1).Length > 0 && Enumerable.Range(1, 14).Any(n => Localization.instance.Get("tutorial.step" + n) == t)) output.WriteLine(i / 30f + " text: " + t + " played " + p.audio.played.Count);
				last = t;
				Transform h = ui.transform.Find("Panel/hand(Clone)");
				if (h.gameObject.activeSelf != hand) { hand = !hand; output.WriteLine(i / 30f + " hand " + hand + " " + h.localPosition); }
			}
			if (i % 300 == 0) output.WriteLine(i / 30f + " wave " + g.get_units().current_wave + " hp " + l.hp + " energy " + l.energy + " units " + g.get_units().current_unit_count);
		}
		output.WriteLine(Application.loadedLevelName);
		foreach (var e in EngineHost.exceptions) output.WriteLine(e.ToString());
	}
}
