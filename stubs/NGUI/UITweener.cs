// Stand-in for NGUI 2's UITweener: the base of the tweens, played over time in Update and calling onFinished at the end.
using System;
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public AnimationCurve animationCurve = new AnimationCurve();
	/// Inspector values: NGUI tweens run on real time unless ignoreTimeScale is cleared.
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public OnFinished onFinished;

	bool mStarted;
	float mDelayLeft;
	float mDuration;
	float mAmountPerDelta = 1f;
	float mFactor;

	float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				float amount = duration > 0f ? 1f / duration : 1000f;
				mAmountPerDelta = mAmountPerDelta < 0f ? -amount : amount;
			}
			return mAmountPerDelta;
		}
	}

	public Direction direction { get { return amountPerDelta < 0f ? Direction.Reverse : Direction.Forward; } }

	protected void Update()
	{
		float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f) return;
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}
		mFactor = Math.Min(1f, Math.Max(0f, mFactor + amountPerDelta * delta));
		bool finished = (mFactor >= 1f && mAmountPerDelta > 0f) || (mFactor <= 0f && mAmountPerDelta < 0f);
		Sample(mFactor, finished);
		if (!finished) return;
		if (onFinished != null) onFinished(this);
		// A callback may have turned the tween around; only a tween still at its end stops.
		if ((mFactor >= 1f && mAmountPerDelta > 0f) || (mFactor <= 0f && mAmountPerDelta < 0f)) enabled = false;
	}

	void Sample(float factor, bool isFinished)
	{
		float val = Math.Min(1f, Math.Max(0f, factor));
		if (method == Method.EaseIn) val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
		else if (method == Method.EaseOut) val = Mathf.Sin(0.5f * Mathf.PI * val);
		else if (method == Method.EaseInOut) val = val - Mathf.Sin(2f * Mathf.PI * val) / (2f * Mathf.PI);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	/// Plays forward (towards to) or back (towards from) from where the tween is now.
	public void Play(bool forward)
	{
		mAmountPerDelta = Math.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
	}

	/// Back to the start of the current direction (from when forward, to when reverse); the delay applies again.
	public void Reset()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
