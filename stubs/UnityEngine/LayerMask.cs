// Stand-in for Unity 4's UnityEngine.LayerMask (engine value type, with the project's layer table).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly Dictionary<int, string> _names = new Dictionary<int, string> {
			{ 0, "Default" },
			{ 2, "Ignore Raycast" },
		};

		int _mask;

		public int value { get { return _mask; } set { _mask = value; } }

		/// Stand-in only: names a layer (0..31) as the project's tag manager would.
		public static void SetLayerName(int layer, string name)
		{
			if (string.IsNullOrEmpty(name))
				_names.Remove(layer);
			else
				_names[layer] = name;
		}

		/// The layer with that name, or -1.
		public static int NameToLayer(string layerName)
		{
			foreach (KeyValuePair<int, string> pair in _names)
				if (pair.Value == layerName)
					return pair.Key;
			return -1;
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask._mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask._mask = intVal;
			return mask;
		}
	}
}
