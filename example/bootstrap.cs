// The host's part for the bootstrap scene `main`: what Unity's loader does with the scene file, done in code.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class bootstrap
{
	/// <summary>
	/// The repository's data/ folder, as the build recorded it.
	/// </summary>
	public static readonly string data_path = Path.GetFullPath(typeof(bootstrap).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "data").Value);

	/// <summary>
	/// Loads scene `main` on a persistent data folder and runs frames until the menu scene has loaded.
	/// </summary>
	public static void start(string persistent_path)
	{
		Application.persistentDataPath = persistent_path;
		foreach (string file in Directory.GetFiles(Path.Combine(data_path, "lang"), "*.txt"))
		{
			Localization.Register(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
		}
		EngineHost.RegisterScene("main", build_main);
		Application.LoadLevel("main");
		for (int i = 0; i < 300 && Application.loadedLevelName != "main_menu"; i++)
		{
			EngineHost.Frame(1f / 30f);
		}
	}

	/// <summary>
	/// The bootstrap scene: the loading gate under a UI root, and `main` with its AudioSource, PFSAPI and data/.
	/// </summary>
	public static void build_main()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		GameObject gate_obj = _child(root, "loading_gate");
		LoadingGate gate = gate_obj.AddComponent<LoadingGate>();
		gate.upDoor = _child(gate_obj, "up_door");
		gate.downDoor = _child(gate_obj, "down_door");
		gate.upTween = _door_tween(gate.upDoor);
		gate.downTween = _door_tween(gate.downDoor);
		gate.label = _child(gate_obj, "label").AddComponent<UILabel>();
		gate.label.gameObject.AddComponent<UILocalize>().key = "scene_loader.loading_title";
		gate.logLabel = _child(gate_obj, "log_label").AddComponent<UILabel>();
		gate.hideCurve = new AnimationCurve();
		gate.showCurve = new AnimationCurve();

		GameObject main_obj = new GameObject("main");
		main_obj.AddComponent<AudioSource>();
		main game_main = main_obj.AddComponent<main>();
		main_obj.AddComponent<PFSAPI>();
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(data_path, "main.json")), game_main);
		game_main.loader = gate;
	}

	static GameObject _child(GameObject parent, string name)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent.transform;
		return obj;
	}

	static TweenPosition _door_tween(GameObject door)
	{
		TweenPosition tween = door.AddComponent<TweenPosition>();
		tween.enabled = false;
		return tween;
	}
}
