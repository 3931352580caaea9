// Stand-in for Unity 4's UnityEngine.ScriptableObject (engine: a data asset).
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
