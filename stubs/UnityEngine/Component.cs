// Stand-in for Unity 4's UnityEngine.Component and UnityEngine.Behaviour (engine: parts of a GameObject).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject _gameObject;
		/// Awake has run (or the component needs none).
		internal bool awake;

		internal void Attach(GameObject go)
		{
			_gameObject = go;
		}

		public GameObject gameObject
		{
			get
			{
				CheckAlive();
				return _gameObject;
			}
		}

		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			// Unlike gameObject, this reads without CheckAlive, so a destroyed component still
			// gives its object's name. Unity throws a MissingReferenceException there.
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public AudioSource audio { get { return gameObject.audio; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Camera camera { get { return gameObject.camera; } }

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return gameObject.GetComponents(type);
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName, object value = null)
		{
			gameObject.SendMessage(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		internal bool enabledRaw
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// Turning a behaviour off calls OnDisable, on again OnEnable (when its object is active).
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				EngineHost.EnabledChanged(this);
			}
		}
	}
}
