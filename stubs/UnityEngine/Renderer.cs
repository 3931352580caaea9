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

		/// World box: localBounds placed by the transform's position and scale.
		public Bounds bounds
		{
			get
			{
				Vector3 size = Vector3.Scale(transform.lossyScale, localBounds.size);
				size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
				return new Bounds(transform.TransformPoint(localBounds.center), size);
			}
		}
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
	}
}
