/*
 * Editor-only marker that draws a yellow 10-unit cube at the object's position, and also a white
 * one while it is selected.
 */
using System;
using UnityEngine;

[Serializable]
public class path_point : MonoBehaviour
{
    protected Vector3 _size = new Vector3(10.0f, 10.0f, 10.0f);

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawCube(base.transform.position, this._size);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawCube(base.transform.position, _size);
    }
}
