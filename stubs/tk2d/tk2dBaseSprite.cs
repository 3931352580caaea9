// Stand-in for 2D Toolkit 1's tk2dBaseSprite (a sprite whose art here is a blank placeholder of a given size).
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;

	[SerializeField] Vector3 _scale = Vector3.one;
	[SerializeField] Vector2 _size;

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			_syncRenderer();
		}
	}

	/// <summary>Stand-in only: the placeholder art's size in pixels, set by the host.</summary>
	public Vector2 size
	{
		get { return _size; }
		set
		{
			_size = value;
			_syncRenderer();
		}
	}

	/// <summary>Local bounds: size times scale, centred on the local origin.</summary>
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(_size.x * _scale.x), Mathf.Abs(_size.y * _scale.y), 0f));
	}

	/// <summary>The placeholder art has no trimmed margins, so the same as GetBounds.</summary>
	public Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}

	void Awake()
	{
		_syncRenderer();
	}

	// The Renderer's box (what renderer.bounds places in the world) is the sprite's.
	void _syncRenderer()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.localBounds = GetBounds();
		}
	}
}
