// Stand-in for Unity 4's UnityEngine.GameObject (engine: an object of the scene holding a Transform and components).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		readonly Transform _transform;
		bool _activeSelf = true;
		int _layer;
		/// Made inside EngineHost.Prefab: not in the scene, no life cycle.
		internal bool asset;
		/// DontDestroyOnLoad.
		internal bool keep;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			EngineHost.Created(this);
			_transform = new Transform();
			_transform.Attach(this);
			_transform.awake = true;
			components.Add(_transform);
		}

		public Transform transform
		{
			get
			{
				CheckAlive();
				return _transform;
			}
		}

		public int layer
		{
			get { return _layer; }
			// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
			// for any other value.
			set { _layer = value; }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = _transform.parent;
				return _activeSelf && ((object)parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			CheckAlive();
			if (_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			EngineHost.ActiveChanged(this, was);
		}

		internal void CopyState(GameObject src)
		{
			_activeSelf = src._activeSelf;
			_layer = src._layer;
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		/// Adds the component, first adding what its [RequireComponent] attributes ask for and is missing.
		public Component AddComponent(Type componentType)
		{
			CheckAlive();
			if (componentType == typeof(Transform))
				return _transform;
			// Only the first type of each RequireComponent is read here, while Unity's attribute
			// can name up to three types and adds every one that is missing.
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			return AddRaw(componentType);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddRaw(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			components.Add(c);
			EngineHost.Attached(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			CheckAlive();
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component[] GetComponents(Type type)
		{
			CheckAlive();
			return components.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		public T[] GetComponents<T>() where T : Component
		{
			return Array.ConvertAll(GetComponents(typeof(T)), c => (T)c);
		}

		/// Depth first, this object included; only active objects.
		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			CheckAlive();
			List<Component> list = new List<Component>();
			Collect(this, type, includeInactive, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
		}

		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			foreach (Component c in go.components)
				if (type.IsInstanceOfType(c))
					list.Add(c);
			foreach (Transform child in go._transform.children)
				Collect(child.gameObject, type, includeInactive, list);
		}

		/// Calls the method of that name on every behaviour of this object (not sent to inactive objects).
		public void SendMessage(string methodName, object value = null)
		{
			CheckAlive();
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed)
					received |= EngineHost.Send(c, methodName, value, value != null);
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// An active object of the scene by name, or by path ("a/b", "/root/child").
		public static GameObject Find(string name)
		{
			int slash = name.Length > 1 ? name.IndexOf('/', 1) : -1;
			bool rooted = name.StartsWith("/");
			string first = slash < 0 ? name.TrimStart('/') : name.Substring(rooted ? 1 : 0, slash - (rooted ? 1 : 0));
			foreach (GameObject go in EngineHost.objects)
			{
				if (go.destroyed || go.name != first || !go.activeInHierarchy || (rooted && (object)go._transform.parent != null))
					continue;
				if (slash < 0)
					return go;
				Transform found = go._transform.Find(name.Substring(slash + 1));
				if ((object)found != null && found.gameObject.activeInHierarchy)
					return found.gameObject;
			}
			return null;
		}
	}
}
