// Stand-in for Unity 4's UnityEngine.PlayerPrefs (kept in memory).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public static void DeleteAll()
		{
			_values.Clear();
		}
	}
}
