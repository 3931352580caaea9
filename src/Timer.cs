using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs delegates at fixed intervals; Update must be called once per frame by its owner.
/// </summary>
public class Timer
{
    public delegate void timerDelegate();

    protected List<TimerCallback> _callbacks = new List<TimerCallback>();

    public Timer()
    {
    }

    /// <summary>
    /// Rebuilt into a new list rather than removed in place so finished callbacks can drop out
    /// during the loop. The loop runs over a copy, so a callback may add callbacks; those are kept
    /// and first called on the next Update.
    /// </summary>
    public void Update()
    {
        var keepList = new List<TimerCallback>();
        var called = _callbacks.ToArray();
        foreach(var callback in called)
        {
            if (callback.Call() == false)
            {
                keepList.Add(callback);
            }
        }

        keepList.AddRange(_callbacks.GetRange(called.Length, _callbacks.Count - called.Length));
        _callbacks = keepList;
    }

    /// <summary>
    /// Adding callback to the timer, without any offset.
    /// Call count 0 means call until timer end itself.
    /// </summary>
    public void Add(float interval, timerDelegate callback, int count)
    {
        Add(interval, callback, count, 0.0f, 0);
    }

    /// <summary>
    /// Passing timeOffset and countCalled lets a restored callback resume part way through its
    /// interval and count.
    /// </summary>
    public void Add(float interval, timerDelegate callback, int count, float timeOffset, int countCalled)
    {
        if (interval <= 0.0f)
        {
            throw new ArgumentOutOfRangeException("Can't add callback with interval equal or below 0");
        }
        _callbacks.Add(new TimerCallback(interval, callback, count, timeOffset, countCalled));
    }

    public void Add(float interval, timerDelegate callback)
    {
        Add(interval, callback, 1);
    }

    /// <summary>
    /// Matches by the delegate's Target, so static callbacks are only found when target is null.
    /// </summary>
    public List<TimerCallback> GetCallbackInfo(System.Object target)
    {
        var res = new List<TimerCallback>();
        foreach (var callback in _callbacks)
        {
            if(callback.callback.Target == target)
            {
                res.Add(callback);
            }
        }
        return res;
    }

    public class TimerCallback
    {
        public timerDelegate callback;
        public float interval;
        public int count;
        public float currentTime;
        public int currentCount;

        public TimerCallback(float interval, timerDelegate callback, int count, float currentTime, int currentCount)
        {
            this.interval = interval;
            this.callback = callback;
            this.count = count;
            this.currentTime = currentTime;
            this.currentCount = currentCount;
        }

        /// <summary>
        /// Returns true when the callback should be removed: its count is reached or its target is
        /// gone.
        /// </summary>
        public bool Call()
        {
            currentTime += Time.deltaTime;
            if (currentTime >= interval)
            {
                // Resets to zero rather than subtracting the interval, so time past the interval
                // is dropped.
                currentTime = 0.0f;
                ++currentCount;
                // A null Target also covers static methods, so a static delegate is removed
                // without ever being called.
                if (callback.Target != null)
                {
                    callback();
                }
                else
                {
                    return true;
                }
                if (count != 0 && currentCount >= count)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
