// Stand-in for NGUI 2's TweenPosition, TweenScale, TweenAlpha and TweenTransform (tweens of a transform or a widget's alpha).
using UnityEngine;

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}

public class TweenAlpha : UITweener
{
	/// Inspector values (not used by the scripts).
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		// The first widget on this object or below it, as NGUI picks it.
		UIWidget widget = GetComponentInChildren<UIWidget>();
		if (widget != null) widget.alpha = from * (1f - factor) + to * factor;
	}
}

public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	bool mCaptured;
	Vector3 mStartPosition;
	Vector3 mStartScale;

	/// Moves between the world positions and local scales of from and to (from this object's start when from is null).
	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null) return;
		if (!mCaptured)
		{
			mCaptured = true;
			mStartPosition = transform.position;
			mStartScale = transform.localScale;
		}
		Vector3 fromPosition = from != null ? from.position : mStartPosition;
		Vector3 fromScale = from != null ? from.localScale : mStartScale;
		transform.position = fromPosition * (1f - factor) + to.position * factor;
		transform.localScale = fromScale * (1f - factor) + to.localScale * factor;
	}
}
