// Stand-in for Unity 4's UnityEngine.RaycastHit (engine value type: what Physics.Raycast hit).
namespace UnityEngine
{
	public struct RaycastHit
	{
		/// Set by the stand-in Physics.
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
	}
}
