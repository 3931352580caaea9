// Stand-in for Unity 4's UnityEngine.Texture2D (engine asset; placeholder art, no pixels).
namespace UnityEngine
{
	public class Texture2D : Object
	{
	}
}
