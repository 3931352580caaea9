// Stand-in for 2D Toolkit 1's tk2dBaseSprite (a sprite whose art here is a blank placeholder of a given size).
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	/// <summary>Stand-in only: the placeholder art's size in pixels, set by the host.</summary>
	public Vector2 size;

	/// <summary>Local bounds: size times scale, centred on the local origin.</summary>
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
	}

	/// <summary>The placeholder art has no trimmed margins, so the same as GetBounds.</summary>
	public Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}
}
