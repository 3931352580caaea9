// Stand-in for NGUI 2's IgnoreTimeScale: a behaviour base that measures unscaled (real) time between its updates.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	float mRealTime;
	float mRealTimeDelta;
	bool mTimeStarted;

	/// Time.realtimeSinceStartup at the last UpdateRealTimeDelta.
	public float realTime { get { return mRealTime; } }

	protected virtual void OnEnable()
	{
		mTimeStarted = true;
		mRealTimeDelta = 0f;
		mRealTime = Time.realtimeSinceStartup;
	}

	/// Real seconds since the previous call (0 on the first one).
	protected float UpdateRealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		mRealTimeDelta = mTimeStarted ? Mathf.Max(0f, now - mRealTime) : 0f;
		mTimeStarted = true;
		mRealTime = now;
		return mRealTimeDelta;
	}
}
