/*
 * Pans and zooms a tk2dCamera over the level bounds returned by game.instance.get_bounds. Start
 * caches the tk2dCamera and rescales it so its screen extents fit the bounds, which fixes the
 * allowed zoom range. The zoom setter clamps to that range and raises a flag, and LateUpdate
 * answers the flag with a zero move that pulls the view back inside the bounds. on_press records
 * the pointer position, on_drag pans by the pointer delta, and every move passes through drag,
 * which trims the translation at the bounds.
 */
using UnityEngine;

public class camera : MonoBehaviour
{
    public float max_zoom_multiplier = 1.75f;
    public float zoom_delta;

    protected Vector3 _drag = new Vector3();
    protected tk2dCamera _camera;
    protected float _max_zoom;
    protected float _min_zoom;
    [SerializeField] protected float _zoom;
    protected bool _is_scale_changed;

    void Start()
    {
        _camera = GetComponent<tk2dCamera>(); 
        _rescale();      
    }

    protected void _rescale()
    {
        Bounds bounds = game.instance.get_bounds();
        Rect extents = _camera.ScreenExtents;
        // Taking the larger ratio picks the scale from the tighter axis; e.g. extents 800x600 over
        // bounds 400x200 give a width ratio of 2 and a height ratio of 3, so the scale is 3.
        var scale_height = Mathf.Abs(extents.height / bounds.size.y);
        var scale_width = Mathf.Abs(extents.width / bounds.size.x);
        var scale = Mathf.Max(scale_height, scale_width);
        _camera.zoomScale = scale;
        _camera.UpdateCameraMatrix();
        // The fitted scale becomes the minimum zoom, and the maximum is that scale times
        // max_zoom_multiplier, e.g. 3 * 1.75 = 5.25.
        _max_zoom = _camera.zoomScale * max_zoom_multiplier;
        _min_zoom = _camera.zoomScale;
        // Passing the current ScreenOffset as a move runs the initial position through the bounds
        // clamp.
        drag(_camera.ScreenOffset);
    }

    public void on_press(bool is_down)
    {
        // With more than one touch the press is ignored, so the drag anchor is not reset.
        if (Input.touchCount > 1)
        {
            return;
        }

        if (is_down)
        {
            this._drag = Input.mousePosition;
        }   
    }

    public float zoom
    {
        get
        {
            return _camera.zoomScale;
        }

        set
        {
            var val = value;

            if (val > _max_zoom)
            {
                val = _max_zoom;
            }

            if (val < _min_zoom)
            {
                val = _min_zoom;
            }

            _camera.zoomScale = val;
            _zoom = val;
            _is_scale_changed = true;
        }
    }

    void LateUpdate()
    {
        // Zoom is applied in the setter, but the position check waits until here, after the
        // extents have changed; a zero move lets drag push the view back inside the bounds.
        if (this._is_scale_changed) 
        {
            this.drag(Vector3.zero);
            this._is_scale_changed = false;    
        }   
    }

    public void on_drag()
    {
        // No panning happens while a zoom change is pending, and the anchor in _drag is not
        // updated in that frame either.
        if (_is_scale_changed)
        {
            return;   
        }

        // At minimum zoom drag_scale is 1, and at 1.75 times that zoom it is about 0.57, so the
        // same pointer movement pans less when zoomed in. The camera moves opposite to the pointer
        // because the delta is the anchor minus the current position.
        float drag_scale = _min_zoom / _camera.zoomScale;
        Vector3 pos = Vector3.Scale((this._drag - Input.mousePosition), new Vector3(drag_scale, drag_scale, drag_scale));
        this.drag(pos);
        _drag = Input.mousePosition;
    }

    public void drag(Vector3 move)
    {
        Bounds bounds = game.instance.get_bounds();
        // Edges are world positions of the visible area: the camera position plus the
        // ScreenExtents rectangle.
        float left = gameObject.transform.position.x + _camera.ScreenExtents.x;
        float up = gameObject.transform.position.y + _camera.ScreenExtents.yMax;
        float right = gameObject.transform.position.x + _camera.ScreenExtents.xMax;
        float bot = gameObject.transform.position.y + _camera.ScreenExtents.y;

        // Each test trims the move so that edge lands exactly on its limit: 0 for left and up, and
        // the bounds size for right and bot.
        if (left + move.x < 0)
        {
            move.x = -left;
        }

        if (up + move.y < 0)
        {
            move.y = -up;
        }

        if (right + move.x > bounds.size.x)
        {
            move.x = bounds.size.x - right;
        }

        if (bot + move.y > bounds.size.y)
        {
            move.y = bounds.size.y - bot;
        }

        gameObject.transform.Translate(move);
    }

    public tk2dCamera get_camera()
    {
        return _camera;
    }

    /// <summary>
    /// Returns position of mouse/click in world space. 
    /// </summary>
    public Vector2 mouse_position()
    {
        var pos = Input.mousePosition;
        pos.z = 1;
        return camera.ScreenToWorldPoint(pos);
    }
}
