// Stand-in for Unity 4's UnityEngine.Renderer and UnityEngine.Material (nothing is drawn; state is kept).
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool _enabled = true;
		Material _material;
		int _materialOwner;

		/// Stand-in only, for other stand-ins (e.g. sprites): the drawn box in the object's own space.
		internal Bounds localBounds;

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// This renderer's own material (a copy is made on first use, as in Unity).
		public Material material
		{
			get
			{
				if (_materialOwner != id)
				{
					_material = _material == null ? new Material() : (Material)Instantiate(_material);
					_materialOwner = id;
				}
				return _material;
			}
			set
			{
				_material = value;
				_materialOwner = id;
			}
		}

		/// World box: the axis-aligned box around localBounds' corners placed by the transform (position, rotation, scale).
		public Bounds bounds
		{
			get
			{
				Vector3 lo = localBounds.min, hi = localBounds.max;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
	}
}
