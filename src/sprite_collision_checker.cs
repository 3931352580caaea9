/*
 * On every frame change of the animated sprite, collects the units whose x, y position lies inside
 * the renderer's bounds scaled by the width and height factors, drops untargetable units, and
 * passes the rest to on_enemies_hitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class sprite_collision_checker : MonoBehaviour
{
    public delegate void on_enemies_hitted_delegate(List<unit> hitted);

    public on_enemies_hitted_delegate on_enemies_hitted;
    public float bounds_width_scale = 1.0f;
    public float bounds_height_scale = 1.0f;

    protected units _targets;
    protected tk2dAnimatedSprite _sprite;
    protected bool _is_new_attack = true;

    void Start()
    {
        _targets = game.instance.get_units();
        _sprite = GetComponent<tk2dAnimatedSprite>();
        _sprite.frameChangeDelegate += _on_sprite_frame_changed;
    }

    protected void _on_sprite_frame_changed(int frame_index)
    {
        var hitted = new List<unit>();
        Bounds bounds = _sprite.GetComponent<Renderer>().bounds;
        // Setting size keeps the center, so a factor of 2 widens the area evenly on both sides.
        bounds.size = Vector3.Scale(bounds.size, new Vector3(bounds_width_scale, bounds_height_scale, 1.0f));

        foreach (Transform child in _targets.transform)
        {
            // Using the bounds' own center z means depth never excludes a unit.
            if (bounds.Contains(new Vector3(child.position.x, child.position.y, bounds.center.z)))
            {
                hitted.Add(child.gameObject.GetComponent<unit>());
            }
        }

        hitted = hitted.Where(a => !a.is_not_targetable).ToList();
        if (hitted.Count > 0)
        {
            // Invoked only when at least one targetable unit is inside; the same units are
            // reported again on later frames.
            on_enemies_hitted(hitted);
        }
    }
}
