/*
 * Keeps a UI pointer over a world position or a followed transform on screen. It can clamp the
 * pointer inside the UI's available area and rotate an arrow toward the true point. show() stores
 * the target and the mode flags, and Update reprojects the target every frame from the main camera
 * through the GUI camera, then clamps, rotates and writes the local position. hide() clears the
 * target, so Update returns early. A zero target position acts as the off signal, so a target at
 * exactly zero is not shown.
 */
using UnityEngine;

public class flying_pointer_controller : MonoBehaviour
{

    protected GameObject _flying_pointer_arrow;
    protected Bounds _avaible_pointer_area;
    protected Vector2 _flying_pointer_target;

    protected float _flying_pointer_max_size;
    protected float _prev_point_arrow_angle;

    protected bool _is_rotate_to_position;
    protected bool _is_disallow_outside_viewport;
    protected Transform _target;


    void Awake()
    {
        // With no child named arrow, the whole object rotates as the arrow.
        Transform pointer_arrow = transform.Find("arrow");
        if (pointer_arrow == null)
        {
            _flying_pointer_arrow = gameObject;
        }
        else
        {
            _flying_pointer_arrow = pointer_arrow.gameObject;
        }

        _avaible_pointer_area = game.instance.ui.avaible_pointer_area;

        // Half the width of the pointer's widget bounds; it is used as the clamp margin on both
        // axes.
        _flying_pointer_max_size = NGUIMath.CalculateRelativeWidgetBounds(transform).extents.x;
    }
    void Update()
    {
        if (_flying_pointer_target == Vector2.zero)
        {
            return;
        }
        if (_target != null)
        {
            // A followed transform replaces the stored position each frame, and storing it in a
            // Vector2 keeps only x and y, so the projection uses z of 0.
            _flying_pointer_target = _target.position;
        }
        NGUITools.SetActive(gameObject, true);
        camera camera = game.instance.main_camera;
        Vector2 viewport_point_position = camera.camera.WorldToViewportPoint(_flying_pointer_target);
        Vector2 gui_camera_position = game.instance.gui_camera.camera.ViewportToScreenPoint(viewport_point_position);
        // The unclamped offset from the screen center is kept so the arrow can aim at the true
        // point after clamping.
        Vector2 gui_camera_position_unclamped = gui_camera_position - new Vector2(Screen.width / 2, Screen.height / 2);

        if (_is_disallow_outside_viewport)
        {
            Bounds avaible_area = _avaible_pointer_area;

            // The clamp keeps the pointer plus its margin inside the available area, e.g. with
            // min.y 0 and margin 20 a y of 5 becomes 20.
            if (gui_camera_position.y - _flying_pointer_max_size < avaible_area.min.y)
            {
                gui_camera_position.y = avaible_area.min.y + _flying_pointer_max_size;
            }
            else if (gui_camera_position.y + _flying_pointer_max_size > avaible_area.max.y)
            {
                gui_camera_position.y = avaible_area.max.y - _flying_pointer_max_size;
            }

            if (gui_camera_position.x + _flying_pointer_max_size > avaible_area.max.x)
            {
                gui_camera_position.x = avaible_area.max.x - _flying_pointer_max_size;
            }
            else if (gui_camera_position.x - _flying_pointer_max_size < avaible_area.min.x)
            {
                gui_camera_position.x = avaible_area.min.x + _flying_pointer_max_size;
            }
        }
        // The clamped point becomes an offset from the screen center, in the same frame as the
        // unclamped one.
        gui_camera_position = gui_camera_position - new Vector2(Screen.width / 2, Screen.height / 2);

        if (_is_rotate_to_position)
        {
            // find angle to rotate arrow
            float dist_1 = Vector2.Distance(gui_camera_position, gui_camera_position_unclamped);
            // When nothing was clamped both points coincide, so dist_1 becomes 1, dist_2 is 0,
            // Acos gives 90 and the angle comes out as 180.
            if (dist_1 == 0)
            {
                dist_1 = 1;
            }
            Vector2 corner = new Vector2(gui_camera_position.x, gui_camera_position_unclamped.y);
            // dist_2 is the vertical gap between the two points, so Acos(dist_2 / dist_1) is the
            // offset's angle from vertical, e.g. a true point straight above gives Acos(1) = 0.
            float dist_2 = Vector2.Distance(gui_camera_position, corner);
            float angle = 0;
            if (gui_camera_position.y > gui_camera_position_unclamped.y)
            {
                // gui_camera_position is above? rotate CCW
                angle = -(Mathf.Acos(dist_2 / dist_1)) * Mathf.Rad2Deg - 90;
            }
            else
            {
                // gui_camera_position is under? rotate CW
                angle = (Mathf.Acos(dist_2 / dist_1)) * Mathf.Rad2Deg + 90;
            }
            // A true point to the right of the clamped one mirrors the signs of the left-side
            // formulas.
            if (gui_camera_position_unclamped.x > gui_camera_position.x)
            {
                if (gui_camera_position.y >= gui_camera_position_unclamped.y)
                {
                    angle = (Mathf.Acos(dist_2 / dist_1)) * Mathf.Rad2Deg - 90;
                }
                else
                {
                    angle = -(Mathf.Acos(dist_2 / dist_1)) * Mathf.Rad2Deg + 90;
                }
            }
            // set angle rotation
            float delta_angle = Mathf.DeltaAngle(_prev_point_arrow_angle, angle);
            _flying_pointer_arrow.transform.RotateAround(transform.position, Vector3.forward, delta_angle);
            _prev_point_arrow_angle += delta_angle;
        }
        // Screen pixels are divided by the UI scale to get local units, with z fixed at -10.
        gui_camera_position = gui_camera_position / game.instance.ui.scale;
        gui_camera_position = new Vector3(gui_camera_position.x, gui_camera_position.y, -10);
        this.transform.localPosition = gui_camera_position;
    }
    public void show(Vector2 position)
    {
        show(position, true);
    }
    public void show(Vector2 position, bool is_rotate_to_position)
    {
        show(position, is_rotate_to_position, true);
    }
    public void show(Vector2 position, bool is_rotate_to_position, bool is_disallow_outside_viewport, Transform target = null)
    {
        _target = target;
        _is_disallow_outside_viewport = is_disallow_outside_viewport;
        _is_rotate_to_position = is_rotate_to_position;
        NGUITools.SetActive(gameObject, true);
        // The pointer is parked off-screen until the next Update places it.
        transform.localPosition = new Vector3(-Screen.width, -Screen.height, -10);
        _flying_pointer_target = position;
    }

    public void show(Transform target, bool is_rotate_to_position, bool is_disallow_outside_viewport)
    {
        show(target.position, is_rotate_to_position, is_disallow_outside_viewport, target);
    }

    public void hide()
    {
        _target = null;
        // Zeroing the target is the off flag that Update checks first.
        _flying_pointer_target = Vector3.zero;
        NGUITools.SetActive(gameObject, false);
    }
}
