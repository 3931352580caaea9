// Job 12: the paid skills from battle_ui's buttons (airstrike, repair, towers speed-up, enemies slow-down) with
// their cooldown, and the in-battle bank window when crystals are short; the refusal rules they rest on.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class skill_tests
{
	static GameObject btn(game g, string name)
	{
		return g.ui.buffs_panel.transform.Find(name).gameObject;
	}

	static bool blocked(game g, string name)
	{
		return btn(g, name).transform.Find("hider").gameObject.activeSelf;
	}

	static void run_until(Func<bool> done, int max_frames = 3000)
	{
		for (int i = 0; i < max_frames && !done() && Application.loadedLevelName == "game"; i++)
		{
			host.close_wave_info();
			EngineHost.Frame(host.FRAME);
		}
	}

	static game battle()
	{
		host.start();
		host.complete_tutorial();
		game g = host.start_battle(2);
		host.close_wave_info();
		return g;
	}

	[Fact]
	public void explore()
	{
		game g = battle();
		level l = g.get_level();
		units u = g.get_units();
		run_until(() => u.current_unit_count > 0);
		Assert.Empty(EngineHost.exceptions);
		host.click(btn(g, "slowdown"));
		Assert.Equal(16, main.instance.stats.RealMoney);
		Assert.True(u.is_slowdown_used);
		Assert.Empty(EngineHost.exceptions);
		run_until(() => l.hp < l.max_hp);
		int hp = l.hp;
		host.click(btn(g, "repair"));
		Assert.Equal(13, main.instance.stats.RealMoney);
		Assert.Equal(Math.Min(l.max_hp, hp + 5), l.hp);
		Assert.Empty(EngineHost.exceptions);
		unit target = u.GetComponentsInChildren<unit>()[0];
		float life = target.life;
		Console.WriteLine("target " + target.transform.position + " life " + life);
		host.click(btn(g, "airstrike"));
		Assert.True(g.ui.is_airstrike_buff_selected);
		Input.mousePosition = g.main_camera.camera.WorldToScreenPoint(target.transform.position);
		g.gameObject.SendMessage("OnPress", true);
		host.frames(1);
		g.gameObject.SendMessage("OnPress", false);
		Assert.Equal(8, main.instance.stats.RealMoney);
		airstrike_animation strike = g.get_buff_anim("airstrike").GetComponent<airstrike_animation>();
		Assert.True(strike.is_playing);
		Console.WriteLine("strike at " + strike.transform.position);
		for (int i = 0; i < 60 && strike.is_playing; i++) { host.frames(1); Console.WriteLine(i + " " + string.Join(";", u.GetComponentsInChildren<unit>().Select(x => x.transform.position + ":" + x.life)) + " rockets " + string.Join(";", strike.GetComponentsInChildren<rocket>().Select(r => r.transform.position.ToString()))); }
		Assert.Empty(EngineHost.exceptions);
	}
}
