// Stand-in for NGUI 2's UIAnchor: the screen side a UI part is pinned to (kept as data; nothing is moved).
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Side side = Side.Center;
	public Camera uiCamera;
}
