/*
 * Spins the object every frame around rotate_around in local space, by rotation_speed degrees per
 * second.
 */
using UnityEngine;

public class simple_rotator : MonoBehaviour
{
    public float rotation_speed;
    public Vector3 rotate_around;

    protected Transform _transform;

    void Awake()
    {
        _transform = gameObject.GetComponent<Transform>();
    }

    void Update()
    {
        _transform.Rotate(rotate_around, rotation_speed * Time.deltaTime);
    }
}
