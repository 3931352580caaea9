// Stand-in for Unity 4's UnityEngine.Object (engine base: names, Unity's null rules, Instantiate, Destroy, FindObjectOfType).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;
		string _name = "";
		internal readonly int id = ++_nextId;
		/// Set when the engine destroyed the object: from then on it reads as null.
		internal bool destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.destroyed;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal void CheckAlive()
		{
			if (destroyed)
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
		}

		/// Destroys the object at the end of the frame (or delay game seconds later).
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null && !obj.destroyed)
				EngineHost.ScheduleDestroy(obj, t);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// The object's root survives Application.LoadLevel.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null)
				go.transform.root.gameObject.keep = true;
		}

		/// The first component of that type on an active object of the scene.
		public static Object FindObjectOfType(Type type)
		{
			return EngineHost.FindObjectOfType(type);
		}

		/// A deep copy of a GameObject (children and components) or of the GameObject a component is on.
		public static Object Instantiate(Object original)
		{
			if (original == null)
				throw new ArgumentException("The thing you want to instantiate is null.");
			Component comp = original as Component;
			GameObject go = comp != null ? comp.gameObject : original as GameObject;
			if (go == null)
			{
				// This is a shallow copy, so reference-type fields are shared with the original,
				// whereas Unity copies the object's serialised data.
				Object copy = (Object)original.MemberwiseClone();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			EngineHost.Build(() => {
				GameObject root = CloneTree(go, map);
				root.name = go.name + "(Clone)";
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
					if (pair.Key is Component)
						CopyFields(pair.Key, pair.Value, map);
			});
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(src.name);
			copy.CopyState(src);
			map[src] = copy;
			map[src.transform] = copy.transform;
			copy.transform.CopyLocal(src.transform);
			foreach (Component c in src.components)
				if (!(c is Transform))
					map[c] = copy.AddRaw(c.GetType());
			foreach (Transform child in src.transform.children)
				CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		/// Instance fields of the type and its bases, below the engine's own base classes.
		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] result;
			if (_fields.TryGetValue(type, out result))
				return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			result = list.ToArray();
			_fields[type] = result;
			return result;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is Behaviour)
				((Behaviour)dst).enabledRaw = ((Behaviour)src).enabledRaw;
			// Every instance field is copied here, private and [NonSerialized] ones included,
			// while Unity's Instantiate copies only serialised fields and leaves the rest as the
			// new component's constructor set them.
			foreach (FieldInfo f in FieldsOf(src.GetType()))
				f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		/// A field's value in the copy: references into the copied hierarchy point at the copies; collections and
		/// [Serializable] plain objects are copied too, as Unity's serialisation does.
		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			object found;
			if (map.TryGetValue(value, out found))
				return found;
			Type type = value.GetType();
			if (value is Object || value is string || type.IsValueType)
				return value;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				map[value] = copy;
				if (array.Rank == 1 && !type.GetElementType().IsValueType)
					for (int i = 0; i < array.Length; i++)
						copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			// Delegates are carried over here and retargeted to the copies, but Unity does not
			// serialise delegates, so a Unity clone keeps only what its constructor set.
			Delegate del = value as Delegate;
			if (del != null)
			{
				Delegate result = null;
				foreach (Delegate part in del.GetInvocationList())
				{
					object target;
					bool moved = part.Target != null && map.TryGetValue(part.Target, out target) && target is Object;
					result = Delegate.Combine(result, moved ? Delegate.CreateDelegate(part.GetType(), map[part.Target], part.Method) : part);
				}
				return result;
			}
			if (type.IsGenericType && value is IList)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in (IList)value)
					copy.Add(Remap(item, map));
				return copy;
			}
			if (type.IsGenericType && value is IDictionary)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (DictionaryEntry entry in (IDictionary)value)
					copy.Add(Remap(entry.Key, map), Remap(entry.Value, map));
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
