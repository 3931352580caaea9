/*
 * Applies a color or an alpha to every UIWidget below a GameObject by walking its transform
 * hierarchy depth first; the root object's own widget is not changed.
 */
using System;
using UnityEngine;

public static class ngui_ex
{
    public static void change_color_recursive(GameObject go, Color color)
    {
        iterate_over_childs_ngui_childs<UIWidget>(go, (UIWidget a) =>
        {
            a.color = color;
        });
    }

    public static void change_alpha_recursive(this GameObject go, float value)
    {
		// The alpha is clamped into 0..1 first, e.g. 1.4 becomes 1.
		value = PFExtensions.PFExtension.ToLimited(value, 0.0f, 1.0f);
        iterate_over_childs_ngui_childs<UIWidget>(go, (UIWidget a) =>
        {
            a.alpha = value;
        });
    }

    public static void iterate_over_childs_ngui_childs<T>(GameObject go, Action<T> action)
        where T : MonoBehaviour
    {
        foreach(Transform t in go.transform)
        {
            var item = t.gameObject.GetComponent<T>();
            if(item != null)
            {
                action(item);
            }
            // Recursion reaches grandchildren and deeper levels.
            if(t.childCount > 0)
            {
                iterate_over_childs_ngui_childs<T>(t.gameObject, action);
            }
        }
    }
}
