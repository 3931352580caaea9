// Stand-in for Unity 4's UnityEngine.Gizmos (editor drawing: nothing happens).
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
