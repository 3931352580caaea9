// Stand-in for the Unity 4 engine's player loop: the host's calls (frames, scenes, prefabs, assets) and the life cycle of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		enum Mode { Live, Build, Prefab }

		class PendingInvoke
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
			public bool cancelled;
		}

		class PendingDestroy
		{
			public Object target;
			public float due;
		}

		static Mode _mode = Mode.Live;
		static readonly List<Component> _queued = new List<Component>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
		static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
		static readonly List<KeyValuePair<string, AsyncOperation>> _loads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly List<string> _sceneNames = new List<string>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static float _fixedTime;

		/// Raised by Reset, so other stand-ins clear their statics.
		public static event Action OnReset;

		/// Stand-in only: exceptions the game's code threw inside engine calls (Unity logs them and goes on).
		public static readonly List<Exception> exceptions = new List<Exception>();

		/// Destroys every object and puts the engine back to its start.
		public static void Reset()
		{
			Application.ResetState();
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null)
					DestroyNow(go);
			objects.Clear();
			_queued.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_destroys.Clear();
			_loads.Clear();
			_sceneNames.Clear();
			_scenes.Clear();
			assets.Clear();
			_mode = Mode.Live;
			_fixedTime = 0f;
			Time.ResetState();
			Input.ResetState();
			Random.seed = 0;
			Debug.isDebugBuild = false;
			WWW.handler = null;
			GUI.clicked.Clear();
			exceptions.Clear();
			if (OnReset != null)
				OnReset();
		}

		/// One frame of the given real seconds (scaled by Time.timeScale for the game).
		public static void Frame(float seconds)
		{
			Time.frameCount++;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += seconds;
			Input.BeginFrame();
			// An async load finishes whole at the start of the next Frame, before any Start, and
			// its isDone turns true then. Unity loads in the background over as many frames as the
			// load takes.
			foreach (KeyValuePair<string, AsyncOperation> load in _loads.ToArray())
			{
				_loads.Remove(load);
				LoadScene(load.Key);
				load.Value.isDone = true;
			}
			List<MonoBehaviour> all = Behaviours();
			foreach (MonoBehaviour mb in all)
				if (mb.isOn && !mb.started)
				{
					mb.started = true;
					Send(mb, "Start", null, false);
				}
			// The fixed step is always 0.02 s, Unity's default fixedDeltaTime, and unlike Unity
			// there is no maximum timestep capping the steps. A 0.05 s scaled frame runs
			// FixedUpdate twice and carries 0.01 s over to the next frame, and a time scale of 0
			// runs none.
			for (_fixedTime += Time.deltaTime; _fixedTime >= 0.02f; _fixedTime -= 0.02f)
				SendStarted(all, "FixedUpdate");
			SendStarted(all, "Update");
			RunCoroutines(false);
			RunInvokes();
			SendStarted(all, "LateUpdate");
			SendStarted(all, "OnGUI");
			RunCoroutines(true);
			foreach (PendingDestroy d in _destroys.ToArray())
				if (d.due <= Time.time)
				{
					_destroys.Remove(d);
					DestroyNow(d.target);
				}
			objects.RemoveAll(go => go.destroyed);
			Input.EndFrame();
			GUI.clicked.Clear();
		}

		public static void Frames(int count, float seconds)
		{
			for (int i = 0; i < count; i++)
				Frame(seconds);
		}

		/// The builder Application.LoadLevel(name) runs.
		public static void RegisterScene(string name, Action build)
		{
			if (!_sceneNames.Contains(name))
				_sceneNames.Add(name);
			_scenes[name] = build;
		}

		/// Runs build like a scene load: what it adds gets Awake and OnEnable only after it returns.
		public static void Build(Action build)
		{
			if (_mode != Mode.Live)
			{
				build();
				return;
			}
			_mode = Mode.Build;
			try
			{
				build();
			}
			finally
			{
				_mode = Mode.Live;
				Component[] queued = _queued.ToArray();
				_queued.Clear();
				foreach (Component c in queued)
					if (!c.destroyed && c.gameObject.activeInHierarchy)
						Awaken(c);
			}
		}

		/// Objects made inside are assets (not in the scene, no life cycle); returns the root.
		public static GameObject Prefab(Func<GameObject> build)
		{
			Mode saved = _mode;
			_mode = Mode.Prefab;
			try
			{
				return build();
			}
			finally
			{
				_mode = saved;
			}
		}

		/// What Resources.Load(path) returns.
		public static void RegisterAsset(string path, Object asset)
		{
			assets[path] = asset;
		}

		/// The key is down during the next frame.
		public static void PressKey(KeyCode key)
		{
			Input.Press(key);
		}

		/// Sends a message (e.g. OnApplicationPause) to every behaviour of every active object.
		public static void SendToAll(string message, object arg = null)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.awake && !mb.destroyed && mb.gameObject.activeInHierarchy)
					Send(mb, message, arg, arg != null);
		}

		// ---- objects ----

		internal static void Created(GameObject go)
		{
			if (_mode == Mode.Prefab)
				go.asset = true;
			else
				objects.Add(go);
		}

		internal static void Attached(Component c)
		{
			if (c.gameObject.asset)
				return;
			if (_mode == Mode.Build)
				_queued.Add(c);
			else if (c.gameObject.activeInHierarchy)
				Awaken(c);
		}

		static bool Live(GameObject go)
		{
			return _mode == Mode.Live && !go.asset && !go.destroyed;
		}

		static void Awaken(Component c)
		{
			if (c.awake)
				return;
			c.awake = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
				return;
			Send(mb, "Awake", null, false);
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
				Enable(mb);
		}

		static void Enable(MonoBehaviour mb)
		{
			if (mb.isOn)
				return;
			mb.isOn = true;
			Send(mb, "OnEnable", null, false);
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.isOn)
				return;
			mb.isOn = false;
			Send(mb, "OnDisable", null, false);
		}

		/// Behaviour.enabled changed.
		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awake || !Live(mb.gameObject))
				return;
			if (mb.enabled && mb.gameObject.activeInHierarchy)
				Enable(mb);
			else
				Disable(mb);
		}

		/// Call after a change of activeSelf or parent, with activeInHierarchy from before.
		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			if (go.activeInHierarchy != wasActive && Live(go))
				Propagate(go, !wasActive, true);
		}

		static void Propagate(GameObject go, bool active, bool top)
		{
			if (!top && !go.activeSelf)
				return;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || go.activeInHierarchy != active)
					continue;
				MonoBehaviour mb = c as MonoBehaviour;
				if (active && !c.awake)
					Awaken(c);
				else if (active && mb != null && mb.enabled)
					Enable(mb);
				else if (!active && mb != null)
				{
					Disable(mb);
					StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				Propagate(child.gameObject, active, false);
		}

		internal static void ScheduleDestroy(Object target, float delay)
		{
			PendingDestroy d = new PendingDestroy();
			d.target = target;
			d.due = Time.time + delay;
			_destroys.Add(d);
		}

		/// Destroys at once: OnDisable, OnDestroy (if awoken), then the object reads as null.
		internal static void DestroyNow(Object target)
		{
			if (target.destroyed)
				return;
			GameObject go = target as GameObject;
			Component comp = target as Component;
			// A Transform target falls through every branch and is left as it is, with no message.
			// Unity instead refuses to destroy a Transform and logs an error.
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				Collect(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						Ending(c);
				go.transform.Detach();
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components)
						c.destroyed = true;
					g.destroyed = true;
				}
			}
			else if (comp != null && !(comp is Transform))
			{
				Ending(comp);
				comp.gameObject.components.Remove(comp);
				comp.destroyed = true;
			}
			else if (comp == null)
				target.destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, tree);
		}

		static void Ending(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
				return;
			Disable(mb);
			StopCoroutines(mb);
			foreach (PendingInvoke inv in _invokes)
				if (inv.owner == (object)mb)
					inv.cancelled = true;
			if (mb.awake)
				Send(mb, "OnDestroy", null, false);
		}

		internal static Component FindObjectOfType(Type type)
		{
			foreach (GameObject go in objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c))
							return c;
			return null;
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed)
					foreach (Component c in go.components)
						if (c is MonoBehaviour)
							list.Add((MonoBehaviour)c);
			return list;
		}

		static void SendStarted(List<MonoBehaviour> all, string message)
		{
			foreach (MonoBehaviour mb in all)
				if (mb.isOn && mb.started && !mb.destroyed)
					Send(mb, message, null, false);
		}

		// ---- scenes ----

		internal static void LoadScene(string name)
		{
			// A name with no registered builder still destroys every root not kept, sets
			// loadedLevelName and sends OnLevelWasLoaded with -1. Unity instead logs an error and
			// keeps the current scene for a level missing from the build settings. A registered
			// scene's level number is its place in registration order, where Unity gives its build
			// index.
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keep)
					DestroyNow(go);
			objects.RemoveAll(go => go.destroyed);
			Application.loadedLevelName = name;
			Action build;
			if (_scenes.TryGetValue(name, out build))
				Build(build);
			SendToAll("OnLevelWasLoaded", _sceneNames.IndexOf(name));
		}

		internal static AsyncOperation LoadSceneAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			_loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		// ---- messages ----

		/// The method Unity would call for a message: by name, private or not, in the class or its bases (the most
		/// derived one; taking the argument or not as the caller passes one, else the other).
		internal static MethodInfo FindMethod(Type type, string name, bool withArg = false)
		{
			MethodInfo found;
			if (_methods.TryGetValue((type, name, withArg), out found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int count = m.GetParameters().Length;
					if (m.Name != name || count > 1 || m.IsGenericMethodDefinition)
						continue;
					if (found == null || count == (withArg ? 1 : 0))
						found = m;
				}
			_methods[(type, name, withArg)] = found;
			return found;
		}

		/// Calls the message if the component has it; false when it has none. Exceptions are logged, as Unity does.
		internal static bool Send(Component c, string message, object arg, bool hasArg)
		{
			MethodInfo m = FindMethod(c.GetType(), message, hasArg);
			if (m == null)
				return false;
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new object[] { hasArg || !p.IsValueType ? arg : Activator.CreateInstance(p) };
			}
			object result = null;
			try
			{
				result = m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (result is IEnumerator && mb != null)
				mb.StartCoroutine((IEnumerator)result);
			return true;
		}

		internal static void LogException(Exception e)
		{
			exceptions.Add(e);
			Console.Error.WriteLine("[engine] " + e);
			Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			bool more = false;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
			}
			if (!more || co.done)
			{
				co.done = true;
				return;
			}
			object y = co.routine.Current;
			co.wait = y;
			co.waitFrame = Time.frameCount;
			if (y is WaitForSeconds)
				co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator)
				co.wait = StartCoroutine(co.owner, (IEnumerator)y);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.wait;
			if (w is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame || co.waitFrame >= Time.frameCount)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= co.waitUntil;
			if (w is Coroutine)
				return ((Coroutine)w).done;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			if (w is WWW)
				return ((WWW)w).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in _coroutines.ToArray())
				if (!co.done && Ready(co, endOfFrame))
					Step(co);
			_coroutines.RemoveAll(co => co.done);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in _coroutines)
				if (co.owner == (object)owner)
					co.done = true;
		}

		// ---- invokes ----

		internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			PendingInvoke inv = new PendingInvoke();
			inv.owner = owner;
			inv.method = method;
			inv.due = Time.time + delay;
			inv.repeat = repeat;
			_invokes.Add(inv);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (PendingInvoke inv in _invokes)
				if (inv.owner == (object)owner && inv.method == method)
					inv.cancelled = true;
			_invokes.RemoveAll(inv => inv.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (PendingInvoke inv in _invokes)
				if (!inv.cancelled && inv.owner == (object)owner && inv.method == method)
					return true;
			return false;
		}

		static void RunInvokes()
		{
			foreach (PendingInvoke inv in _invokes.ToArray())
			{
				if (inv.cancelled || inv.owner.destroyed || Time.time < inv.due)
					continue;
				if (inv.repeat < 0f)
					inv.cancelled = true;
				else
					inv.due += inv.repeat;
				Send(inv.owner, inv.method, null, false);
			}
			_invokes.RemoveAll(inv => inv.cancelled);
		}
	}
}
