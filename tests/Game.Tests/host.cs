// The tests' host part, shared by every test: a fresh engine, the start through the example's own code,
// and the scenes and prefabs the game loads, built in code (scenes/*.cs) with placeholder art.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static partial class host
{
	public const float FRAME = 1f / 30f;

	/// <summary>
	/// One save folder for the whole run: the game keeps its save paths in statics.
	/// </summary>
	public static readonly string save_folder = Path.Combine(Path.GetTempPath(), "game_tests_" + Environment.ProcessId);

	/// <summary>
	/// A fresh engine with every scene builder registered; the save folder emptied unless keep_saves.
	/// </summary>
	public static void reset(bool keep_saves = false)
	{
		EngineHost.Reset();
		if (!keep_saves && Directory.Exists(save_folder))
		{
			Directory.Delete(save_folder, true);
		}
		Directory.CreateDirectory(save_folder);
		register_scenes();
	}

	/// <summary>
	/// Starts scene `main` as the example does and returns the game's main object once the menu is loaded.
	/// </summary>
	public static main start(bool keep_saves = false)
	{
		reset(keep_saves);
		bootstrap.start(save_folder);
		return main.instance;
	}

	public static void frames(int count, float seconds = FRAME)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.Frame(seconds);
		}
	}

	/// <summary>
	/// Runs frames until the scene is loaded (through the loading gate's doors and the async load).
	/// </summary>
	public static void until_loaded(string scene, int max_frames = 600)
	{
		for (int i = 0; i < max_frames && Application.loadedLevelName != scene; i++)
		{
			EngineHost.Frame(FRAME);
		}
		Assert.Equal(scene, Application.loadedLevelName);
		frames(2);
	}

	/// <summary>
	/// A button press as NGUI delivers it.
	/// </summary>
	public static void click(GameObject button)
	{
		UIEventListener.Get(button).onClick(button);
	}

	static void register_scenes()
	{
	}
}
