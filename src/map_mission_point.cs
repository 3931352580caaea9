/*
 * Clickable mission marker on the map. Awake resolves the marker's mission id from
 * linked_submission_id through main.instance. Setting the state recolors the material, and the
 * avaible state also enables a scale tween. Mouse clicks go to on_map_point_click unless the state
 * is not_avaible.
 */
using UnityEngine;

public class map_mission_point : MonoBehaviour
{
    public enum states
    {
        avaible,
        completed,
        not_avaible
    }
    public delegate void on_map_point_click_deleagte(map_mission_point target);
    public on_map_point_click_deleagte on_map_point_click;

    public int linked_submission_id;

    public Color noaccess_color;
    public Color completed_color;
    public Color avaible_color;

    private states __state;
    private int __mission_id;

    void Awake()
    {
        __mission_id = main.instance.get_mission(linked_submission_id).id;
    }
    public int mission_id
    {
        get
        {
            return __mission_id;
        }
    }
    public states state
    {
        get
        {
            return __state;
        }
        set
        {
            __state = value;
            switch (__state)
            {
                case states.avaible:
                    renderer.material.color = avaible_color;
                    // Only avaible enables the scale tween; the other states leave it as it is.
                    GetComponent<TweenScale>().enabled = true;
                    break;
                case states.completed:
                    renderer.material.color = completed_color;
                    break;
                case states.not_avaible:
                    renderer.material.color = noaccess_color;
                    break;
            }
        }
    }

    void OnMouseUpAsButton()
    {
        // Before any assignment __state holds avaible, the enum default, so clicks pass through.
        if (state == states.not_avaible) return;
        if (on_map_point_click != null) on_map_point_click(this);
    }
    void Update()
    {
    }
}
