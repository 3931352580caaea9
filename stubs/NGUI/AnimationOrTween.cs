// Stand-in for NGUI 2's AnimationOrTween.Direction (the way a tween plays).
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Forward = 1,
	}
}
