// Stand-in for 2D Toolkit 1's tk2dCamera (pixel-perfect orthographic camera with a zoom), drawn on the engine's Camera.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	/// <summary>Screen pixels per world unit.</summary>
	public float zoomScale = 1f;

	/// <summary>
	/// The visible area in world units around the camera's position: x is the left edge, y the top edge,
	/// height is negative (yMax is the bottom edge).
	/// </summary>
	public Rect ScreenExtents
	{
		get
		{
			float w = Screen.width / zoomScale;
			float h = Screen.height / zoomScale;
			return new Rect(-w / 2f, h / 2f, w, -h);
		}
	}

	/// <summary>Where the camera's position sits from the screen's bottom-left corner, in world units.</summary>
	public Vector2 ScreenOffset
	{
		get { return new Vector2(Screen.width / zoomScale / 2f, Screen.height / zoomScale / 2f); }
	}

	/// <summary>Makes the engine's Camera show what zoomScale says.</summary>
	public void UpdateCameraMatrix()
	{
		Camera cam = GetComponent<Camera>();
		if (cam != null)
		{
			cam.orthographicSize = Screen.height / 2f / zoomScale;
		}
	}

	void LateUpdate()
	{
		UpdateCameraMatrix();
	}
}
