// Stand-in for NGUI 2's NGUITools: adding children, finding a component up the hierarchy, active state and layers.
using UnityEngine;

public static class NGUITools
{
	/// A copy of prefab under parent, at its origin with scale one and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// The T on go or on its nearest parent that has one.
	public static T FindInParents<T>(this GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// Active in the hierarchy (it and all its parents active).
	public static bool GetActive(GameObject go)
	{
		if (go == null) return false;
		for (Transform t = go.transform; t != null; t = t.parent)
			if (!t.gameObject.activeSelf) return false;
		return true;
	}

	/// Deactivating sets only go. Activating sets go and, when none of its children is active, each child the
	/// same way (a hierarchy left all inactive comes back on; one with chosen active children keeps them).
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		go.SetActive(state);
		if (!state) return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; i++)
			SetActive(t.GetChild(i).gameObject, true);
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	/// Sets the layer of go and everything below it.
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			SetLayer(t.GetChild(i).gameObject, layer);
	}
}
