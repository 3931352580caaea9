/*
 * Counts a label's number from `from` to `to` over `speed` seconds. The text is written directly,
 * or the value is passed to a ColorProgressAnimator that also tints the label. Awake finds the
 * label and, when the flag is set, gets or adds the animator. The play overloads set the
 * parameters and start the count, and Update advances it every frame.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class label_value_tweener : MonoBehaviour
{
    public bool is_assign_via_color_animator;

    public UILabel target;
    public float from;
    public float to;
    public bool is_show_fractional_part;
    /// <summary>
    /// Used as the tween's duration in seconds: larger values mean a slower count.
    /// </summary>
    public float speed;

    protected float _time_since_start;
    [SerializeField]
    protected bool _is_playing;

    protected ColorProgressAnimator _animator;

    void Awake()
    {
        if (target == null)
        {
            target = GetComponent<UILabel>();
        }
        if(is_assign_via_color_animator)
        {
            _animator = GetComponent<ColorProgressAnimator>();
            if(_animator == null)
            {
                _animator = gameObject.AddComponent<ColorProgressAnimator>();
            }
        }
    }

    public void play()
    {
        _is_playing = true;
    }

    /// <summary>
    /// Turning the flag on after Awake gets the animator on the next Update.
    /// </summary>
    public void play(bool is_assign_via_color_animator)
    {
        this.is_assign_via_color_animator = is_assign_via_color_animator;
        play();
    }

    /// <summary>
    /// Elapsed time is reset only when a tween finishes, so calling this during playback continues
    /// from the current elapsed time.
    /// </summary>
    public void play(float from, float to, bool is_show_fractional_part, float speed)
    {
        this.from = from;
        this.to = to;
        this.is_show_fractional_part = is_show_fractional_part;
        this.speed = speed;

        play();
    }

    void Update()
    {
        if(_is_playing)
        {
            // Stops on the frame after the elapsed time passes speed. The last value shown used a
            // progress of 1 or more, which Mathf.Lerp clamps to `to`. Example: speed 0.5 and 0→100
            // show 50 at 0.25 s.
            if(_time_since_start > speed)
            {
                _is_playing = false;
                _time_since_start = 0.0f;
                return;
            }

            _time_since_start += Time.deltaTime;
            float currentProgress = _time_since_start / speed;
            float newValue = Mathf.Lerp(from, to, currentProgress);
            string newValueText;
            if (is_show_fractional_part)
            {
                newValueText = newValue.ToString();
            }
            else
            {
                // Without the fractional part, the value is rounded to the nearest integer, e.g.
                // 49.6 is shown as 50.
                newValueText = Mathf.RoundToInt(newValue).ToString();
            }

            // Covers Update running before Awake has set the target, or the animator flag turned on after it.
            if(target == null || (is_assign_via_color_animator && _animator == null))
            {
                Awake();
            }

            if(is_assign_via_color_animator)
            {
                // The animator clamps to its own minValue and maxValue, so those must cover
                // from..to for the number shown to match.
                _animator.SetValue(is_show_fractional_part == true ? newValue : Mathf.RoundToInt(newValue));
            }
            else
            {
                target.text = newValueText;
            }
        }
    }
}
