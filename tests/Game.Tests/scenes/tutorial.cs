// The tutorial's parts battle_ui loads from Resources in the first battle (the voice clips, tutorial_panel, the
// arrow and the hand), with placeholder art, and a first battle's level (levels/level1) with a wave per step.
using System.Linq;
using UnityEngine;

public static partial class host
{
	const string TUTORIAL = "tutorial/";

	/// <summary>
	/// battle_ui's Resources paths of the tutorial's parts (inspector values of the battle scene).
	/// </summary>
	static void tutorial_paths(battle_ui ui)
	{
		ui.tutorial_voice_eng_path = TUTORIAL + "voice_eng";
		ui.tutorial_voice_rus_path = TUTORIAL + "voice_rus";
		ui.tutorial_panel_prefab_path = TUTORIAL + "tutorial_panel";
		ui.tutorial_arrow_prefab_path = TUTORIAL + "arrow";
		ui.tutorial_hand_prefab_path = TUTORIAL + "hand";
	}

	static void register_tutorial()
	{
		foreach (string voice in new[] { "voice_eng", "voice_rus" })
		{
			for (int i = 1; i <= 14; i++)
			{
				EngineHost.RegisterAsset(TUTORIAL + voice + "/" + i, new AudioClip { name = voice + i, length = 4f });
			}
		}
		EngineHost.RegisterAsset(TUTORIAL + "tutorial_panel", prefab("tutorial_panel", go => {
			go.AddComponent<AudioSource>();
			go.AddComponent<BoxCollider>();
			go.AddComponent<TweenPosition>().enabled = false;
			sprite(go, "back").transform.localScale = new Vector3(400, 160, 1);
			tutorial_panel panel = go.AddComponent<tutorial_panel>();
			panel.face_container = child(go, "face");
			panel.head_animation = sprite(panel.face_container, "head").gameObject.AddComponent<UISpriteAnimation>();
			panel.label_container = child(go, "text");
			panel.panel_text = label(panel.label_container, "Label");
			panel.panel_text.lineWidth = 200;
			panel.panel_text.gameObject.AddComponent<TypewriterEffect>();
			panel.left_position = new Vector4(-150, 0, 50, 0);
			panel.right_position = new Vector4(150, 0, -50, 0);
		}));
		EngineHost.RegisterAsset(TUTORIAL + "arrow", prefab("arrow", go => { go.AddComponent<flying_pointer_controller>(); sprite(go, "arrow"); }));
		EngineHost.RegisterAsset(TUTORIAL + "hand", prefab("hand", go => { go.AddComponent<flying_pointer_controller>(); sprite(go, "arrow"); }));
	}

	/// <summary>
	/// Makes levels/level1 the first battle's level as the tutorial needs it: the battles' level with five waves, one
	/// per tutorial step a wave starts (build, upgrade, flyers, airstrike, skills), each long enough for the player's
	/// action. (Other tests replay submission 1 on the shared level.)
	/// </summary>
	public static void tutorial_level()
	{
		GameObject go = _level();
		level l = go.GetComponent<level>();
		path p1 = l.paths[0], p2 = l.paths[1];
		l.waves = new[] {
			new unit_wave { money_drop = 20, time_before_next = 1f, flying_units_paths = new path[0], items = new[] { _pack(unit.unit_prefab.Zombie, 2, p1, 0, 0.5f, 16f) } },
			new unit_wave { money_drop = 20, time_before_next = 1f, flying_units_paths = new path[0], items = new[] { _pack(unit.unit_prefab.Zombie, 2, p1, 0, 15f, 1f) } },
			new unit_wave { money_drop = 20, time_before_next = 1f, flying_units_paths = new[] { p2 }, items = new[] { _pack(unit.unit_prefab.Butterfly, 1, p2, 0, 25f, 1f) } },
			new unit_wave { money_drop = 20, time_before_next = 1f, flying_units_paths = new path[0], items = new[] { _pack(unit.unit_prefab.Zombie, 3, p1, 0, 0.5f, 1f) } },
			new unit_wave { money_drop = 20, flying_units_paths = new path[0], items = new[] { _pack(unit.unit_prefab.Zombie, 1, p1, 0, 0.5f, 1f) } },
		};
		EngineHost.RegisterAsset("levels/level1", go);
	}
}
