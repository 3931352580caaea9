/*
 * Turns a path object's child transforms, in child order, into waypoints during Awake. Point and
 * nearest-node queries add the game bounds' extents, while lengths use the raw nodes. In the
 * editor it draws lines joining consecutive children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class path : MonoBehaviour
{
    protected List<Vector2> _nodes = new List<Vector2>();

    private void Awake()
    {
        foreach (Transform child in base.transform)
        {
            this._nodes.Add(child.position);
        }
    }

    public Vector2 get_path_point(int index)
    {
        var bounds = game.instance.get_bounds();
        Vector2 extents = new Vector2(bounds.extents.x, bounds.extents.y);
        // Indexes past the end return the last node, with the same extents offset.
        if (index >= this._nodes.Count)
            return (this._nodes[this._nodes.Count - 1] + extents);
        else
            return (this._nodes[index] + extents);
    }

    /// <summary>
    /// Returns the node after the nearest one, so a unit continues forward, except at the final
    /// node. Every node, node 0 included, is compared with the extents offset.
    /// </summary>
    public int get_closest_point_to(Vector2 to)
    {
        var dist = float.MaxValue;
        var index = 0;
        var bounds = game.instance.get_bounds();
        Vector2 extents = new Vector2(bounds.extents.x, bounds.extents.y);
        for (int i = 0; i < this._nodes.Count; i++)
        {
            var another_dist = Vector2.Distance(this._nodes[i] + extents, to);
            if (another_dist < dist)
            {
                dist = another_dist;
                index = i;
            }
        }
        // Example with three nodes: nearest index 0 returns 1, and nearest index 2 returns 2.
        return index + 1 == this._nodes.Count ? index : index + 1;
    }

    public int point_count()
    {
        return this._nodes.Count;
    }

    public float get_path_length()
    {
        return this.get_path_length(0);
    }

    /// <summary>
    /// Sums straight segments from start_index to the last node. Example: nodes (0,0), (3,4),
    /// (3,10) give 11 from index 0 and 6 from index 1. A shared offset would not change these
    /// distances.
    /// </summary>
    public float get_path_length(int start_index)
    {
        var length = 0.0f;
        for (int i = start_index; i < this._nodes.Count - 1; i++)
        {
            length += Vector2.Distance(this._nodes[i], this._nodes[i + 1]);
        }
        return length;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Transform prev_trans = null;
        foreach (Transform trans in base.transform)
        {
            if (prev_trans)
                Gizmos.DrawLine(prev_trans.position, trans.position);
            prev_trans = trans;
        }
    }
}
