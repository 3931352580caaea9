/*
 * Plays a chain of pop-ins over this object's children: each child scales up from a fraction of
 * its size, holds, then fades out, and shortly after its fade starts the next child pops in. Awake
 * sets up the tweens, hides the children and orders them by name, descending. play() resets all
 * tweens and starts the first child. After that, the tween finish callbacks and Invoke timers
 * carry the chain to the last child.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class counter_controller : MonoBehaviour
{

    public float tween_from_scale = 0.25f;
    public float time_before_fade = 0.77f;
    public float time_before_next_digit = 0.03f;

    protected List<GameObject> _digits;
    protected GameObject _current_digit;

    void Awake()
    {
        _digits = new List<GameObject>();
        foreach (Transform t in transform)
        {
            TweenScale tween_scale = t.GetComponent<TweenScale>();
            // The start scale is the child's scale times tween_from_scale on x and y only, e.g.
            // 100x40 with 0.25 starts at 25x10.
            tween_scale.from = Vector3.Scale(t.localScale, new Vector3(tween_from_scale, tween_from_scale, 1.0f));
            tween_scale.to = t.localScale;

            TweenAlpha tween_alpha = t.GetComponent<TweenAlpha>();
            tween_alpha.onFinished += _on_alpha_tween_done;

            tween_scale.onFinished += _on_tweener_finished;
            tween_scale.enabled = false;
            NGUITools.SetActive(tween_scale.gameObject, false);
            _digits.Add(tween_scale.gameObject);
        }
        // Descending name order sets the play order, e.g. children named 3, 2 and 1 play 3 first.
        _digits = _digits.OrderByDescending(a => a.name).ToList();
    }
    protected void _on_alpha_tween_done(UITweener tweener)
    {
        tweener.gameObject.GetComponent<UIWidget>().alpha = 1.0f;
        // Full alpha and the small start scale are restored so the hidden digit is ready for the
        // next play().
        tweener.transform.localScale = tweener.gameObject.GetComponent<TweenScale>().from;
        NGUITools.SetActive(tweener.gameObject, false);
    }
    protected void _on_tweener_finished(UITweener tweener)
    {
        Invoke("_on_before_tween", time_before_fade);
    }
    protected void _on_before_tween()
    {
        _current_digit.GetComponent<TweenAlpha>().Play(true);
        Invoke("_tween_next", time_before_next_digit);
    }
    protected void _tween_next()
    {
        int current_digit_index = _digits.IndexOf(_current_digit) + 1;
        // The chain ends after the last digit, whose fade still runs.
        if (current_digit_index >= _digits.Count) return;
        _current_digit = _digits[current_digit_index];
        NGUITools.SetActive(_current_digit, true);
        _current_digit.GetComponent<TweenScale>().Play(true);
    }
    public void play()
    {
        foreach (GameObject a in _digits)
        {
            a.GetComponent<TweenScale>().Reset();
            a.GetComponent<TweenAlpha>().Reset();
        }
        _current_digit = _digits[0];
        NGUITools.SetActive(_current_digit, true);
        _current_digit.GetComponent<TweenScale>().Play(true);
    }

}
