// Stand-in for Unity 4's UnityEngine.Resources (assets the host registered with EngineHost.RegisterAsset).
using System;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			Object asset;
			return EngineHost.assets.TryGetValue(path, out asset) && asset ? asset : null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Load(path);
			return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}
	}
}
