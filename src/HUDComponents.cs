using System;
using UnityEngine;

/// <summary>
/// A debug HUD widget: HUDMenu's toggle named button_name opens prefab while isActive.
/// </summary>
[Serializable]
public class HUDComponents
{
	public string button_name;
	public bool isActive;
	public Transform prefab;
}
