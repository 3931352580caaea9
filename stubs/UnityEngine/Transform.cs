// Stand-in for Unity 4's UnityEngine.Transform (engine: position, rotation, scale and the object hierarchy).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		internal void CopyLocal(Transform src)
		{
			_localPosition = src._localPosition;
			_localRotation = src._localRotation;
			_localScale = src._localScale;
		}

		/// Setting it keeps the world position, rotation and scale.
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		internal void SetParent(Transform value, bool keepWorld)
		{
			if ((object)value == _parent)
				return;
			for (Transform t = value; (object)t != null; t = t._parent)
				if ((object)t == this)
					return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			Detach();
			_parent = value;
			if ((object)value != null)
				value.children.Add(this);
			if (keepWorld)
			{
				position = pos;
				rotation = rot;
				_localScale = (object)value == null ? scale : Divide(scale, value.lossyScale);
			}
			EngineHost.ActiveChanged(gameObject, wasActive);
		}

		/// Leaves the parent without any other effect.
		internal void Detach()
		{
			if ((object)_parent != null)
				_parent.children.Remove(this);
			_parent = null;
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t._parent != null)
					t = t._parent;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// The child by name, or by path "a/b"; inactive ones too.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in t.children)
					if (child.name == part)
					{
						next = child;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		/// The children as they are when the loop starts.
		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		internal Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 position
		{
			get { return (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		/// World scale, ignoring rotation.
		internal Vector3 lossyScale
		{
			get { return (object)_parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		/// A point of this transform's space in world space.
		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
			return (object)_parent == null ? p : _parent.TransformPoint(p);
		}

		internal Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = (object)_parent == null ? point : _parent.InverseTransformPoint(point);
			return Divide(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
		}

		/// Turns angle degrees around axis, in the object's own space.
		public void Rotate(Vector3 axis, float angle)
		{
			_localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
		}

		/// Turns angle degrees around a world axis through a world point, moving the position too.
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// Moves along the object's own axes.
		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}
	}
}
