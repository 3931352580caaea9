/*
 * Turns a tk2d sprite into a line segment. move places the sprite at a start point and rotates it
 * toward a finish point, and set_scale stretches it to a length using the untrimmed bounds
 * captured in Awake. The save methods store position, rotation and scale.
 */
using UnityEngine;

public class sprite_line : MonoBehaviour {

    protected tk2dSprite _sprite;
    protected Vector2 _bounds;
    protected Transform _transform;
	public bool horizontal = true;
    protected Vector3 _rotate = new Vector3(0, 0, 1);

    void Awake()
    {
        _transform = gameObject.transform;
        _sprite = GetComponent<tk2dSprite>();
        _bounds = _sprite.GetUntrimmedBounds().size;
    }

    public void move(Vector2 start, Vector2 finish)
    {
        // Atan2 of start minus finish, plus 180, gives the direction from start to finish in
        // degrees. Example: (0,0) to (0,5) gives atan2(-5, 0) = -90, and adding 180 gives 90,
        // pointing up.
        float angle = Mathf.Atan2(start.y - finish.y, start.x - finish.x) * (180 / Mathf.PI) + 180;
        rotate(start, angle);
    }

    public void rotate(Vector3 start, float angle)
    {
        _transform.position = new Vector3(start.x, start.y, start.z);
        _transform.rotation = Quaternion.identity;
        // The rotation is reset first, so the angle is absolute and turns the sprite about z at
        // the start point.
        _transform.RotateAround(_transform.position, _rotate, angle);
    }

    public void set_scale(float size)
    {
        if(horizontal)
        {
            // Example: an untrimmed width of 64 and a size of 128 give an x scale of 2.
            _sprite.scale = new Vector3(size / _bounds.x, 1, 1);
        }else
        {
            _sprite.scale = new Vector3(1, size / _bounds.y, 1);
        }
    }

    public float size()
    {
        return horizontal ? _bounds.x : _bounds.y;
    }

    public void read_save_data(PFBinaryReader reader)
    {
        _transform.position = reader.ReadVector3();
        _transform.rotation = reader.ReadQuaternion();
        _sprite.scale = reader.ReadVector3();
    }

    public void write_save_data(PFBinaryWriter writer)
    {
        writer.Write(_transform.position);
        writer.Write(_transform.rotation);
        writer.Write(_sprite.scale);
    }
}
