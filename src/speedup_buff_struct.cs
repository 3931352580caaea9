/*
 * Tower speedup buff with effect percent, length and a color tween; enabling it sets its type.
 */
using UnityEngine;

public class speedup_buff_struct : base_buff_struct
{
    public int effect_in_percents;
    public float effect_length;
    public Color tween_to;
    public float tween_time;
    private void OnEnable()
    {
        __type = buff_types.towers_speedup;
    }
}
