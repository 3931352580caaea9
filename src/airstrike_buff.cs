/*
 * Airstrike buff settings: rocket count, radii, delay range and damage. Enabling the asset sets
 * its buff type to airstrike.
 */
using UnityEngine;

public class airstrike_buff : base_buff_struct
{    
    public float rocket_damage_radius;
    public int rockets_count;
    public float visual_attack_radius;
    public float real_attack_radius;
    public float delay_range_from;
    public float delay_range_to;
    public float rocket_damage = 2f;
    private void OnEnable()
    {
        __type = buff_types.airstrike;
    }
}
