// Stand-in for NGUI 2's UIPanel: holds the clip rectangle of the widgets under it; drawing is not done.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// Clip centre (x, y) and size (z, w) in the panel's space.
	public Vector4 clipRange;

	/// Rebuilds the draw calls; nothing is drawn here.
	public void Refresh()
	{
	}
}
