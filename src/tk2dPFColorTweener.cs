using UnityEngine;

/// <summary>
/// Tweens the color of the tk2d sprite on this object from from to to.
/// </summary>
public class tk2dPFColorTweener : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected tk2dBaseSprite _sprite;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (_sprite == null)
			_sprite = GetComponent<tk2dBaseSprite>();
		_sprite.color = Color.Lerp(from, to, factor);
	}
}
