/*
 * Animates a BlurEffect's iterations and spread from their from-values to their to-values over
 * speed seconds once play() is called. Update adds the frame time to the elapsed clock and writes
 * the interpolated values to the target each frame. When the clock passes speed, Update stops
 * playing and resets the clock, so a later play() starts again from the from-values.
 */
using UnityEngine;


[RequireComponent(typeof(BlurEffect))]
public class blur_effect_tweener : MonoBehaviour
{
    public BlurEffect target;
    public float speed;
    public int iterations_from;
    public int iterations_to;
    public int spread_from;
    public int spread_to;

    protected bool _is_playing = false;
    protected float _time_since_start = 0f;

    void Awake()
    {
        if (target == null)
        {
            target = GetComponent<BlurEffect>();
        }
    }
    void Update()
    {
        if (_is_playing)
        {
            // The stop happens one frame after elapsed time passes speed, and that last frame
            // already wrote the to-values because Mathf.Lerp clamps progress to 1.
            if (_time_since_start > speed)
            {
                _is_playing = false;
                _time_since_start = 0f;
            }
            else
            {
                _time_since_start += Time.deltaTime;
                float progress = _time_since_start / speed;
                // Iterations are rounded to the nearest whole step, e.g. 2 to 6 at progress 0.3
                // gives Lerp 3.2 and so 3.
                int iterations = Mathf.RoundToInt(Mathf.Lerp(iterations_from, iterations_to, progress));
                float spread = Mathf.Lerp(spread_from, spread_to, progress);
                target.blurSpread = spread;
                target.iterations = iterations;
            }
        }
    }

    public void play()
    {
        _is_playing = true;
    }

}
