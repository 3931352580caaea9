// Stand-in for NGUI 2's UIWidget: the base of everything NGUI draws (color, alpha, depth, texture); drawing itself is not done.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;
	[SerializeField] protected Texture2D mTexture;

	public float alpha
	{
		get { return color.a; }
		set { color = new Color(color.r, color.g, color.b, value); }
	}

	public virtual Texture2D mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	/// The widget's size in its own transform's space before scaling (a unit square centred on it; labels their text).
	public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }

	/// Asks for a redraw; nothing is drawn here.
	public void MarkAsChanged()
	{
	}
}
