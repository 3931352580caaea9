// The tests' host part, shared by every test: a fresh engine, the start through the example's own code,
// and the scenes and prefabs the game loads, built in code (scenes/*.cs) with placeholder art.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
		// A fresh start: the Facebook SDK is not initialised yet.
		main.isFBInit = false;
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
	/// A button press as NGUI delivers it (nothing happens on a button nobody listens to).
	/// </summary>
	public static void click(GameObject button)
	{
		UIEventListener.Get(button).onClick?.Invoke(button);
	}

	/// <summary>
	/// A tap on the battlefield at a world point: press, release and click as NGUI hands them to the fall-through object;
	/// with drag, the finger moves that many pixels in between.
	/// </summary>
	public static void tap(Vector2 world, float drag = 0f)
	{
		Input.mousePosition = game.instance.main_camera.camera.WorldToScreenPoint(world);
		UICamera.fallThrough.SendMessage("OnPress", true);
		if (drag > 0f)
		{
			Input.mousePosition += new Vector3(drag, 0f, 0f);
			UICamera.fallThrough.SendMessage("OnDrag", new Vector2(drag, 0f));
		}
		UICamera.fallThrough.SendMessage("OnPress", false);
		UICamera.fallThrough.SendMessage("OnClick");
	}

	/// <summary>
	/// Each static `scene_NAME()` of this class (scenes/*.cs) builds scene NAME when the game loads it; each
	/// `register_NAME()` registers prefabs and assets at reset, register_ui first (the others use its atlas and font).
	/// </summary>
	static void register_scenes()
	{
		foreach (MethodInfo method in typeof(host).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(m => m.Name != "register_ui"))
		{
			MethodInfo builder = method;
			if (builder.Name.StartsWith("scene_"))
			{
				EngineHost.RegisterScene(builder.Name.Substring("scene_".Length), () => builder.Invoke(null, null));
			}
			else if (builder.Name.StartsWith("register_") && builder != typeof(host).GetMethod("register_scenes", BindingFlags.Static | BindingFlags.NonPublic))
			{
				builder.Invoke(null, null);
			}
		}
	}

	/// <summary>
	/// A named child object, with the given components added.
	/// </summary>
	public static GameObject child(GameObject parent, string name, params Type[] components)
	{
		GameObject obj = new GameObject(name);
		if (parent != null)
		{
			obj.transform.parent = parent.transform;
		}
		foreach (Type type in components)
		{
			obj.AddComponent(type);
		}
		return obj;
	}

	public static T child<T>(GameObject parent, string name) where T : Component
	{
		return child(parent, name, typeof(T)).GetComponent<T>();
	}
}
