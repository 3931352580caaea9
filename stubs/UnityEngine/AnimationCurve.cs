// Stand-in for Unity 4's UnityEngine.AnimationCurve (no keys: evaluates as the straight line 0..1).
namespace UnityEngine
{
	public class AnimationCurve
	{
		/// t itself, clamped to 0..1.
		public float Evaluate(float time)
		{
			return Mathf.Clamp01(time);
		}
	}
}
