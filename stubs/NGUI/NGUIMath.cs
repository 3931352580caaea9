// Stand-in for NGUI 2's NGUIMath: bounds of the active widgets under a transform (each a relativeSize box centred on its transform).
using System;
using UnityEngine;

public static class NGUIMath
{
	/// World-space bounds of the widgets on trans and below it (a point at trans when there are none).
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return Calculate(trans, null, trans.position);
	}

	/// Bounds of the widgets on child and below it, in root's local space (empty at the origin when there are none).
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		return Calculate(child, root, Vector3.zero);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans);
	}

	static Bounds Calculate(Transform trans, Transform space, Vector3 none)
	{
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(none, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			for (int corner = 0; corner < 4; corner++)
			{
				Vector3 local = new Vector3((corner % 2 == 0 ? -0.5f : 0.5f) * size.x, (corner < 2 ? -0.5f : 0.5f) * size.y, 0f);
				Vector3 p = w.transform.TransformPoint(local);
				if (space != null) p = space.InverseTransformPoint(p);
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
